using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braveren.AppFramework.WPF.Shell
{
    /// <summary>
    /// The Windows shell calls the shell browse controls use: the desktop folder, special folder
    /// locations, display names and icons; known folder paths, shell change notifications (media
    /// inserted and removed) and the shell's file delete.
    /// </summary>
    public static class ShellAPI
    {
        public const uint S_OK = 0;

        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");

        public enum CSIDL
        {
            DESKTOP = 0x0000,
            PERSONAL = 0x0005,
            MYMUSIC = 0x000d,
            MYVIDEO = 0x000e,
            DRIVES = 0x0011,
            NETWORK = 0x0012,
            WINDOWS = 0x0024,
            PROGRAM_FILES = 0x0026,
            MYPICTURES = 0x0027
        }

        [Flags]
        public enum SHCONTF
        {
            FOLDERS = 0x0020,
            NONFOLDERS = 0x0040
        }

        [Flags]
        public enum SFGAO : uint
        {
            STORAGE = 0x00000008,
            LINK = 0x00010000,
            FOLDER = 0x20000000,
            FILESYSTEM = 0x40000000,
            HASSUBFOLDER = 0x80000000
        }

        [Flags]
        public enum SHGNO
        {
            NORMAL = 0x0000,
            FORPARSING = 0x8000
        }

        /// <summary>
        /// Size 264 is the 4-byte uType plus the union's 260-byte cStr buffer, which has no field
        /// of its own. StrRetToBSTR reads whichever member uType names.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 264)]
        public struct STRRET
        {
            [FieldOffset(0)]
            public uint uType;
            [FieldOffset(4)]
            public IntPtr pOleStr;
            [FieldOffset(4)]
            public uint uOffset;
        }

        [Flags]
        public enum SHGFI : uint
        {
            ICON = 0x000000100,
            DISPLAYNAME = 0x000000200,
            ATTRIBUTES = 0x000000800,
            LARGEICON = 0x000000000,
            SMALLICON = 0x000000001,
            PIDL = 0x000000008,
            SHGFI_DISPLAYNAME = DISPLAYNAME
        }

        /// <summary>
        /// CharSet.Unicode makes the strings 2 bytes per char. The 260 and 80 chars match the
        /// native display name and type name buffers, so Marshal.SizeOf(info) passes the size the
        /// shell expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll")]
        public static extern uint SHGetDesktopFolder(out IntPtr ppshf);

        [DllImport("shell32.dll")]
        public static extern int SHGetMalloc(out IntPtr hObject);

        [DllImport("shell32.dll")]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);

        [DllImport("shell32.dll")]
        public static extern int SHGetFolderLocation(IntPtr hwndOwner, short nFolder, IntPtr hToken, uint dwReserved, out IntPtr ppidl);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, [MarshalAs(UnmanagedType.BStr)] out string pbstr);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags);

        /// <summary>
        /// Always called with SHGFI.PIDL, so the shell reads the first argument as an item id list
        /// rather than a path.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static IShellFolder GetDesktopFolder()
        {
            IntPtr folder;
            SHGetDesktopFolder(out folder);
            return (IShellFolder)Marshal.GetTypedObjectForIUnknown(folder, typeof(IShellFolder));
        }

        public static IMalloc GetMalloc()
        {
            IntPtr malloc;
            SHGetMalloc(out malloc);
            return (IMalloc)Marshal.GetTypedObjectForIUnknown(malloc, typeof(IMalloc));
        }

        /// <summary>
        /// The shell's icon for the path, or null when it has none.
        /// </summary>
        public static ImageSource GetIcon(string path, bool large)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            SHFILEINFO info = new SHFILEINFO();
            // The result is not checked; a zero hIcon in info stands for no icon and gives null.
            SHGetFileInfo(path, 0, ref info, Marshal.SizeOf(info), SHGFI.ICON | (large ? SHGFI.LARGEICON : SHGFI.SMALLICON));
            return ToImageSource(info.hIcon);
        }

        internal static string GetDisplayName(IntPtr pidl)
        {
            SHFILEINFO info = new SHFILEINFO();
            SHGetFileInfo(pidl, 0, ref info, Marshal.SizeOf(info), SHGFI.PIDL | SHGFI.DISPLAYNAME);
            return info.szDisplayName;
        }

        internal static SFGAO GetAttributes(IntPtr pidl)
        {
            SHFILEINFO info = new SHFILEINFO();
            info.dwAttributes = (uint)(SFGAO.FOLDER | SFGAO.FILESYSTEM | SFGAO.STORAGE | SFGAO.LINK | SFGAO.HASSUBFOLDER);
            SHGetFileInfo(pidl, 0, ref info, Marshal.SizeOf(info), SHGFI.PIDL | SHGFI.ATTRIBUTES);
            // Attribute bits outside the enum's names are kept in the returned value.
            return (SFGAO)info.dwAttributes;
        }

        private static ImageSource ToImageSource(IntPtr hIcon)
        {
            if (hIcon == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                // The bitmap holds its own pixels, so the icon handle, owned by the caller of
                // SHGetFileInfo, is destroyed in every case. The frozen bitmap can also be used
                // from other threads.
                BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                icon.Freeze();
                return icon;
            }
            finally
            {
                DestroyIcon(hIcon);
            }
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// The path of the known folder, or an empty string when the machine has none.
        /// </summary>
        public static string GetKnownFolderPath(Guid knownFolderId)
        {
            IntPtr pszPath;
            // Any failing HRESULT gives an empty string. On success the string is allocated by the
            // shell and freed here after copying.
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
            /// <summary>
            /// Recursively is marshaled as a 4-byte BOOL to match the native layout.
            /// </summary>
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
            // pFrom is a list of paths ended by an extra null. The marshaller adds one terminator,
            // so "C:\a.txt" goes out as "C:\a.txt\0\0\0". Without FOF_ALLOWUNDO the file is
            // deleted, not moved to the Recycle Bin.
            SHFILEOPSTRUCT operation = new SHFILEOPSTRUCT
            {
                wFunc = FO_DELETE,
                pFrom = path + "\0\0",
                fFlags = FOF_SILENT | FOF_NOCONFIRMATION | FOF_NOERRORUI,
            };
            // A zero result alone does not mean the file was deleted: an aborted operation is
            // reported through fAnyOperationsAborted.
            return SHFileOperation(ref operation) == 0 && !operation.fAnyOperationsAborted;
        }
    }

    /// <summary>
    /// Methods must stay in the native vtable order. PreserveSig returns each HRESULT instead of
    /// throwing.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214E6-0000-0000-C000-000000000046")]
    public interface IShellFolder
    {
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
            ref uint pchEaten, out IntPtr ppidl, ref ShellAPI.SFGAO pdwAttributes);

        [PreserveSig]
        int EnumObjects(IntPtr hwnd, ShellAPI.SHCONTF grfFlags, out IEnumIDList ppenumIDList);

        [PreserveSig]
        int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl, ref ShellAPI.SFGAO rgfInOut);

        [PreserveSig]
        int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl,
            ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);

        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl, ShellAPI.SHGNO uFlags, out ShellAPI.STRRET pName);

        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, ShellAPI.SHGNO uFlags, out IntPtr ppidlOut);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214F2-0000-0000-C000-000000000046")]
    public interface IEnumIDList
    {
        /// <summary>
        /// rgelt is a single pointer, so celt must be 1; a larger count would write past it.
        /// </summary>
        [PreserveSig]
        int Next(int celt, ref IntPtr rgelt, out int pceltFetched);

        [PreserveSig]
        int Skip(int celt);

        [PreserveSig]
        int Reset();

        [PreserveSig]
        int Clone(out IEnumIDList ppenum);
    }

    /// <summary>
    /// The methods are in the native vtable order and must stay so.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000002-0000-0000-C000-000000000046")]
    public interface IMalloc
    {
        [PreserveSig]
        IntPtr Alloc(int cb);

        [PreserveSig]
        IntPtr Realloc(IntPtr pv, int cb);

        [PreserveSig]
        void Free(IntPtr pv);

        [PreserveSig]
        int GetSize(IntPtr pv);

        [PreserveSig]
        int DidAlloc(IntPtr pv);

        [PreserveSig]
        void HeapMinimize();
    }

    /// <summary>
    /// An absolute item id list (the shell's name for a file, folder or virtual folder). The
    /// PIDL owns its memory and frees it when disposed.
    /// </summary>
    public class PIDL : IDisposable
    {
        private IntPtr _ptr;

        /// <summary>
        /// With clone the list is copied; otherwise this PIDL takes the given memory over.
        /// </summary>
        public PIDL(IntPtr pidl, bool clone)
        {
            // With clone false, the caller must not free pidl afterwards, since this object frees
            // it.
            _ptr = clone ? ILClone(pidl) : pidl;
        }

        public PIDL(string path)
        {
            uint attributes;
            // A path the shell cannot parse leaves Ptr zero. Path and DisplayName then give null,
            // and Attributes gives 0.
            SHParse(path, out _ptr, out attributes);
        }

        private static void SHParse(string path, out IntPtr pidl, out uint attributes)
        {
            if (ShellAPI.SHParseDisplayName(path, IntPtr.Zero, out pidl, 0, out attributes) != 0)
            {
                pidl = IntPtr.Zero;
            }
        }

        ~PIDL()
        {
            // Frees the list when Dispose was not called.
            Free();
        }

        public static PIDL Desktop
        {
            get
            {
                IntPtr pidl;
                ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, ShellAPI.CSIDL.DESKTOP, out pidl);
                return new PIDL(pidl, false);
            }
        }

        public IntPtr Ptr
        {
            get { return _ptr; }
        }

        /// <summary>
        /// The file system path, or null for a virtual item.
        /// </summary>
        public string Path
        {
            get
            {
                // 260 chars is the minimum buffer SHGetPathFromIDList writes into; for a virtual
                // item it returns false.
                StringBuilder path = new StringBuilder(260);
                return _ptr != IntPtr.Zero && ShellAPI.SHGetPathFromIDList(_ptr, path) ? path.ToString() : null;
            }
        }

        public string DisplayName
        {
            get { return _ptr != IntPtr.Zero ? ShellAPI.GetDisplayName(_ptr) : null; }
        }

        public ShellAPI.SFGAO Attributes
        {
            get { return _ptr != IntPtr.Zero ? ShellAPI.GetAttributes(_ptr) : 0; }
        }

        public bool IsFolder
        {
            get { return (Attributes & ShellAPI.SFGAO.FOLDER) != 0; }
        }

        [DllImport("shell32.dll")]
        public static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);

        [DllImport("shell32.dll")]
        private static extern IntPtr ILClone(IntPtr pidl);

        [DllImport("shell32.dll")]
        private static extern bool ILIsEqual(IntPtr pidl1, IntPtr pidl2);

        [DllImport("shell32.dll")]
        private static extern void ILFree(IntPtr pidl);

        public override bool Equals(object obj)
        {
            PIDL other = obj as PIDL;
            if (other == null)
            {
                return false;
            }
            // Identical pointers, including two zero ones, are equal without asking the shell.
            if (_ptr == other._ptr)
            {
                return true;
            }
            return _ptr != IntPtr.Zero && other._ptr != IntPtr.Zero && ILIsEqual(_ptr, other._ptr);
        }

        public override int GetHashCode()
        {
            // Equal lists have equal paths, so hashing by path agrees with Equals; every virtual
            // or empty item hashes to 0.
            string path = Path;
            return path != null ? path.GetHashCode() : 0;
        }

        public void Dispose()
        {
            Free();
            // Free has run, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        private void Free()
        {
            if (_ptr != IntPtr.Zero)
            {
                ILFree(_ptr);
                _ptr = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// The shell's folder browser dialog. OnInitialized is raised once its window exists, so the
    /// caller can preselect a folder with SetSelection.
    /// </summary>
    public class ShellFolderSelectDialog
    {
        [Flags]
        public enum BrowseInfoFlag : uint
        {
            BIF_RETURNONLYFSDIRS = 0x0001,
            BIF_VALIDATE = 0x0020,
            BIF_NEWDIALOGSTYLE = 0x0040
        }

        public class InitializedEventArgs : EventArgs
        {
            public InitializedEventArgs(IntPtr hwnd)
            {
                this.hwnd = hwnd;
            }

            public IntPtr hwnd;
        }

        public delegate void InitializedEventHandler(ShellFolderSelectDialog sender, InitializedEventArgs args);

        public event InitializedEventHandler OnInitialized;

        public BrowseInfoFlag DetailsFlags { get; set; }

        public string Path { get; private set; }

        /// <summary>
        /// The window that owns the dialog; without one the main window does.
        /// </summary>
        public IntPtr HwndOwner { get; set; }

        private const uint BFFM_INITIALIZED = 1;
        /// <summary>
        /// This is WM_USER + 103. A wParam of 1 tells the dialog that lParam is a path, not an item
        /// id list.
        /// </summary>
        private const uint BFFM_SETSELECTIONW = 0x400 + 103;

        private delegate int BrowseCallbackProc(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, string lParam);

        public void SetSelection(IntPtr hwnd, string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                SendMessage(hwnd, BFFM_SETSELECTIONW, new IntPtr(1), path);
            }
        }

        /// <summary>
        /// True when the user chose a folder; Path then holds it.
        /// </summary>
        public bool? ShowDialog()
        {
            Window owner = Application.Current != null ? Application.Current.MainWindow : null;
            // 520 bytes hold 260 UTF-16 chars, the display name buffer the dialog writes into.
            IntPtr displayName = Marshal.AllocHGlobal(520);
            try
            {
                BROWSEINFO info = new BROWSEINFO();
                // Owner order: HwndOwner, then the application's main window, then none.
                info.hwndOwner = HwndOwner != IntPtr.Zero ? HwndOwner : owner != null ? new WindowInteropHelper(owner).Handle : IntPtr.Zero;
                info.pszDisplayName = displayName;
                info.ulFlags = (uint)DetailsFlags;
                // The delegate stays referenced by info until SHBrowseForFolder returns, and the
                // modal dialog calls back only while it is open.
                info.lpfn = OnBrowseCallback;

                IntPtr pidl = SHBrowseForFolder(ref info);
                if (pidl == IntPtr.Zero)
                {
                    return false;
                }
                // The list the dialog returns belongs to the caller; PIDL takes it over and frees
                // it on dispose.
                using (PIDL chosen = new PIDL(pidl, false))
                {
                    Path = chosen.Path;
                }
                // A virtual folder has no path, so it counts as not chosen; the result is never
                // null.
                return Path != null;
            }
            finally
            {
                Marshal.FreeHGlobal(displayName);
            }
        }

        private int OnBrowseCallback(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData)
        {
            if (uMsg == BFFM_INITIALIZED && OnInitialized != null)
            {
                // Raised once the window exists, with its handle, so SetSelection can be sent to
                // it.
                OnInitialized(this, new InitializedEventArgs(hwnd));
            }
            return 0;
        }
    }
}
