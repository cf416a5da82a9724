/*
 * A tag-merge confirmation dialog: the merge button closes it with DialogResult true and the
 * cancel button with false, so ShowDialog returns the user's answer.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for TagMergeConfirmationWindow.xaml
    /// </summary>
    public partial class TagMergeConfirmationWindow : BraverenWindow
    {
        public TagMergeConfirmationWindow()
        {
            this.InitializeComponent();
        }

        #region eventhandlers

        private void OnMergeClick(object sender, RoutedEventArgs e)
        {
            base.DialogResult = true;
            base.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
            base.Close();
        }
        #endregion
    }
}
