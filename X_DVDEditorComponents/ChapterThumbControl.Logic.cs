/*
 * A chapter thumbnail control that carries its chapter list model and a selection flag as
 * dependency properties. It takes keyboard focus when pressed. The chapter track view builds its
 * selection adorner over these thumbs, and its arrow-key navigation predicts focus from a thumb,
 * so a clicked thumb is where that navigation starts.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    #region ChapterThumbControl
    /// <summary>
    /// ChapterThumbControl
    /// </summary>
    public class ChapterThumbControl : Control
    {
        #region Model
        /// <summary>
        /// Model
        /// </summary>
        public static readonly DependencyProperty MyModelProperty =
            DependencyProperty.Register(
            "MyModel",
            typeof(DVDChapterListModel),
            typeof(ChapterThumbControl),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Reads and writes the registered MyModel value, which defaults to null until it is set or
        /// bound.
        /// </summary>
        public DVDChapterListModel MyModel
        {
            get { return (DVDChapterListModel)GetValue(MyModelProperty); }
            set { SetValue(MyModelProperty, value); }
        }

        #endregion
        #region IsSelected

        /// <summary>
        /// Defaults to false. Its change callback is registered with no metadata options, so
        /// setting the flag does not trigger a re-measure or re-arrange.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(ChapterThumbControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsSelectedChanged));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnIsSelectedChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// The base handling runs first, and then the control asks for keyboard focus so a later
        /// left or right PredictFocus starts from this thumb.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            this.Focus();
        }

    }
    #endregion
}
