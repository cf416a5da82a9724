using System;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF.Shell
{
    public static partial class ShellAPI
    {
        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// The path of the known folder, or an empty string when the machine has none.
        /// </summary>
        public static string GetKnownFolderPath(Guid knownFolderId)
        {
            IntPtr pszPath;
            if (SHGetKnownFolderPath(knownFolderId, 0, IntPtr.Zero, out pszPath) != 0)
            {
                return string.Empty;
            }
            try
            {
                return Marshal.PtrToStringUni(pszPath);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pszPath);
            }
        }
    }
}
