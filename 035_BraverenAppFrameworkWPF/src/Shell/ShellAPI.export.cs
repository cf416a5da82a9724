using System;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF.Shell
{
    /// <summary>
    /// Shell change notifications (media inserted and removed) and the shell's file delete.
    /// </summary>
    public static partial class ShellAPI
    {
        /// <summary>
        /// The window messages: the device broadcast, and the message the shell's change
        /// notifications are sent with.
        /// </summary>
        public enum WM : uint
        {
            DevicechangeMsg = 0x0219,
            ShellNotifyMsg = 0x0401,
        }

        [Flags]
        public enum SHCNRF
        {
            InterruptLevel = 0x0001,
            ShellLevel = 0x0002,
            RecursiveInterrupt = 0x1000,
            NewDelivery = 0x8000,
        }

        [Flags]
        public enum SHCNE : uint
        {
            MEDIAINSERTED = 0x00000020,
            MEDIAREMOVED = 0x00000040,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SHChangeNotifyEntry
        {
            public IntPtr pIdl;
            [MarshalAs(UnmanagedType.Bool)]
            public bool Recursively;
        }

        [DllImport("shell32.dll")]
        public static extern uint SHChangeNotifyRegister(IntPtr hwnd, SHCNRF fSources, SHCNE fEvents, WM wMsg, int cEntries,
            [MarshalAs(UnmanagedType.LPArray)] SHChangeNotifyEntry[] pfsne);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        private const uint FO_DELETE = 0x0003;
        private const ushort FOF_SILENT = 0x0004;
        private const ushort FOF_NOCONFIRMATION = 0x0010;
        private const ushort FOF_NOERRORUI = 0x0400;

        /// <summary>
        /// Deletes the file the way the shell does, without asking; false when it was not deleted.
        /// </summary>
        public static bool DeleteFileOperation(string path)
        {
            SHFILEOPSTRUCT operation = new SHFILEOPSTRUCT
            {
                wFunc = FO_DELETE,
                pFrom = path + "\0\0",
                fFlags = FOF_SILENT | FOF_NOCONFIRMATION | FOF_NOERRORUI,
            };
            return SHFileOperation(ref operation) == 0 && !operation.fAnyOperationsAborted;
        }
    }

    public partial class ShellFolderSelectDialog
    {
        /// <summary>
        /// The window that owns the dialog; without one the main window does.
        /// </summary>
        public IntPtr HwndOwner { get; set; }
    }
}
