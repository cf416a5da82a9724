using System;
using System.Runtime.InteropServices;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.Editors.InlayEditor
{
    /// <summary>
    /// Model of the inlay window. The Win32 host of InlayEditorControl writes its window handle,
    /// size, loaded state and raw input here, and the model hands the input on as Win32 events to
    /// whoever edits in the inlay.
    /// </summary>
    public class InlayEditorModel : Model, IInlayEditorModel
    {
        [DllImport("ole32.dll")]
        private static extern int RegisterDragDrop(IntPtr hwnd, IWin32DropTarget pDropTarget);

        [DllImport("ole32.dll")]
        private static extern int RevokeDragDrop(IntPtr hwnd);

        private Size _aspectRatio = new Size(16, 9);
        private Size _inlaySize;
        private int _fullScreenState;
        private bool _isInlayLoaded;
        private IntPtr _win32Handle;
        private IDC_STANDARD_CURSORS _cursor = IDC_STANDARD_CURSORS.IDC_ARROW;
        private bool _isSelectionRectangleVisible;

        public event Win32MouseEventHandler Win32MouseMove;
        public event Win32MouseEventHandler Win32MouseUp;
        public event Win32MouseEventHandler Win32MouseDown;
        public event Win32MouseEventHandler Win32MouseDoubleDown;
        public event Win32MouseEventHandler Win32NCHITTest;
        public event InlayLoadedHandler InlayLoaded;
        public event Win32KeyEventHandler Win32KeyDown;
        public event Win32KeyEventHandler Win32KeyUp;

        /// <summary>
        /// Width to height of the picture, e.g. 16 x 9; the control keeps the inlay in it.
        /// </summary>
        public Size AspectRatio
        {
            get { return _aspectRatio; }
            set { _aspectRatio = value; OnPropertyChanged("AspectRatio"); }
        }

        public Size InlaySize
        {
            get { return _inlaySize; }
            set { _inlaySize = value; OnPropertyChanged("InlaySize"); }
        }

        /// <summary>
        /// 0 is the normal (not full screen) state.
        /// </summary>
        public int FullScreenState
        {
            get { return _fullScreenState; }
            set
            {
                _fullScreenState = value;
                OnPropertyChanged("FullScreenState");
                OnPropertyChanged("IsFullScreen");
            }
        }

        public bool IsFullScreen
        {
            get { return _fullScreenState != 0; }
        }

        /// <summary>
        /// InlayLoaded is raised when the inlay first reports itself loaded.
        /// </summary>
        public bool IsInlayLoaded
        {
            get { return _isInlayLoaded; }
            set
            {
                bool loaded = value && !_isInlayLoaded;
                _isInlayLoaded = value;
                OnPropertyChanged("IsInlayLoaded");
                if (loaded && InlayLoaded != null)
                {
                    InlayLoaded();
                }
            }
        }

        public IntPtr Win32Handle
        {
            get { return _win32Handle; }
            set { _win32Handle = value; OnPropertyChanged("Win32Handle"); }
        }

        public Win32MouseData MouseMove { set { Raise(Win32MouseMove, value); } }
        public Win32MouseData MouseUp { set { Raise(Win32MouseUp, value); } }
        public Win32MouseData MouseDown { set { Raise(Win32MouseDown, value); } }
        public Win32MouseData MouseDoubleDown { set { Raise(Win32MouseDoubleDown, value); } }
        public Win32MouseData NCHITTest { set { Raise(Win32NCHITTest, value); } }
        public Win32KeyData KeyDown { set { Raise(Win32KeyDown, value); } }
        public Win32KeyData KeyUp { set { Raise(Win32KeyUp, value); } }

        public void Win32RegisterDragDrop(IWin32DropTarget target)
        {
            RegisterDragDrop(Win32Handle, target);
        }

        public void Win32RevokeDragDrop()
        {
            RevokeDragDrop(Win32Handle);
        }

        /// <summary>
        /// The cursor the inlay window shows; the control hands it to its Win32 host.
        /// </summary>
        public IDC_STANDARD_CURSORS Cursor
        {
            get { return _cursor; }
            set { _cursor = value; OnPropertyChanged("Cursor"); }
        }

        public bool IsSelectionRectangleVisible
        {
            get { return _isSelectionRectangleVisible; }
            set { _isSelectionRectangleVisible = value; OnPropertyChanged("IsSelectionRectangleVisible"); }
        }

        private static void Raise(Win32MouseEventHandler handler, Win32MouseData data)
        {
            if (handler != null)
            {
                handler(data.wParam, data.x, data.y);
            }
        }

        private static void Raise(Win32KeyEventHandler handler, Win32KeyData data)
        {
            if (handler != null)
            {
                handler(data.Key, data.KeyChar, data.Modifiers);
            }
        }
    }
}
