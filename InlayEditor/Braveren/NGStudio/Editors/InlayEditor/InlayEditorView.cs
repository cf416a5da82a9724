/*
 * Hosts a native child window inside WPF for the inlay and republishes its Win32 mouse and
 * keyboard messages as dependency properties that bindings can observe, together with the layout
 * and view plumbing around it. Win32Host creates the child HWND in BuildWindowCore and resizes it
 * with MoveWindow whenever its arranged size changes. Mouse messages from its hook and key
 * messages from TranslateAccelerator become new Win32MouseData and Win32KeyData values.
 * AspectRatioBorder fits its child to a fixed width-to-height ratio, and InlayEditorViewFactory
 * with InlayEditorView plugs an InlayEditorControl into the view framework for InlayEditorModel
 * models. MouseDataValidationRule rejects the sentinel mouse value that all five mouse properties
 * start with.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;


namespace Braveren.NGStudio.Editors.InlayEditor
{
    /// <summary>
    /// Win32 HWND host for the inlay.
    /// </summary>
    public class Win32Host : HwndHost, IKeyboardInputSink
    {
        const uint RESDEBUG_USER = 802;
        const uint RESDEBUG_LEVEL_INLAY = 5;

        #region Interop
        /// <summary>
        /// Styles for the child created in BuildWindowCore: it is visible from creation and clips
        /// sibling and child windows out of its painting.
        /// </summary>
        internal const int WS_CHILD = 0x40000000;
        internal const int WS_VISIBLE = unchecked((int)0x10000000);
        internal const int WS_CLIPSIBLINGS = 0x04000000;
        internal const int WS_CLIPCHILDREN = 0x02000000;
        internal const int LBS_NOTIFY = 0x0001;
        /// <summary>
        /// HOST_ID is passed as the hMenu argument of CreateWindowEx, which for a WS_CHILD window
        /// is its child-window identifier rather than a menu.
        /// </summary>
        internal const int HOST_ID = 0x00000002;
        internal const int LISTBOX_ID = 0x00000001;
        internal const int WS_VSCROLL = 0x00200000;
        internal const int WS_BORDER = 0x00800000;
        // Extended window style that accepts dropped files
        internal const int WS_EX_ACCEPTFILES = 0x00000010;
        internal const int WM_WINDOWPOSCHANGING = 0x0046;
        // Keyboard and mouse messages.
        internal const int WM_KEYDOWN = 0x0100;
        internal const int WM_KEYUP = 0x0101;
        internal const int WM_MOUSEMOVE = 0x0200;
        internal const int WM_LBUTTONDOWN = 0x0201;
        internal const int WM_LBUTTONUP = 0x0202;
        internal const int WM_LBUTTONDBLCLK = 0x0203;
        internal const int WM_NCHITEST = 0x0084;
        internal const int WM_SETCURSOR = 0x0020;
        internal const int WM_SETFOCUS = 0x0007;
        internal const int WM_KILLFOCUS = 0x0008;
        internal const int WM_SYSCHAR = 0x0106;


        /// <summary>
        /// Sequential layout keeps the four ints in the native RECT order that GetWindowRect fills,
        /// in screen coordinates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;                             // x position of upper-left corner
            public int Top;                              // y position of upper-left corner
            public int Right;                            // x position of lower-right corner
            public int Bottom;                           // y position of lower-right corner
        }

	    [DllImport("user32.dll")]
	    public static extern int DefWindowProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, 
		    System.IntPtr lParam);

	    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError=true)]
        internal static extern System.IntPtr LoadCursor(System.IntPtr hInstance, int lpCursorName);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError=true)]
        internal static extern System.IntPtr SetCursor(System.IntPtr hCursor);
            
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(System.IntPtr hWnd, out RECT lpRect);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool MoveWindow(System.IntPtr hwnd, 
            int x, int y, int width, int height, bool repaint);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr CreateWindowEx
        ( int dwExStyle,
            System.IntPtr lpszClassName,
            string lpszWindowName,
            int style,
            int x,
            int y,
            int width,
            int height,
            System.IntPtr hwndParent,
            System.IntPtr hMenu,
            System.IntPtr hInst,
            [MarshalAs(UnmanagedType.AsAny)] object pvParam
        );
        /// <summary>
        /// Same native entry point as CreateWindowEx, but it takes the class name as a string; the
        /// first overload instead passes a class atom in the low word of the class pointer.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "CreateWindowEx")]
        internal static extern IntPtr CreateWindowEx2
        ( int dwExStyle,
            string lpszClassName,
            string lpszWindowName,
            int style,
            int x,
            int y,
            int width,
            int height,
            System.IntPtr hwndParent,
            System.IntPtr hMenu,
            System.IntPtr hInst,
            [MarshalAs(UnmanagedType.AsAny)] object pvParam
        );
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool DestroyWindow(System.IntPtr hwnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern System.IntPtr GetFocus();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern System.IntPtr SetFocus(System.IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern System.IntPtr SetCapture(System.IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);
        
        // https://msdn.microsoft.com/en-us/library/windows/desktop/ms646306%28v=vs.85%29.aspx

        const uint MAPVK_VK_TO_VSC = 0;
        const uint MAPVK_VSC_TO_VK = 1;
        const uint MAPVK_VK_TO_CHAR = 2;
        const uint MAPVK_VSC_TO_VK_EX = 3;
        const uint MAPVK_VK_TO_VSC_EX = 4;

        #endregion

        #region Properties

        /// <summary>
        /// Sentinel with wParam, x and y all -1, built anew on each read; it is the default of
        /// every mouse property and the value MouseDataValidationRule compares against with Equals.
        /// </summary>
        public static Win32MouseData InvalidMouseData
        {
            get
            {
                Win32MouseData data =  new Win32MouseData();
                data.wParam = -1;
                data.x = -1;
                data.y = -1;
                return data;
            }
        }

        /// <summary>
        /// Each mouse property holds the last event of its kind in client coordinates, with the raw
        /// wParam carrying the button and modifier-key flags of the message.
        /// </summary>
        public static readonly DependencyProperty MouseMoveProperty =
            DependencyProperty.Register("MouseMove", typeof(Win32MouseData), typeof(Win32Host),
            new UIPropertyMetadata(InvalidMouseData));

        public Win32MouseData MouseMove
        {
            get { return (Win32MouseData)GetValue(MouseMoveProperty); }
            set { SetValue(MouseMoveProperty, value); }
        }

        public static readonly DependencyProperty MouseUpProperty =
            DependencyProperty.Register("MouseUp", typeof(Win32MouseData), typeof(Win32Host),
            new UIPropertyMetadata(InvalidMouseData));

        public Win32MouseData MouseUp
        {
            get { return (Win32MouseData)GetValue(MouseUpProperty); }
            set { SetValue(MouseUpProperty, value); }
        }

        public static readonly DependencyProperty MouseDownProperty =
            DependencyProperty.Register("MouseDown", typeof(Win32MouseData), typeof(Win32Host),
            new UIPropertyMetadata(InvalidMouseData));

        public Win32MouseData MouseDown
        {
            get { return (Win32MouseData)GetValue(MouseDownProperty); }
            set { SetValue(MouseDownProperty, value); }
        }

        public static readonly DependencyProperty MouseDoubleDownProperty =
            DependencyProperty.Register("MouseDoubleDown", typeof(Win32MouseData), typeof(Win32Host),
            new UIPropertyMetadata(InvalidMouseData));

        public Win32MouseData MouseDoubleDown
        {
            get { return (Win32MouseData)GetValue(MouseDoubleDownProperty); }
            set { SetValue(MouseDoubleDownProperty, value); }
        }

        public static readonly DependencyProperty NCHITTestProperty =
            DependencyProperty.Register("NCHITTest", typeof(Win32MouseData), typeof(Win32Host),
            new UIPropertyMetadata(InvalidMouseData));

        public Win32MouseData NCHITTest
        {
            get { return (Win32MouseData)GetValue(NCHITTestProperty); }
            set { SetValue(NCHITTestProperty, value); }
        }

        /// <summary>
        /// Handle of the native child created in BuildWindowCore; MoveWindow, SetFocus, SetCapture
        /// and GetWindowRect all act on it.
        /// </summary>
        public static readonly DependencyProperty Win32HandleProperty =
            DependencyProperty.Register("Win32Handle", typeof(IntPtr), typeof(Win32Host),
            new UIPropertyMetadata((PropertyChangedCallback)null));

        public IntPtr Win32Handle
        {
            get { return (IntPtr)GetValue(Win32HandleProperty); }
            set { SetValue(Win32HandleProperty, value); }
        }

        public static readonly DependencyProperty InlaySizeProperty =
            DependencyProperty.Register("InlaySize", typeof(Size), typeof(Win32Host),
            new UIPropertyMetadata(new Size(0,0), 
                new PropertyChangedCallback(Win32Host.OnInlaySizePropertyChanged)));

        /// <summary>
        /// Runs when ArrangeOverride stores a new size, so the native child follows WPF layout; the
        /// child is always placed at the host's origin.
        /// </summary>
        public static void OnInlaySizePropertyChanged( DependencyObject d,
              DependencyPropertyChangedEventArgs e)
        {
            Win32Host host = d as Win32Host;
            Size size = (Size)e.NewValue;
            // Width is rounded down to an even number and height truncated: a size of 641.7 by
            // 360.9 gives 641.7/2 = 320.85, then 320 * 2 = 640, and height 360.
            MoveWindow(host.Win32Handle, 0, 0, ((int)(size.Width/2)) * 2, (int)size.Height, true);
            // IsInlayLoaded turns true the first time both dimensions are non-zero and is never
            // cleared here, so a later collapse to 0 by 0 leaves it true.
            if ( !host.IsInlayLoaded && size.Width != 0 && size.Height != 0 )
            {
                host.IsInlayLoaded = true;
            }
        }
        public Size InlaySize
        {
            get { return (Size) GetValue(InlaySizeProperty); }
            set { SetValue(InlaySizeProperty, value); }
        }

        public static readonly DependencyProperty IsInlayLoadedProperty =
            DependencyProperty.Register("IsInlayLoaded", typeof(bool), typeof(Win32Host),
            new FrameworkPropertyMetadata(false));

        public bool IsInlayLoaded
        {
            get { return (bool)GetValue(IsInlayLoadedProperty); }
            set { SetValue(IsInlayLoadedProperty, value); }
        }

        /// <summary>
        /// Key properties hold the last key-down and key-up translated in TranslateAccelerator,
        /// each as a new Win32KeyData.
        /// </summary>
        public static readonly DependencyProperty Win32KeyDownProperty =
            DependencyProperty.Register("Win32KeyDown", typeof(Win32KeyData), typeof(Win32Host),
                new UIPropertyMetadata(new Win32KeyData()));

        public Win32KeyData Win32KeyDown
        {
            get { return (Win32KeyData)GetValue(Win32KeyDownProperty); }
            set { SetValue(Win32KeyDownProperty, value); }
        }

        public static readonly DependencyProperty Win32KeyUpProperty =
            DependencyProperty.Register("Win32KeyUp", typeof(Win32KeyData), typeof(Win32Host),
                new UIPropertyMetadata(new Win32KeyData()));

        public Win32KeyData Win32KeyUp
        {
            get { return (Win32KeyData)GetValue(Win32KeyUpProperty); }
            set { SetValue(Win32KeyUpProperty, value); }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Attaching the hook routes the child window's messages into OnMessageHook; stretching
        /// lets the host fill its slot so ArrangeOverride receives the whole size.
        /// </summary>
        public Win32Host()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            
            MessageHook += new System.Windows.Interop.HwndSourceHook(OnMessageHook);
			
            AllowDrop = true;
 
        }
        /// <summary>
        /// Takes the low 16 bits as signed, so a negative client coordinate (possible while
        /// capture is held and the pointer is left of or above the window) reads as a negative
        /// value.
        /// </summary>
        public static int LoWord(System.IntPtr lParam)
        {
            // Example: lParam 0x0014FFF6 has low word 0xFFF6, which reads as -10 rather than
            // 65526.
            return unchecked((short)(lParam.ToInt64() & 0xFFFF));
        }
        /// <summary>
        /// Takes bits 16 to 31 as signed, like LoWord. The value is read as 64 bits, so it does
        /// not throw on a 64-bit process.
        /// </summary>
        public static int HiWord(IntPtr lParam)
        {
            // Example: lParam 0xFFEC0005 shifted right by 16 leaves 0xFFEC, which reads as -20.
            return unchecked((short)((lParam.ToInt64() >> 16) & 0xFFFF));
        }
        
        /// <summary>
        /// Loads a predefined system cursor by its id, since hInstance is zero, and only stores it;
        /// it takes effect on the next WM_SETCURSOR.
        /// </summary>
        public void SetCursor( IDC_STANDARD_CURSORS Cursor )
        {
            _cursor = LoadCursor(IntPtr.Zero, (int)Cursor);
        }
        public void SetDefaultCursor()
        {
            // With the handle cleared, WM_SETCURSOR is left unhandled and the window's default
            // cursor handling applies again.
            _cursor = IntPtr.Zero;
        }
        #endregion

        #region Non-Public Methods

        // This gets called by the window procedure for this window
        public IntPtr OnMessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // This is _not_ the default case, but it gets the job done
            handled = false;
            Win32MouseData mouse;
            // handled stays false except when a stored cursor is applied, so every mouse message
            // still reaches default processing after being recorded, and the zero return is then
            // ignored.
            switch (msg)
            {
                case WM_SETCURSOR:
                    // WM_SETCURSOR gets sent with each process when the mouse moves.
                    if (_cursor != IntPtr.Zero)
                    {
                        // Resolves to the static user32 SetCursor because _cursor is an IntPtr;
                        // marking the message handled keeps default processing from resetting the
                        // cursor afterwards.
                        SetCursor(_cursor);
                        handled = true;
                    }
                    break;
                case WM_LBUTTONDOWN:
                    // Focus is taken so key messages reach this window, and capture keeps moves
                    // and the matching button-up arriving while the pointer is outside it, which
                    // is where negative coordinates come from.
                    SetFocus(this.Win32Handle);
                    SetCapture(this.Win32Handle);
                    mouse = new Win32MouseData();
                    mouse.wParam = wParam.ToInt32();
                    mouse.x = LoWord(lParam);
                    mouse.y = HiWord(lParam);
                    MouseDown = mouse;
                    break;
                case WM_LBUTTONDBLCLK:
                    SetFocus(this.Win32Handle);
                    mouse = new Win32MouseData();
                    mouse.wParam = wParam.ToInt32();
                    mouse.x = LoWord(lParam);
                    mouse.y = HiWord(lParam);
                    MouseDoubleDown = mouse;
                    break;
                case WM_LBUTTONUP:
                    // Capture is released before MouseUp is set, so handlers reacting to the
                    // property change already run without capture.
                    ReleaseCapture();
                    mouse = new Win32MouseData();
                    mouse.wParam = wParam.ToInt32();
                    mouse.x = LoWord(lParam);
                    mouse.y = HiWord(lParam);
                    MouseUp = mouse;
                    break;
                case WM_MOUSEMOVE:
                    // Every move also takes focus, so hovering over the inlay pulls keyboard focus
                    // to it even without a click.
                    SetFocus(this.Win32Handle);
                    mouse = new Win32MouseData();
                    mouse.wParam = wParam.ToInt32();
                    mouse.x = LoWord(lParam);
                    mouse.y = HiWord(lParam);
                    // Only a change of position is published; a move at the same x and y, such as
                    // one where only the button flags in wParam differ, leaves MouseMove as it
                    // was.
                    if ( mouse.x != MouseMove.x || mouse.y != MouseMove.y )
                    {
                        MouseMove = mouse;
                    }
                    break;
                case WM_NCHITEST:
                    RECT clientRect = new RECT();
                    GetWindowRect(this.Win32Handle, out clientRect);
                    mouse = new Win32MouseData();
                    mouse.wParam = wParam.ToInt32();
                    // WM_NCHITTEST carries screen coordinates, so the window's screen rectangle is
                    // subtracted: screen (500,300) with Left 420 and Top 260 gives (80,40).
                    mouse.x = LoWord(lParam) - clientRect.Left;
                    mouse.y = HiWord(lParam) - clientRect.Top;
                    break;
                default:
                    break;
            }
            // The result is used only when handled is true, and the cursor case needs no value.
            return IntPtr.Zero;
        }

        // Build the child window.  The base hosting class
        // determines the parent window handle for which it
        // expects us to create our child window beneath.
        // We return the HWND for the child, so that base
        // hosting class can do its business with it, including later
        // DestroyWindowCore().
        protected override HandleRef BuildWindowCore(HandleRef inHwndParent)
        {
            PublicInterface.Get<IPlayerController>();
            
             // Create the actual child HWND.
            if (_atom != 0)
            {
                // Width and height start at zero; the real size arrives through InlaySize and
                // MoveWindow once layout arranges the host.
                Win32Handle = CreateWindowEx(0, (System.IntPtr)_atom, "", WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS | WS_CLIPCHILDREN,
                    0, 0,
                    0, 0,
                    inHwndParent.Handle,
                    (System.IntPtr)HOST_ID,
                    System.IntPtr.Zero, 
                    0);
            }
            else
            {
                // "static" is a predefined system window class, used whenever _atom is zero.
                Win32Handle = CreateWindowEx2(0, "static", "", WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS | WS_CLIPCHILDREN,
                    0, 0,
                    0, 0,
                    inHwndParent.Handle,
                    (System.IntPtr)HOST_ID,
                    System.IntPtr.Zero, 
                    0);
            }
            try
            {
                Marshal.GetLastWin32Error();
            }
            catch (Exception e)
            {
                string exceptionMsg = e.Message;
            }

			// Return the new handle to the new window.
            // Not important what we do beyond this, as long as
            // eventually DestroyWindowCore gets called with this window.
            return new HandleRef(this, Win32Handle);
        }
		
		// Destroy the child window created above.
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            // HwndHost calls this with the handle that BuildWindowCore returned.
            DestroyWindow(hwnd.Handle);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Storing the arranged size triggers OnInlaySizePropertyChanged, which resizes the
            // native child; an unchanged size raises no callback, so no MoveWindow follows.
            InlaySize = finalSize;
            return finalSize;
        }
        
        bool IKeyboardInputSink.TranslateAccelerator(ref MSG msg, ModifierKeys modifiers)
        {
            bool processed = false;

            // Only WM_KEYDOWN and WM_KEYUP are translated and claimed by returning true; any other
            // message, such as WM_SYSCHAR, returns false and continues normal keyboard processing.
            if (msg.message == WM_KEYDOWN)
            {
                int key = ((IntPtr)msg.wParam).ToInt32();
                // MAPVK_VK_TO_CHAR gives the unshifted character and sets the top bit for a dead
                // key, which the mask clears; VK_A gives 'A' whether or not Shift is down, and
                // keys with no character give '\0'.
                uint keychar = MapVirtualKey((uint)key, MAPVK_VK_TO_CHAR) & 0x7FFFFFFF;
                
                Win32KeyData data = new Win32KeyData();
                data.Key = KeyInterop.KeyFromVirtualKey(key);
                data.KeyChar = Convert.ToChar(keychar);
                // Shift, Ctrl and Alt state comes from WPF's argument rather than from the
                // message, so consumers must read Modifiers to tell 'a' from 'A'.
                data.Modifiers = modifiers;
                Win32KeyDown = data;   

                processed = true;
            }
            if (msg.message == WM_KEYUP)
            {
                // Built the same way as the key-down data, so both properties describe a key
                // identically.
                int key = msg.wParam.ToInt32();
                uint keychar = MapVirtualKey((uint)key, MAPVK_VK_TO_CHAR) & 0x7FFFFFFF;

                Win32KeyData data = new Win32KeyData();
                data.Key = KeyInterop.KeyFromVirtualKey(key);
                data.KeyChar = Convert.ToChar(keychar);
                data.Modifiers = modifiers;
                Win32KeyUp = data;   
                processed = true;
            }

            return processed;
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Class atom used by BuildWindowCore when non-zero; zero selects the "static" class.
        /// </summary>
        private ushort _atom;
        /// <summary>
        /// Cursor handle from LoadCursor, or zero for default handling; read on every WM_SETCURSOR.
        /// </summary>
        private IntPtr _cursor = IntPtr.Zero;
        #endregion
    }

    /// <summary>
    /// Sizes itself and its child to the largest rectangle with the set ratio that fits the offered
    /// space, with 16:9 until SetAspectRatio is called.
    /// </summary>
    public class AspectRatioBorder : Border
    {
        /// <summary>
        /// Overwritten on every measure and arrange pass, so it holds the size from the latest one.
        /// </summary>
        private Size _inlaySize;
        public Size InlaySize { get { return _inlaySize; } }

        // 16:9
        private double _aspectRatio = (double) 1.7777777777777777;

        public AspectRatioBorder()
        {
        }

        public void SetAspectRatio( int widthRatio, int heightRatio)
        {
            // Example: (4,3) gives 1.333. The division is floating point, so a heightRatio of 0
            // yields infinity or NaN instead of throwing.
            _aspectRatio = (double)widthRatio / (double)heightRatio;
            // Only arrange is invalidated, so ArrangeOverride refits the child within its current
            // final size without a new measure pass.
            this.InvalidateArrange();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double newHeight;
            double newWidth;
            double currentAspectRatio;

            newHeight = availableSize.Height;
            newWidth = availableSize.Width;
            // Examples with 16:9: 1000 by 400 gives 2.5, so width becomes 711.1 and height stays
            // 400; 800 by 600 gives 1.333, so height becomes 450; an unbounded height gives ratio
            // 0 and width 1280 yields height 720.
            currentAspectRatio = newWidth / newHeight;

            // A currentAspectRatio greater than the aspect ratio means that the preferred width is too wide for the current
            //  aspect ratio.
            if (newHeight > 0 && currentAspectRatio > _aspectRatio)
            {
                // Make the newWidth smaller to maintain the aspect ratio.
                newWidth = _aspectRatio * newHeight;
            }
            else
            {
                // Else make the height smaller to maintain the aspect ratio.
                newHeight = newWidth / _aspectRatio;
            }

            _inlaySize = new Size(newWidth, newHeight);

            // Tell the layout system that this is the size it prefers to be.
            return _inlaySize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double newHeight;
            double newWidth;
            double currentAspectRatio;

            newHeight = finalSize.Height;
            newWidth = finalSize.Width;
            // The same fitting as MeasureOverride, applied to the final size, so the border uses
            // the fitted size even when its parent offers more.
            currentAspectRatio = newWidth / newHeight;


            // A currentAspectRatio greater than the aspect ratio means that the preferred width is too wide for the current
            // aspect ratio.
            if (newHeight > 0 && currentAspectRatio > _aspectRatio)
            {
                // Make the newWidth smaller to maintain the aspect ratio.
                newWidth = _aspectRatio * newHeight;
            }
            else
            {
                // Else make the height smaller to maintain the aspect ratio.
                newHeight = newWidth / _aspectRatio;
            }

            _inlaySize = new Size(newWidth, newHeight);
            // Child must be set before layout; it is arranged at (0,0), so leftover space lies to
            // the right or below it rather than around it.
            Child.Arrange(new Rect(new Point(0, 0), _inlaySize) );


            // Tell the layout system that this is the size of the border.
            return _inlaySize;
        }
    }

    public class InlayEditorViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            // Model and hint are ignored; each call returns a new view with its own control.
            return new InlayEditorView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            Type modelType = model.GetType();
            // Matches InlayEditorModel and any type deriving from it; a null model throws on
            // GetType.
            if (typeof(InlayEditorModel).IsAssignableFrom(modelType) == false)
            {
                return MvRanking.MisMatch;
            }
            return MvRanking.PerfectMatch;
        }
    }

    
    /// <summary>
    /// View hosting the inlay editor control.
    /// </summary>
    public class InlayEditorView : View, IInlayEditorView, IPublicInterface
    {
        public InlayEditorView()
            : base()
        {
            // The control exists from construction, so UIElement and Inject work before a model is
            // assigned.
            _inlayEditorControl = new InlayEditorControl();
        }
        public override void Shutdown()
        {
            base.Shutdown();
        }

        #region IInlayEditorView Members

        public string Description
        {
            get
            {
                return "Inlay Editor View";
            }
        }

        public override string ViewName
        {
            get
            {
                return "Inlay";
            }
        }

        public override IModel Model
        {
            set
            {
                // Only the setter is overridden and reads go to the base, so the control's
                // DataContext is set to the model just stored and its bindings follow it.
                base.Model = value;
                if (_inlayEditorControl != null)
                {
                    _inlayEditorControl.DataContext = this.Model;
                }
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _inlayEditorControl;
            }
        }
        public override bool Inject(FrameworkElement element, string target)
        {
            // The control's result is returned unchanged.
            return _inlayEditorControl.Inject(element, target);
        }
        #endregion
     
       
        private InlayEditorControl _inlayEditorControl;

    }

    /// <summary>
    /// Filters out invalid mouse data.
    /// </summary>
    public class MouseDataValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The value must be a Win32MouseData or the cast throws.
            Win32MouseData data = (Win32MouseData)value;
            if (data.Equals(Win32Host.InvalidMouseData) )
            {
                // A failed result keeps a binding from passing the value on to its source, so a
                // mouse property still holding its sentinel is not propagated; any other value
                // passes.
                return new ValidationResult(false, "invalid data: filter out");
            }

            return new ValidationResult(true, null);
        }
    }
}
