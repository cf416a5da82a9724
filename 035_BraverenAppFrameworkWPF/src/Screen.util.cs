using System;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The Windows taskbar (an application bar): where it is docked and whether it hides itself.
    /// </summary>
    public partial class Screen
    {
        /// <summary>
        /// The window class of the taskbar.
        /// </summary>
        public const string TaskBarName = "Shell_TrayWnd";

        // The screen edges an application bar can be docked to.
        public const int ABE_LEFT = 0;
        public const int ABE_TOP = 1;
        public const int ABE_RIGHT = 2;
        public const int ABE_BOTTOM = 3;

        public enum AppBarFlags
        {
            ABM_GETSTATE = 0x4,
            ABM_GETTASKBARPOS = 0x5
        }

        [Flags]
        public enum AppBarStates
        {
            AutoHide = 0x1,
            AlwaysOnTop = 0x2
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("shell32.dll")]
        public static extern IntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        /// <summary>
        /// The edge a bar with this rectangle is docked to: a bar at the top left corner is at the
        /// left when it is taller than wide, else at the top; otherwise it is at the bottom when
        /// it starts lower than it starts to the right, else at the right.
        /// </summary>
        public static int GetEdge(RECT rc)
        {
            if (rc.top == rc.left)
                return rc.bottom > rc.right ? ABE_LEFT : ABE_TOP;
            return rc.top > rc.left ? ABE_BOTTOM : ABE_RIGHT;
        }

        public static bool IsAutoHide(AppBarStates state)
        {
            return (state & AppBarStates.AutoHide) == AppBarStates.AutoHide;
        }
    }
}
