/*
 * A blocking progress window whose title, description, cancel caption and CanCancel are dependency
 * properties bound from XAML. It never closes itself. It only sets IsCanceled when the cancel
 * button is clicked, Escape is pressed or the window starts closing, and code running the blocked
 * work can check that flag.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace DesktopNS
{
    /// <summary>
    /// Displays a blocking window with a status bar and a cancel button.
    /// </summary>
    public partial class BlockBoxWindow : BraverenWindow
    {
        // Dependency properties
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof (string), typeof (BlockBoxWindow), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof (string), typeof (BlockBoxWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// The default caption is translated once, when the type's static fields initialize, not
        /// per window.
        /// </summary>
        public static readonly DependencyProperty CancelButtonCaptionProperty =
            DependencyProperty.Register("CancelButtonCaption", typeof (string), typeof (BlockBoxWindow),
            new UIPropertyMetadata(StringTranslator.GetString(
                                          "Desktop.BlockBox.CancelButtonDefaultCaption")));

        public static readonly DependencyProperty CanCancelProperty =
            DependencyProperty.Register("CanCancel", typeof (bool), typeof (BlockBoxWindow), new UIPropertyMetadata(true));

        public BlockBoxWindow()
        {
            this.InitializeComponent();
            // The window is its own DataContext, so the XAML bindings reach Title, Description and
            // the other properties directly.
            this.DataContext = this;
            this.BlockBoxBar.Minimum = 0.0;
            // With a range of 0 to 100, the bar's value reads as a percentage.
            this.BlockBoxBar.Maximum = 100.0;
        }

        #region Event Handlers

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            // Clicking only sets the flag: the window stays open, and CanCancel is not checked
            // here.
            IsCanceled = true;
        }

        #endregion

        #region Dependency Properties

        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string) GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string CancelButtonCaption
        {
            get { return (string) GetValue(CancelButtonCaptionProperty); }
            set { SetValue(CancelButtonCaptionProperty, value); }
        }

        public bool CanCancel
        {
            get { return (bool) GetValue(CanCancelProperty); }
            set { SetValue(CanCancelProperty, value); }
        }

        /// <summary>
        /// Nothing in this class sets the flag back to false.
        /// </summary>
        public bool IsCanceled { get; private set; }

        #endregion

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                IsCanceled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close, including one started after the work finishes, marks the window as
            // canceled.
            IsCanceled = true;
            base.OnClosing(e);
        }
    }
}
