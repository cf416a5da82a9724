/*
 * A user control whose XAML bindings resolve against the model given to its constructor; it also
 * carries a ScrubberType dependency property that defaults to Base.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class ScrubberViewControl : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// With Base as the metadata default, a control whose ScrubberType is never set reports
        /// Base.
        /// </summary>
        public static readonly DependencyProperty ScrubberTypeProperty =
            DependencyProperty.Register("ScrubberType", typeof(Braveren.AppFramework.WPF.ScrubberView), typeof(ScrubberViewControl), new PropertyMetadata(Braveren.AppFramework.WPF.ScrubberView.Base));
        #endregion

        #region Property Methods

        /// <summary>
        /// The wrapper stores nothing itself; it reads and writes ScrubberTypeProperty, so values
        /// set by bindings or styles show up here.
        /// </summary>
        public Braveren.AppFramework.WPF.ScrubberView ScrubberType
        {
            get { return (Braveren.AppFramework.WPF.ScrubberView)GetValue(ScrubberTypeProperty); }
            set { SetValue(ScrubberTypeProperty, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// DataContext is set before InitializeComponent, so the bindings in the XAML resolve
        /// against the model from the start.
        /// </summary>
        public ScrubberViewControl(Braveren.AppFramework.WPF.IModel model)
        {
            DataContext = model;

            // InitializeComponents
            InitializeComponent();
        }

        #endregion
    }
}
