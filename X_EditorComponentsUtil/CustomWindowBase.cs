namespace Braveren.NGStudio.EditorComponents.Util
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Runtime.InteropServices;
    /// <summary>
    /// Borderless window base that takes over WM_GETMINMAXINFO and WM_SIZING, so maximizing keeps
    /// to the monitor work area and sizing keeps to MaxWidth and MaxHeight.
    /// </summary>
    public class CustomWindowBase : Window
    {
        #region Constructors

        public CustomWindowBase()
        {
            // The hook and the handle registration need an HWND, which only exists once
            // SourceInitialized fires, so this cannot happen earlier in the constructor.
            this.SourceInitialized += this.Window_SourceInitialized;
            // Removes the handle from the static map on close, so the map does not keep closed
            // windows alive.
            this.Closed += this.WindowBase_Closed;
            this.StateChanged += this.Window_StateChanged;
        }
        #endregion Constructors

        #region Structs

        /// <summary>
        /// Declared as a class so GetMonitorInfo receives it by reference; cbSize must stay set to
        /// the marshalled size or the call fails.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// The size, in bytes, of the structure. Set this member to sizeof(MONITORINFO) before calling the GetMonitorInfo function.
            /// Doing so lets the function determine the type of structure you are passing to it.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));

            /// <summary>
            /// A RECT structure that specifies the display monitor rectangle, expressed in virtual-screen coordinates.
            /// Note that if the monitor is not the primary display monitor, some of the rectangle's coordinates may be negative values.
            /// </summary>
            public RECT rcMonitor = new RECT();

            /// <summary>
            /// A RECT structure that specifies the work area rectangle of the display monitor, expressed in virtual-screen coordinates.
            /// Note that if the monitor is not the primary display monitor, some of the rectangle's coordinates may be negative values.
            /// </summary>
            public RECT rcWork = new RECT();

            /// <summary>
            /// The attributes of the display monitor
            /// </summary>
            public int dwFlags = 0;
        }

        /// <summary> Win32 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// Win32 Rectangle
            /// </summary>
            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            /// <summary> Win32 </summary>
            public int left;

            /// <summary> Win32 </summary>
            public int top;

            /// <summary> Win32 </summary>
            public int right;

            /// <summary> Win32 </summary>
            public int bottom;

            /// <summary> Win32 </summary>
            public static readonly RECT Empty = new RECT();

            /// <summary> Win32 </summary>
            public int Width
            {
                // Width is always non-negative, but Height is not wrapped in Abs and goes negative
                // when bottom is above top.
                get { return Math.Abs(this.right - this.left); }  // Abs needed for BIDI OS
            }

            /// <summary> Win32 </summary>
            public int Height
            {
                get { return this.bottom - this.top; }
            }

            /// <summary> Win32 </summary>
            public bool IsEmpty
            {
                get
                {
                    return this.left >= this.right || this.top >= this.bottom;
                }
            }

            /// <summary> Return a user friendly representation of this struct </summary>
            public override string ToString()
            {
                if (this == RECT.Empty) { return "RECT {Empty}"; }
                return
                    "RECT { left : " + this.left + " / top : " + this.top + " / right : " + this.right +
                    " / bottom : " + this.bottom + " }";
            }

            /// <summary> Determine if 2 RECT are equal (deep compare) </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is RECT)) { return false; }
                return (this == (RECT)obj);
            }

            /// <summary>Return the HashCode for this struct (not garanteed to be unique) </summary>
            public override int GetHashCode()
            {
                // Plain sum of the fields, so rectangles with the same sum collide, e.g.
                // (0,0,10,10) and (10,10,0,0).
                return this.left.GetHashCode() + this.top.GetHashCode() + this.right.GetHashCode() + this.bottom.GetHashCode();
            }

            /// <summary> Determine if 2 RECT are equal (deep compare)</summary>
            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            /// <summary> Determine if 2 RECT are different(deep compare)</summary>
            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }

        /// <summary> Win32 </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            /// <summary>Win32</summary>
            public int x;

            /// <summary>Win32</summary>
            public int y;

            /// <summary>Win32</summary>
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Field order must match the native MINMAXINFO layout, since the struct is marshalled to
        /// and from lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };
        #endregion Structs

        #region Dependency Properties

        private static readonly DependencyProperty CanMaximizeProperty = DependencyProperty.Register("CanMaximize", typeof(bool), typeof(CustomWindowBase), new UIPropertyMetadata(true));

        public bool CanMaximize
        {
            get { return (bool)this.GetValue(CustomWindowBase.CanMaximizeProperty); }
            set { this.SetValue(CustomWindowBase.CanMaximizeProperty, value); }
        }

        /// <summary>
        /// Mirrors WindowState so templates can bind to maximized state; it is refreshed on
        /// SourceInitialized and on every StateChanged.
        /// </summary>
        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register("IsMaximized", typeof(bool), typeof(CustomWindowBase), new PropertyMetadata(false));

        public bool IsMaximized
        {
            get { return (bool)this.GetValue(CustomWindowBase.IsMaximizedProperty); }
            set { this.SetValue(CustomWindowBase.IsMaximizedProperty, value); }
        }
        #endregion Dependency Properties
        #region Event Handlers


        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;
            // Add throws if the same handle is registered twice.
            CustomWindowBase.windows.Add(handle, this);
            m_HwndSource = System.Windows.Interop.HwndSource.FromHwnd(handle);
            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(handle);
            source.AddHook(new System.Windows.Interop.HwndSourceHook(WindowProc));
            // A window created already maximized raises no StateChanged, so the initial value is
            // set here.
            IsMaximized = WindowState == WindowState.Maximized;
        }

        private const int WM_GETMINMAXINFO = 0x24;

        // Called when a drag completes
        private const int WM_EXITSIZEMOVE = 0x0232;

        private const int WM_SIZING = 0x0214;

        private const int WM_WINDOWPOSCHANGING = 0x0046;

        private const int WM_WINDOWPOSCHANGED = 0x0047;

        /// <summary>
        /// Always returns zero. Only WM_GETMINMAXINFO is marked handled, so WM_SIZING still passes
        /// on to default processing with the edited rectangle.
        /// </summary>
        protected virtual IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Win32 size values for sizing behavior
            const int WMSZ_LEFT = 1;
            const int WMSZ_RIGHT = 2;
            const int WMSZ_TOP = 3;
            const int WMSZ_BOTTOM = 6;
            const int WMSZ_BOTTOMLEFT = 7;
            const int WMSZ_BOTTOMRIGHT = 8;
            const int WMSZ_TOPLEFT = 4;
            const int WMSZ_TOPRIGHT = 5;

            switch (msg)
            {
                case WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;

                case WM_SIZING:
                    if (m_HwndSource != null)
                    {
                        // lParam points to the proposed window rectangle in device pixels; editing
                        // it and writing it back changes the size Windows applies.
                        wRECT rc = (wRECT)Marshal.PtrToStructure(lParam, typeof(wRECT));

                        // The current drag size in device pixels, the same unit as max_wh below.
                        Point point = new Point(rc.Right - rc.Left, rc.Bottom - rc.Top);
                        Point p = point;

                        // Handle MaxWidth and MaxHeight
                        Point max_wh = m_HwndSource.CompositionTarget.TransformToDevice.Transform(new Point(this.MaxWidth, this.MaxHeight));

                        if (this.MaxWidth > 0 && !Double.IsInfinity(this.MaxWidth) && point.X > max_wh.X)
                        {
                            p.X = max_wh.X;
                        }

                        if (this.MaxHeight > 0 && !Double.IsInfinity(this.MaxHeight) && point.Y > max_wh.Y)
                        {
                            p.Y = max_wh.Y;
                        }

                        // Both values are truncated before subtracting. When no max is set or the
                        // size is within it, p equals point and the delta is zero, so the rectangle is unchanged.
                        int dxDelta = (int)point.X - (int)p.X;
                        int dyDelta = (int)point.Y - (int)p.Y;

                        // The dragged edge decides which side moves: left and top edges add the
                        // delta, right and bottom edges subtract it, so the opposite edge stays
                        // fixed.
                        switch (wParam.ToInt32())
                        {
                            case WMSZ_LEFT:
                                rc.Left += dxDelta;
                                break;
                            case WMSZ_RIGHT:
                                rc.Right -= dxDelta;
                                break;
                            case WMSZ_TOP:
                                rc.Top += dyDelta;
                                break;
                            case WMSZ_BOTTOM:
                                rc.Bottom -= dyDelta;
                                break;
                            case WMSZ_BOTTOMLEFT:
                                rc.Bottom -= dyDelta;
                                rc.Left += dxDelta;
                                break;
                            case WMSZ_BOTTOMRIGHT:
                                rc.Bottom -= dyDelta;
                                rc.Right -= dxDelta;
                                break;
                            case WMSZ_TOPLEFT:
                                rc.Top += dyDelta;
                                rc.Left += dxDelta;
                                break;
                            case WMSZ_TOPRIGHT:
                                rc.Top += dyDelta;
                                rc.Right -= dxDelta;
                                break;
                        }

                        // Writes the edited rectangle back into the caller's buffer.
                        Marshal.StructureToPtr(rc, lParam, true);
                    }
                    break;

                case WM_EXITSIZEMOVE:
                    break;
            }

            return IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct wRECT
        {
            public Int32 Left;
            public Int32 Top;
            public Int32 Right;
            public Int32 Bottom;
        }

        [DllImport("user32", CharSet = CharSet.Auto)]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, CustomWindowBase.MONITORINFO lpmi);

        /// <summary>
        /// Sets maximized position and size from the monitor work area instead of the full monitor,
        /// so a maximized borderless window does not cover the taskbar.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            const int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                // Store the _monitorInfo to buffer the maximized screen in field.
                // While the window is minimized, MonitorFromWindow may not return the correct monitor.
                if (WindowState != WindowState.Minimized || _monitorInfo == null)
                {
                    MONITORINFO monitorInfo = new MONITORINFO();
                    // The return value is not checked; on failure the RECTs stay all zero and the
                    // maximized size becomes zero.
                    GetMonitorInfo(monitor, monitorInfo);
                    _monitorInfo = monitorInfo;
                }

                RECT rcWorkArea = _monitorInfo.rcWork;
                RECT rcMonitorArea = _monitorInfo.rcMonitor;
                // Position is relative to the monitor origin, e.g. a taskbar 40 px tall at the top
                // gives a work top of 40 and a monitor top of 0, so y is 40.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);

                // Track sizes are only set for windows registered in SourceInitialized, because
                // that is where the WPF Min and Max values come from.
                if (CustomWindowBase.windows.ContainsKey(hwnd))
                {
                    System.Drawing.Graphics gfx = System.Drawing.Graphics.FromHwnd(hwnd);
                    float dpiX = gfx.DpiX;
                    float dpiY = gfx.DpiY;
                    CustomWindowBase cwb = CustomWindowBase.windows[hwnd];

                    // WPF sizes are in 1/96 inch, so they are scaled to device pixels, e.g. a
                    // MinWidth of 400 at 120 DPI gives 500. Convert.ToInt16 throws above 32767.
                    mmi.ptMinTrackSize.x = Convert.ToInt16(cwb.MinWidth * (dpiX / 96f));
                    mmi.ptMinTrackSize.y = Convert.ToInt16(cwb.MinHeight * (dpiY / 96f));

                    mmi.ptMaxTrackSize.y = Convert.ToInt16(mmi.ptMaxSize.y * (dpiY / 96f));

                    // If maximized window, use default Width
                    if (WindowState == WindowState.Maximized)
                    {
                        // Horizontal max tracking is only widened while maximized; otherwise it
                        // keeps the value Windows supplied.
                        mmi.ptMaxTrackSize.x = Convert.ToInt16(mmi.ptMaxSize.x * (dpiX / 96f));
                    }
                    // Runs last, because it shrinks values that were already set above.
                    mmi = this.AdjustWorkingAreaForAutoHide(monitor, mmi);
                }
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        /// <summary>
        /// Fix the problem where it overlaps the task bar when one of the automatically hidden taskbars is present.
        /// </summary>
        /// <param name="monitor"></param>
        /// <param name="mmi"></param>
        private MINMAXINFO AdjustWorkingAreaForAutoHide(IntPtr monitor, MINMAXINFO mmi)
        {
            IntPtr hwnd = Braveren.AppFramework.WPF.Screen.FindWindow(Braveren.AppFramework.WPF.Screen.TaskBarName, null);
            if (hwnd == IntPtr.Zero)
                return mmi;
            // Only adjusts when the taskbar is on the same monitor as the window.
            IntPtr taskBarMonitor = MonitorFromWindow(hwnd, 0x00000002); // find the screen the taskbar is on.
            if (!monitor.Equals(taskBarMonitor))
            {
                return mmi;
            }

            Braveren.AppFramework.WPF.Screen.APPBARDATA appBar = new Braveren.AppFramework.WPF.Screen.APPBARDATA();
            appBar.cbSize = Marshal.SizeOf(appBar);
            appBar.hWnd = hwnd;

            Braveren.AppFramework.WPF.Screen.SHAppBarMessage((int)Braveren.AppFramework.WPF.Screen.AppBarFlags.ABM_GETTASKBARPOS, ref appBar);
            int uEdge = Braveren.AppFramework.WPF.Screen.GetEdge(appBar.rc);

            bool autoHide = Braveren.AppFramework.WPF.Screen.IsAutoHide((Braveren.AppFramework.WPF.Screen.AppBarStates)(int)Braveren.AppFramework.WPF.Screen.SHAppBarMessage((int)Braveren.AppFramework.WPF.Screen.AppBarFlags.ABM_GETSTATE, ref appBar));

            if (!autoHide)
            {
                return mmi;
            }

            switch (uEdge)
            {
                // Leaving one pixel free on the taskbar edge lets the pointer reach that edge and
                // bring up the hidden taskbar.
                case Braveren.AppFramework.WPF.Screen.ABE_LEFT:
                    // left align the maximised size and move it one pixel inward so the taskbar will popup when hovered
                    mmi.ptMaxPosition.x++;
                    mmi.ptMaxTrackSize.x--;
                    mmi.ptMaxSize.x--;
                    break;
                case Braveren.AppFramework.WPF.Screen.ABE_RIGHT:
                    // right align the maximised size but don't move it - it's already at the very right. Just make it a pixel smaller to show the taskbar
                    mmi.ptMaxSize.x--;
                    mmi.ptMaxTrackSize.x--;
                    break;
                case Braveren.AppFramework.WPF.Screen.ABE_TOP:
                    // top align the maximised size and move it one pixel downwards so the taskbar will popup when hovered
                    mmi.ptMaxPosition.y++;
                    mmi.ptMaxTrackSize.y--;
                    mmi.ptMaxSize.y--;
                    break;
                case Braveren.AppFramework.WPF.Screen.ABE_BOTTOM:
                    // bottom align the maximised size but don't move it - it's already at the very bottom. Just make it a pixel smaller to show the taskbar
                    mmi.ptMaxSize.y--;
                    mmi.ptMaxTrackSize.y--;
                    break;
                default:
                    return mmi;

            }
            return mmi;
        }

        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// Maps each window handle to its window; only WmGetMinMaxInfo reads it, to get MinWidth
        /// and MinHeight.
        /// </summary>
        private static Dictionary<IntPtr, CustomWindowBase> windows = new Dictionary<IntPtr, CustomWindowBase>();
    
        private void WindowBase_Closed(object sender, EventArgs e)
        {
            // The loop exits right after Remove, which avoids modifying the dictionary while it is
            // still being enumerated.
            foreach (KeyValuePair<System.IntPtr, CustomWindowBase> items in CustomWindowBase.windows)
            {
                if ((object)items.Value == (object)this)
                {
                    CustomWindowBase.windows.Remove(items.Key);
                    break;
                }
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            IsMaximized = WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Handles a left mouse button press on the window header.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // With CanMaximize false, a double click does nothing, not even a drag.
            if (e.ClickCount > 1 && this.CanMaximize)
            {
                this.Maximize_Click(sender, new RoutedEventArgs());
            }
            else if (e.ClickCount == 1)
            {
                if (WindowState == WindowState.Maximized)
                {
                    // DragMove cannot be used on a maximized window, so the press point is kept
                    // and restoring is left to Header_MouseMove.
                    mouseDelta = e.GetPosition(this);
                }
                else
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
        }

        /// <summary>
        /// Handles mouse movement on the window header; dragging a maximized window restores it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Header_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A zero mouseDelta means no press was recorded on the header while maximized, so the
            // move is ignored.
            if (WindowState == WindowState.Maximized && !(mouseDelta.X == 0 && mouseDelta.Y == 0))
            {
                Vector Delta = e.GetPosition(this) - this.mouseDelta;
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                    if (Math.Abs(Delta.X) > System.Windows.SystemParameters.MinimumHorizontalDragDistance || Math.Abs(Delta.Y) > System.Windows.SystemParameters.MinimumVerticalDragDistance)
                    {
                        this.TurnOffMaximizeAndCalcMousePos(e);
                        if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                        {
                            DragMove();
                        }
                    }
            }
        }

        /// <summary>
        /// Called from "Header_MouseMove". New code to fixed mouseposition on maximized window -> MouseDown.
        /// </summary>
        /// <param name="e"></param>
        private void TurnOffMaximizeAndCalcMousePos(System.Windows.Input.MouseEventArgs e)
        {
            // The maximized width, needed later to keep the restored window within that span.
            double oldWidth = this.ActualWidth;
            MONITORINFO maxMonitorInfo = new MONITORINFO();
            GetMonitorInfo(MonitorFromWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle, 0x00000002), maxMonitorInfo);
            this.Top = 0;
            this.WindowState = System.Windows.WindowState.Normal;
            Point newMouse = e.GetPosition(this);

            // Centres the restored window under the pointer, then clamps it; e.g. an old width of
            // 1920, a new width of 800 and the pointer at 1800 give 1400, which is clamped to
            // 1120.
            double countNewLeft = newMouse.X - this.ActualWidth / 2;

            double newLeft = 0;
            if (countNewLeft > 0)
            {
                if (countNewLeft + this.ActualWidth >= oldWidth)
                {
                    newLeft = oldWidth - this.ActualWidth;
                }
                else
                {
                    newLeft = countNewLeft;
                }
            }

            // Adds the left edge of the work area of the monitor the window was maximized on, so
            // the window stays on that monitor.
            Point workOrigin = m_HwndSource.CompositionTarget.TransformFromDevice.Transform(new Point(maxMonitorInfo.rcWork.left, maxMonitorInfo.rcWork.top));
            newLeft += workOrigin.X;

            this.Left = newLeft;
        }
      
        /// <summary>
        /// Handles the release of the left mouse button on the window header.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Header_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clears the stored press point so later moves do not restore the window.
            this.mouseDelta.X = this.mouseDelta.Y = 0;
        }
        /// <summary>
        /// Toggles between the maximized and the normal window state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Maximize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private System.Windows.Interop.HwndSource m_HwndSource = null;
        private CustomWindowBase.MONITORINFO _monitorInfo = null;

        private Point mouseDelta;
        #endregion Event Handlers
    }
}
