/*
 * Places an existing native window inside WPF layout. BuildWindowCore re-parents the window named
 * by Win32Handle under the host and changes its style from popup to child, so Win32Handle must be
 * set before the host is built. A message hook turns mouse messages into Win32MouseData property
 * values that bindings can watch, applies a custom cursor, suppresses background erasing, and
 * answers WM_PAINT by refreshing the current media sample taken from InlayConnector. Refresh does
 * nothing until bEnable is true, and it also runs when the host's position changes.
 * DestroyWindowCore is empty, so the host leaves the native window alive.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using AID = Braveren.AppFramework.ResDebug;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{

    //NC - create a new class extending HwndHost
    // an HwndHost can inlay the BraverenInlay 
    public class Win32Inlay : HwndHost
    {
        #region Win32 Stuff

        // Win32 window styles
        internal const int WS_POPUP = unchecked((int)0x80000000);
        internal const int WS_CHILD = 0x40000000;
        internal const int WS_VISIBLE = 0x10000000;
        internal const int WS_CLIPSIBLINGS = 0x04000000;
        internal const int WS_CLIPCHILDREN = 0x02000000;

        internal const int LBS_NOTIFY = 0x00000001;
        internal const int HOST_ID = 0x00000002;
        internal const int LISTBOX_ID = 0x00000001;

        internal const int WS_VSCROLL = 0x00200000;
        internal const int WS_BORDER = 0x00800000;


        internal const int WS_EX_ACCEPTFILES = 0x00000010;
        internal const int WS_EX_LAYERED = 0x00080000;

        internal const int RDW_INVALIDATE = 0x0001;
        internal const int RDW_ERASE = 0x0004;
        internal const int RDW_ALLCHILDREN = 0x0080;
        internal const int RDW_FRAME = 0x0400;

        internal const int GWL_STYLE = -16;
        internal const int GWL_EXSTYLE = -20;

        internal const int SW_SHOW = 5;
        internal const int SW_HIDE = 0;
        internal const int SW_MINIMIZE = 6;


        /// <summary>
        /// Laid out sequentially to match the native rectangle's four-integer field order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// SetParent和GetParent 函数可以改变或者返回里一个窗口对象的直属父窗口
        /// </summary>
        /// <param name="hWndChild">是子窗口的句柄</param>
        /// <param name="hWndNewParent">是父窗口的句柄（一个已知的父窗口）</param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// 设置窗口显示或隐藏
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="nCmdShow"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool ValidateRect(IntPtr hWnd, IntPtr lpRect);

        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);

        // Win32 Child Window Messages
        [DllImport("user32.dll")]
        public static extern IntPtr DefWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr LoadCursor(IntPtr hInstance, int lpCursorName);

        // Win32设置指针图标
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SetCursor(IntPtr hCursor);


        #endregion Win32 Stuff 

        #region Dependency Properties

        public Win32MouseData MouseMove
        {
            get { return (Win32MouseData)GetValue(MouseMoveProperty); }
            set { SetValue(MouseMoveProperty, value); }
        }

        public static readonly DependencyProperty MouseMoveProperty =
            DependencyProperty.Register("MouseMove", typeof(Win32MouseData), typeof(Win32Inlay), new UIPropertyMetadata(new Win32MouseData()));


        public Win32MouseData MouseUp
        {
            get { return (Win32MouseData)GetValue(MouseUpProperty); }
            set { SetValue(MouseUpProperty, value); }
        }

        public static readonly DependencyProperty MouseUpProperty =
            DependencyProperty.Register("MouseUp", typeof(Win32MouseData), typeof(Win32Inlay), new UIPropertyMetadata(new Win32MouseData()));


        public Win32MouseData MouseDown
        {
            get { return (Win32MouseData)GetValue(MouseDownProperty); }
            set { SetValue(MouseDownProperty, value); }
        }

        public static readonly DependencyProperty MouseDownProperty =
            DependencyProperty.Register("MouseDown", typeof(Win32MouseData), typeof(Win32Inlay), new UIPropertyMetadata(new Win32MouseData()));


        public Win32MouseData NCHITTest
        {
            get { return (Win32MouseData)GetValue(NCHITTestProperty); }
            set { SetValue(NCHITTestProperty, value); }
        }


        public static readonly DependencyProperty NCHITTestProperty =
            DependencyProperty.Register("NCHITTest", typeof(Win32MouseData), typeof(Win32Inlay), new UIPropertyMetadata(new Win32MouseData()));


        /// <summary>
        /// Win32窗口加载句柄属性
        /// </summary>
        public IntPtr Win32Handle
        {
            get { return (IntPtr)GetValue(Win32HandleProperty); }
            set { SetValue(Win32HandleProperty, value); }
        }

        public static readonly DependencyProperty Win32HandleProperty =
            DependencyProperty.Register("Win32Handle", typeof(IntPtr), typeof(Win32Inlay), new UIPropertyMetadata(null));


        /// <summary>
        /// Inlay窗口大小属性
        /// </summary>
        public Size InlaySize
        {
            get { return (Size)GetValue(InlaySizeProperty); }
            set { SetValue(InlaySizeProperty, value); }
        }

        /// <summary>
        /// AffectsMeasure makes WPF measure the element again on a change, and the callback copies
        /// the new size into Width and Height through ResizeWindow.
        /// </summary>
        public static readonly DependencyProperty InlaySizeProperty =
            DependencyProperty.Register("InlaySize", typeof(Size), typeof(Win32Inlay), new FrameworkPropertyMetadata(new Size(), FrameworkPropertyMetadataOptions.AffectsMeasure, OnInlaySizePropertyChanged));


        /// <summary>
        /// 代理改变Inlay窗口大小属性的方法
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void OnInlaySizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Win32Inlay pThis = d as Win32Inlay;
            Size NewSize = (Size)e.NewValue;

            DebugLog.Traceln(2u, 3u,
                "BraverenInlay(hWnd {0:x}): Win32 InlaySizeChanged ({1} x {2})", pThis.Win32Handle.ToInt32(), NewSize.Width, NewSize.Height);

            // Has no effect while Win32Handle is still zero.
            pThis.ResizeWindow(NewSize);
        }

        #endregion Dependency Properties

        /// <summary>
        /// Starts false, so Refresh returns false and paints nothing until a caller enables it.
        /// </summary>
        private bool mEnable = false;

        public bool bEnable
        {
            get { return mEnable; }
            set { mEnable = value; }
        }

        #region public Members

        // Win32 window handles -- used as parent window handles
        // for the HWNDHost derived classes and for the destroy 
        // window 
        public IntPtr hWndParent;

        // The BRAVEREN Inlay
        public BraverenInlay _BraverenInlay;

        /// <summary>
        /// Zero means no custom cursor; WM_SETCURSOR then goes on to DefWindowProc, which applies
        /// the window's default cursor.
        /// </summary>
        private IntPtr _cursor = IntPtr.Zero;

        private System.Windows.Threading.DispatcherOperation _seekDispatcherOperation;

        /// <summary>
        /// The last bounding box seen; it lets repeated layout passes with an unchanged rectangle
        /// skip a refresh.
        /// </summary>
        private Rect lastPos;
        #endregion Public Members

        /// <summary>
        /// NC - Class constructor
        /// </summary>
        public Win32Inlay() : base()
        {
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;

            // Hooked in the constructor, before the native window is attached, so no message
            // arriving after BuildWindowCore is missed.
            this.MessageHook += OnMessageHook;

            this.AllowDrop = true;
        }


        /// <summary>
        /// NC - build window will be called when the HWNDHost is bound to its actual size (messages go back? = Yes WM_SIZE)
        /// </summary>
        /// <param name="inHwndParent"></param>
        /// <returns></returns>
        protected override HandleRef BuildWindowCore(HandleRef inHwndParent)
        {

            // Kept public as the handle of the window this inlay is attached to.
            this.hWndParent = inHwndParent.Handle;

            // Moves the native window under the window that HwndHost supplies.
            SetParent(Win32Handle, hWndParent);


            // Set the Focus
            SetFocus(hWndParent);

            int retValue = GetWindowLong(Win32Handle, GWL_STYLE);

            // Ensure that the window no longer has the popup window style and has
            // the new child window style.

            int newValue = retValue & ~WS_POPUP;
            // For example, a style of 0x90000000 (popup and visible) becomes 0x10000000 once the
            // popup bit is cleared, then 0x50000000 once the child bit is added. HwndHost needs a
            // child window under its parent.
            newValue |= WS_CHILD;

            int newRetValue = SetWindowLong(Win32Handle, GWL_STYLE, newValue);

            if (newRetValue == 0)
            {
                int error = Marshal.GetLastWin32Error();
            }


            // The handle is wrapped with this object as its owner, so the native window's handle
            // stays tied to this host.
            return new HandleRef(this, Win32Handle);


        } // HwndHost BuildWindow- Core


        protected override void DestroyWindowCore(HandleRef hwnd)
        {            
        }


        public void ResizeWindow(Size s)
        {
            if (Win32Handle == IntPtr.Zero)
                return;

            // Only the WPF size is set; HwndHost then moves the native child to match the new
            // layout.
            Width = s.Width;
            Height = s.Height;
        }


        public void SetCursor(IDC_STANDARD_CURSORS Cursor)
        {
            // A zero instance handle selects one of the system's predefined cursors. It takes
            // effect at the next WM_SETCURSOR.
            _cursor = LoadCursor(IntPtr.Zero, (int)Cursor);
        }

        public void SetDefaultCursor()
        {
            _cursor = IntPtr.Zero;
        }

        public static int LoWord(IntPtr lParam)
        {
            // Keeps the low 16 bits. For lParam 0x00C80064 this gives 100, and HiWord gives 200.
            // Both results fall between 0 and 65535.
            return lParam.ToInt32() & 0xffff;
        }

        public static int HiWord(IntPtr lParam)
        {
            // The shift is 16, which is the value of WS_EX_ACCEPTFILES.
            return (lParam.ToInt32() >> WS_EX_ACCEPTFILES) & 0xffff;
        }


        public IntPtr OnMessageHook(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // Messages count as unhandled unless a case below sets this flag.
            handled = false;

            switch (msg)
            {
                case 0x20: //WM_SETCURSOR: 
                    // The custom cursor replaces the default only while one has been loaded
                    // through SetCursor.
                    if (_cursor != IntPtr.Zero)
                    {
                        Win32Inlay.SetCursor(_cursor);
                        handled = true;
                    }

                    break;



                case 0x0201: //WM_LBUTTONDOWN
                    // Left button press and release are published as new values with client
                    // coordinates and the key-state flags from wParam.
                    MouseDown = new Win32MouseData() { x = Win32Inlay.LoWord(lParam), y = Win32Inlay.HiWord(lParam), wParam = (int)wParam };

                    break;
                case 0x0202: //WM_LBUTTONUP     
                    MouseUp = new Win32MouseData() { x = Win32Inlay.LoWord(lParam), y = Win32Inlay.HiWord(lParam), wParam = (int)wParam };

                    break;
                case 0x0200: //WM_MOUSEMOVE                        
                    Win32MouseData sCurMouse = new Win32MouseData() { x = Win32Inlay.LoWord(lParam), y = Win32Inlay.HiWord(lParam), wParam = (int)wParam };
                    // some event are sent before the mouse even moved
                    // this reduceces the move events fired accordingly
                    if (sCurMouse.x != MouseMove.x || sCurMouse.y != MouseMove.y)
                    {
                        MouseMove = sCurMouse;

                    }
                    break;

                case 0x14: //WM_ERASEBKGND
                    // Do not let window simply erase bkgnd
                    handled = true;
                    // Returning 1 tells Windows the background is already erased, and it returns
                    // before reaching DefWindowProc.
                    return (IntPtr)1;

                case 0x000f: //WM_PAINT
                    // Keep Braveren Inlay pump out
                    // Let fly!
                    if (Refresh())
                    {
                        handled = true;

                        // force validation
                        // otherwise WM_PAINT is sent forever
                        ValidateRect(hWnd, IntPtr.Zero);

                    }
                    break;
                default:
                    // Braveren uninteresting messages ...
                    break;

            } // switch (msg)

            // Every message except background erase reaches here, including ones marked handled.
            // The default result is what gets returned.
            IntPtr hRetVal = DefWindowProc(hWnd, msg, wParam, lParam);

            return hRetVal;

        }

        #region BraverenWrapper Fnc's

        /// <summary>
        /// Returns true only when a media sample was available for this window and has been
        /// refreshed.
        /// </summary>
        public bool Refresh()
        {
            // Sadly we need to check this first as the 
            // we seem to receive WM_PAINT's even when the 
            // tool got closed and completely disabled
            if (bEnable == false)
                return false;

            // The check avoids formatting the debug string when that debug level is off.
            if (ResDebug.Is_wPrintf_User_Level_Active(AID.Debug, AID.Init))
            {
                ResDebug.wPrintf(AID.Debug, AID.Init, String.Format("Win32Inlay - Braveren Inlay Refresh (hWnd {0:X}) \n", _BraverenInlay.hWnd));
            }

            // The sample is looked up by the native window handle, and each sample obtained is
            // released once right after its refresh.
            InlaySample s = InlayConnector.GetCurrentMediaSample(Win32Handle);
            if (s != null)
            {
                // NC create inlayrefreshargs class to see if we need a "true" or "false" parameter for Refresh()
                // VK we must fast refresh because TC will not refresh fast enough last picture which would stay onscreen
                s.Refresh(true, false);
                s.Release();
                return true;
            }
            return false;
        }

        #endregion BraverenWrapper Fnc's

        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            // The base class runs first so the native window is moved before it is repainted.
            base.OnWindowPositionChanged(rcBoundingBox);

            // Trigger a refresh on inlay position change
            if (rcBoundingBox != lastPos)
            {
                lastPos = rcBoundingBox;
                
                Refresh();
            }

        }

    }
}
