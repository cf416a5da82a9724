// Windows API declarations (kernel32, and the device broadcast values of WM_DEVICECHANGE) that the
// export's device tracking uses.
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.InterOp
{
    /// <summary>
    /// The wParam of WM_DEVICECHANGE.
    /// </summary>
    public enum DbtHookAction
    {
        DeviceArrival = 0x8000,
        DeviceRemoveComplete = 0x8004,
    }

    public static class Win32Import
    {
        /// <summary>
        /// The kind of the drive whose root is given ("D:\"); the values are those of
        /// System.IO.DriveType.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern uint GetDriveType(string lpRootPathName);
    }
}
