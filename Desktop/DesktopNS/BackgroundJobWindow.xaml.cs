/*
 * Keeps this window near the bottom-right corner of its owner while it is visible, and hands
 * keyboard focus back after the window appears. Becoming visible arms a one-time focus return,
 * subscribes to the owner's move and resize events, and repositions the window. Becoming hidden
 * unsubscribes and activates the owner, or the main window when there is no owner. Owner must be
 * set before the window is shown, because attaching and repositioning use it without a null check.
 */
namespace DesktopNS
{
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for BackgroundJobWindow.xaml
    /// </summary>
    public partial class BackgroundJobWindow:Window
    {
        /// <summary>
        /// Set each time the window is shown and cleared the first time focus is handed back, so
        /// only the first focus arrival after showing is redirected.
        /// </summary>
        private bool _returnFocusTrigger;

        public BackgroundJobWindow()
        {
            InitializeComponent();

            IsVisibleChanged += OnIsVisibleChanged;
            GotKeyboardFocus += OnGotKeyboardFocus;
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus is returned only when it came from an element whose type is not this window
            // class. Restoring e.OldFocus puts focus back on the element that held it before the
            // window took it.
            if( _returnFocusTrigger &&
                e.OldFocus != null  &&
                e.OldFocus.GetType() != typeof( BackgroundJobWindow ) )
            {
                _returnFocusTrigger = false;
                e.OldFocus.Focus();
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if((bool)e.NewValue)
            {
                _returnFocusTrigger = true;
                AttachToOwner();
                RepositionWindow();
            }
            else
            {
                DetachFromOwner();
            }
        }

        private void AttachToOwner()
        {
            Owner.LocationChanged += OnOwnerLocationChanged;
            Owner.SizeChanged     += OnOwnerSizeChanged;
        }

        private void DetachFromOwner()
        {
            if(Owner == null)
            {
                Application.Current.MainWindow.Activate();
            }
            else
            {
                Owner.Activate();
                Owner.LocationChanged -= OnOwnerLocationChanged;
                Owner.SizeChanged     -= OnOwnerSizeChanged;
            }
        }

        private void OnOwnerLocationChanged(object sender, System.EventArgs e)
        {
            RepositionWindow();
        }

        private void OnOwnerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RepositionWindow();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo info)
        {
            RepositionWindow();
        }

        private void RepositionWindow()
        {
            double left;
            double top;

            // For a maximized owner, Window.Top and Left report the restored position, so the
            // actual on-screen position is read through reflection instead.
            if(Owner.WindowState == WindowState.Maximized)
            {
                GetActualWndPos(Owner, out left, out top);
            }
            else
            {
                top = Owner.Top;
                left = Owner.Left;
            }

            // Example: with the owner at left 100, top 50, size 1200 by 800, and this window 300
            // by 100, Top = 50 + 800 - 100 - 50 = 700, and Left = 100 + 1200 - 300 minus the
            // resize border width.
            Top = top + Owner.ActualHeight -ActualHeight - 50;
            Left = left + Owner.ActualWidth - ActualWidth - SystemParameters.ResizeFrameVerticalBorderWidth;
        }

        private static void GetActualWndPos(Window wnd, out double left, out double top)
        {
            // Get the non-public pos
            FieldInfo actualLeftFieldInfo = typeof(Window).GetField("_actualLeft", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo actualTopFieldInfo = typeof(Window).GetField("_actualTop", BindingFlags.Instance | BindingFlags.NonPublic);
            // If either private field is not found, both coordinates fall back to 0.
            if(actualLeftFieldInfo == null || actualTopFieldInfo == null)
            {
                left = 0.0;
                top = 0.0;
            }
            else
            {
                left = (double)actualLeftFieldInfo.GetValue(wnd);
                top = (double)actualTopFieldInfo.GetValue(wnd);
            }
        }
    }
}
