/*
 * Hosts an IView in a dialog window owned by the application's main window, with OK and Cancel
 * buttons chosen by flags. Closing with OK asks the view, or failing that its model, to apply
 * changes through IApplyCancel, and keeps the window open if that fails. Any other close cancels
 * the changes. The view is shut down once the window actually closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// Interaction logic for ViewDlgWindow.xaml
    /// </summary>
    public partial class ViewDlgWindow : Braveren.AppFramework.WPF.BraverenWindow
    {
        public ViewDlgWindow()
            : this(null, null, ViewDlgWindowButtons.OkCancel, ViewDlgWindowDefaultButton.Cancel)
        { }

        public ViewDlgWindow(IView view, string windowTitle, ViewDlgWindowButtons buttons,
                                ViewDlgWindowDefaultButton defaultButton)
            : this(view, windowTitle, buttons, Size.Empty, defaultButton)
        {
        }

        public ViewDlgWindow(IView view, string windowTitle, ViewDlgWindowButtons buttons,
                                Size minSize,
                                ViewDlgWindowDefaultButton defaultButton)
        {
            InitializeComponent();

            // Size.Empty, which the shorter constructors pass, keeps the minimum size from the
            // XAML.
            if (minSize != Size.Empty)
            {
                this.MinWidth = minSize.Width;
                this.MinHeight = minSize.Height;
            }

            if (view != null)
            {
                View = view;
            }

            if (windowTitle != null)
            {
                Title = windowTitle;
            }

            Owner = Application.Current.MainWindow;

            // A button absent from the flags is hidden but still takes layout space. The default
            // button is set and focused only when it is also shown, so a default of Ok with only
            // Cancel shown leaves no default.
            if ((buttons & ViewDlgWindowButtons.Ok) == 0)
            {
                okButton.Visibility = Visibility.Hidden;
            }
            else if (defaultButton == ViewDlgWindowDefaultButton.Ok)
            {
                okButton.IsDefault = true;
                okButton.Focus();
            }

            if ((buttons & ViewDlgWindowButtons.Cancel) == 0)
            {
                cancelButton.Visibility = Visibility.Hidden;
            }
            else if (defaultButton == ViewDlgWindowDefaultButton.Cancel)
            {
                cancelButton.IsDefault = true;
                cancelButton.Focus();
            }
        }

        /// our view
        private IView _view;
        public IView View
        {
            get { return _view; }
            set
            {
                _view = value;
                if (value == null)
                {
                    viewBorder.Child = null;
                }
                else
                {
                    viewBorder.Child = _view.UIElement;
                }
            }
        }

        void OnOk(object sender, RoutedEventArgs e)
        {
            // For a window shown with ShowDialog, setting DialogResult closes it, so OnClosing
            // then sees a true result.
            DialogResult = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            IApplyCancel applyCancel = _view as IApplyCancel;
            if (applyCancel == null && _view != null)
                applyCancel = _view.Model as IApplyCancel;
            if (applyCancel != null)
            {
                if (DialogResult.GetValueOrDefault() && DialogResult.HasValue)
                {
                    // A failed apply cancels the close, keeping the dialog open and the view
                    // alive.
                    if (!applyCancel.ApplyChanges())
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else // this happens when window closed with Alt-F4 or X in the top right
                {
                    applyCancel.CancelChanges();
                }
            }
            // Reached only when the close goes ahead.
            if (_view != null)
                _view.Shutdown();
         }
    }
}
