/*
 * Exposes a root shell folder and a selected shell item as dependency properties for its template
 * to present and update. The control sets itself as its own DataContext, so bindings in its
 * template and content resolve against these two properties.
 */
using Braveren.AppFramework.WPF.Shell;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public class FileOpenControl : ContentControl
    {
        public static readonly DependencyProperty RootShellFolderProperty;
        public static readonly DependencyProperty SelectedShellItemProperty;

        static FileOpenControl()
        {
            RootShellFolderProperty = DependencyProperty.Register("RootShellFolder", typeof(ShellFolder),
                                                                  typeof(FileOpenControl),
                                                                  new FrameworkPropertyMetadata(null));

            SelectedShellItemProperty = DependencyProperty.Register("SelectedShellItem", typeof(ShellItem),
                                                                    typeof(FileOpenControl),
                                                                    new FrameworkPropertyMetadata(null));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FileOpenControl), new FrameworkPropertyMetadata(typeof(FileOpenControl)));
        }

        public FileOpenControl()
        {
            // This local value overrides any inherited DataContext; a caller that sets DataContext
            // later replaces it and breaks bindings that expect this control.
            DataContext = this;
        }

        public ShellFolder RootShellFolder
        {
            get { return (ShellFolder) GetValue(RootShellFolderProperty); }
            set { SetValue(RootShellFolderProperty, value); }
        }

        public ShellItem SelectedShellItem
        {
            get { return (ShellItem)GetValue(SelectedShellItemProperty); }
            set { SetValue(SelectedShellItemProperty, value); }
        }
    }
}
