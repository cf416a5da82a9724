/*
 * Attached DialogResult property that lets a binding close a window: on a Window, the first change
 * away from null is copied to Window.DialogResult, which closes a window shown with ShowDialog.
 */
using System.Windows;

namespace Braveren.NGStudio.ElromexTools.ArchiveRestore
{
    public static class RemoteDialogCloser
    {
        #region Markup properties

        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?),
                typeof(RemoteDialogCloser),
                new FrameworkPropertyMetadata(null,
                        FrameworkPropertyMetadataOptions.AffectsRender, DialogResultChanged));

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }

        #endregion

        #region Private methods

        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;

            // Later changes after the first result are ignored because their old value is no
            // longer null, and targets that are not windows are ignored.
            if (window != null && e.OldValue == null)
                window.DialogResult = e.NewValue as bool?;
        }
        #endregion
    }
}
