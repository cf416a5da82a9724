/*
 * Wraps the Win32 GetOpenFileName call for WPF callers. Properties either flip bits in the private
 * OpenFileName flags or store values that ShowDialog copies into that structure just before the
 * native call. While the dialog runs, native code calls back into OfnHook. The hook centers the
 * window, relabels the help button, captures the typed file-name text on file-OK, and can close
 * the dialog on help. ShowDialog then turns the native result and that captured text into
 * FileNames and a CDialogResult. An instance keeps its state between calls until Reset restores
 * the defaults.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace Braveren.AppFramework.WPF {
    public sealed class CustOpenFileDialog {
        /// <summary>
        /// Bit values for the Flags field of OpenFileName; the properties below read and write them
        /// through GetOption and SetOption.
        /// </summary>
        private const int OFN_READONLY = 0x1;
        private const int OFN_OVERWRITEPROMPT = 0x2;
        private const int OFN_HIDEREADONLY = 0x4;
        private const int OFN_NOCHANGEDIR = 0x8;
        private const int OFN_SHOWHELP = 0x10;
        private const int OFN_ENABLEHOOK = 0x20;
        private const int OFN_ENABLETEMPLATE = 0x40;
        private const int OFN_ENABLETEMPLATEHANDLE = 0x80;
        private const int OFN_NOVALIDATE = 0x100;
        private const int OFN_ALLOWMULTISELECT = 0x200;
        private const int OFN_EXTENSIONDIFFERENT = 0x400;
        private const int OFN_PATHMUSTEXIST = 0x800;
        private const int OFN_FILEMUSTEXIST = 0x1000;
        private const int OFN_CREATEPROMPT = 0x2000;
        private const int OFN_SHAREAWARE = 0x4000;
        private const int OFN_NOREADONLYRETURN = 0x8000;
        private const int OFN_NOTESTFILECREATE = 0x10000;
        private const int OFN_NONETWORKBUTTON = 0x20000;
        private const int OFN_NOLONGNAMES = 0x40000;
        private const int OFN_EXPLORER = 0x80000;
        private const int OFN_NODEREFERENCELINKS = 0x100000;
        private const int OFN_LONGNAMES = 0x200000;
        private const int OFN_ENABLEINCLUDENOTIFY = 0x400000;
        private const int OFN_ENABLESIZING = 0x800000;
        private const int OFN_DONTADDTORECENT = 0x02000000;
        private const int OFN_FORCESHOWHIDDEN = 0x10000000;

        /// <summary>
        /// Notification codes count down from CDN_FIRST, so CDN_FILEOK is -606 and CDN_HELP is
        /// -605; ID_HELP is the control whose text is replaced at WM_INITDIALOG.
        /// </summary>
        private const int CDN_FIRST = -601;
        private const int CDN_FILEOK = CDN_FIRST - 5;
        private const int CDN_HELP = CDN_FIRST - 4;
        private const int ID_HELP = 0x040e;

        /// <summary>
        /// Dialog messages start at WM_USER + 100, which is 0x464, so CDM_GETSPEC is 0x464 and
        /// CDM_SETCONTROLTEXT is 0x468.
        /// </summary>
        private const int WM_USER = 0x0400;
        private const int CDM_FIRST = WM_USER + 100;
        private const int CDM_GETSPEC = CDM_FIRST + 0x0000;
        private const int CDM_GETFILEPATH = CDM_FIRST + 0x0001;
        private const int CDM_GETFOLDERPATH = CDM_FIRST + 0x0002;
        private const int CDM_HIDECONTROL = CDM_FIRST + 0x0005;
        private const int CDM_SETCONTROLTEXT = CDM_FIRST + 0x0004;

        private const int WM_NOTIFY = 0x004E;
        private const int WM_INITDIALOG = 0x0110;
        private const int WM_CLOSE = 0x0010;

        /// <summary>
        /// Native structure reused across ShowDialog calls; because it also holds the hook
        /// delegate, that delegate stays referenced while native code may call it.
        /// </summary>
        private OpenFileName _ofn = new OpenFileName();
        /// <summary>
        /// Receives the dialog's file-name text on CDN_FILEOK; ShowDialog splits it to learn how
        /// many files were picked.
        /// </summary>
        private StringBuilder _originalLocation = new StringBuilder(1024);
        private bool _addExtension = true;
        /// <summary>
        /// Set by the hook when it closes the dialog for help, and cleared before each
        /// GetOpenFileName call.
        /// </summary>
        private bool _isHelpProcessed = false;
        private string[] _fileNames;
        private string _filter;
        private int _filterIndex;
        private string _defaultExtension;
        private bool _helpProcess;
        private string _helpButtonText;
        /// <summary>
        /// Length in characters of the file buffer passed as File and MaxFile; shared by all
        /// instances.
        /// </summary>
        private static int _iSize = 8192;

        public CustOpenFileDialog() {
            Initialize();
        }

        [DllImport("Comdlg32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetOpenFileName([In, Out] OpenFileName ofn);
        [DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr childHwnd);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hwnd, int msg, int wParam, StringBuilder lParam);
        [DllImport("user32", EntryPoint = "SendMessageA")]
        private static extern int SendMessage2(IntPtr hwnd, int wMsg, int wParam, [MarshalAs(UnmanagedType.AsAny)] object lParam);
        [DllImport("comdlg32.dll", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern int CommDlgExtendedError();
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);
        [DllImportAttribute("kernel32.dll")]
        public extern static ushort GetUserDefaultUILanguage();
        [DllImportAttribute("Kernel32.dll", SetLastError = true)]
        static extern int GetSystemDefaultLangID();
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);
        [DllImport("Kernel32.Dll")]
        extern static IntPtr GetModuleHandle(string lpFile);
        /// <summary>
        /// Loads string resource 802 from the user32.dll module into the builder; the else path
        /// returns an empty string.
        /// </summary>
        public static string GetAbortString() {
            const int maxCapacity = 0x100;
            StringBuilder sb = new StringBuilder(maxCapacity);
            IntPtr hInstance = GetModuleHandle("user32.dll");
            if (!object.Equals(hInstance, null)) {
                LoadString(hInstance, 802, sb, sb.MaxCapacity);
                return sb.ToString();
            }
            return string.Empty;
        }

        public static int GetSystemLangLCID() {
            // Keeps only the low 16 bits of the returned language ID.
            return GetSystemDefaultLangID() & 0xffff;
        }
        public static ushort GetUserDefaultMUILanguageLCID() {
            return GetUserDefaultUILanguage();
        }
        public bool CanResize {
            get { return GetOption(OFN_ENABLESIZING); }
            set { SetOption(OFN_ENABLESIZING, value); }
        }
        public bool AddExtension {
            get { return _addExtension; }
            [SecurityCritical]
            set { _addExtension = value; }
        }
        /// <summary>
        /// First stored file name, or an empty string when none is stored or the first entry is
        /// empty.
        /// </summary>
        private string CriticalFileName {
            [SecurityCritical]
            get {
                if (_fileNames != null &&
                    _fileNames[0].Length > 0) {
                    return _fileNames[0];
                } else {
                    return string.Empty;
                }
            }
        }
        public string FileName {
            [SecurityCritical]
            get { return CriticalFileName; }
            [SecurityCritical]
            set {
                if (value == null) {
                    _fileNames = null;
                } else {
                    // A non-null value replaces any earlier multi-file selection with a single
                    // entry; null clears it.
                    _fileNames = new string[] { value };
                }
            }
        }
        public string[] FileNames {
            [SecurityCritical]
            get { return FileNamesInternal; }
        }
        public string Filter {
            get {
                if( _filter == null) {
                    return string.Empty;
                }
                return _filter;
            }
            set {
                // Only a value that differs ordinally from the stored one is validated and stored.
                if (String.CompareOrdinal(value, _filter) != 0) {
                    string regexp = value;
                    if (!string.IsNullOrEmpty(regexp)) {
                        string[] segs = regexp.Split('|');
                        // Filters come as description|pattern pairs, so the piece count must be
                        // even: "Text|*.txt" gives 2 and passes, "Text" gives 1 and throws.
                        if((segs.Length % 2) != 0) {
                            throw new ArgumentException("FileDialog invalid Filter");
                        }
                    } else {
                        // Null and empty are both stored as null, which the getter reports as an
                        // empty string.
                        regexp = null;
                    }
                    _filter = regexp;
                }
            }
        }
        public int FilterIndex {
            get { return _filterIndex; }
            set { _filterIndex = value; }
        }
        public string InitialDirectory {
            get { return _ofn.InitialDirectory;}
            set {
                _ofn.InitialDirectory = value;
            }
        }
        public string Title {
            get { return _ofn.Title; }
            set {
                _ofn.Title = value;
            }
        }
        public bool DereferenceLinks {
            // Stored inverted: true clears OFN_NODEREFERENCELINKS and false sets it.
            get { return !GetOption(OFN_NODEREFERENCELINKS); }
            [SecurityCritical]
            set { SetOption(OFN_NODEREFERENCELINKS, !value); }
        }
        public string DefaultExt {
            get {
                if (_defaultExtension == null) {
                    return string.Empty;
                }
                return _defaultExtension;
            }
            set {
                if( value != null) {
                    // A leading dot is removed, so ".txt" becomes "txt"; an empty string becomes
                    // null, while a lone "." becomes an empty string.
                    if (value.StartsWith(".", StringComparison.Ordinal)) {
                        value = value.Substring(1);
                    } else if (value.Length == 0) {
                        value = null;
                    }
                }
                _defaultExtension = value;
            }
        }
        public bool CheckFileExists {
            get { return GetOption(OFN_FILEMUSTEXIST); }
            set { SetOption(OFN_FILEMUSTEXIST, value); }
        }
        public bool CheckPathExists {
            get { return GetOption(OFN_PATHMUSTEXIST); }
            set { SetOption(OFN_PATHMUSTEXIST, value); }
        }
        public bool RestoreDirectory {
            get { return GetOption(OFN_NOCHANGEDIR); }
            set { SetOption(OFN_NOCHANGEDIR, value); }
        }
        public bool Multiselect {
            get { return GetOption(OFN_ALLOWMULTISELECT); }
            set { SetOption(OFN_ALLOWMULTISELECT, value); }
        }
        public bool ShowReadOnly {
            // True when OFN_HIDEREADONLY is clear, so the setter writes the negation.
            get { return !GetOption(OFN_HIDEREADONLY); }
            set { SetOption(OFN_HIDEREADONLY, !value); }
        }
        public bool ReadOnlyChecked {
            get { return GetOption(OFN_READONLY); }
            [SecurityCritical]
            set { SetOption(OFN_READONLY, value); }
        }
        public bool ShowHelp {
            get { return GetOption(OFN_SHOWHELP); }
            set { SetOption(OFN_SHOWHELP, value); }
        }
        /// <summary>
        /// When true, a help click raises HelpRequest and then closes the dialog, and ShowDialog
        /// returns CustomResult.
        /// </summary>
        public bool HelpProcess {
            get { return _helpProcess; }
            set { _helpProcess = value; }
        }
        /// <summary>
        /// Placed on the dialog's help button at WM_INITDIALOG; null or empty keeps the default
        /// label.
        /// </summary>
        public string HelpButtonText {
            get { return _helpButtonText; }
            set { _helpButtonText = value; }
        }
        public bool ValidateNames {
            // True when OFN_NOVALIDATE is clear; the setter writes the negation.
            get { return !GetOption(OFN_NOVALIDATE); }
            [SecurityCritical]
            set { SetOption(OFN_NOVALIDATE, !value); }
        }


        /// <summary>
        /// Returns a copy so callers can't change the stored names, or an empty array when none are
        /// stored.
        /// </summary>
        private string[] FileNamesInternal {
            [SecurityCritical]
            get {
                if (_fileNames == null) {
                    return new string[0];
                }
                return (string[])_fileNames.Clone();
            }
        }

        /// <summary>
        /// Tests the given bits: after Initialize Flags is 0x81824, so GetOption(OFN_HIDEREADONLY)
        /// is true.
        /// </summary>
        private bool GetOption(int option) {
            return ((_ofn.Flags & option) != 0);
        }
        /// <summary>
        /// Sets or clears only the given bits and leaves all other flags as they were.
        /// </summary>
        private void SetOption(int option, bool value) {
            if (value) {
                _ofn.Flags |= option;
            } else {
                _ofn.Flags &= ~option;
            }
        }

        /// <summary>
        /// Builds the native filter format: each | becomes a null character and two nulls end the
        /// list, so "Text|*.txt" becomes Text, null, *.txt, null, null. An empty filter becomes a
        /// blank-named *.* entry when links are dereferenced on OS major version 5 or later, and
        /// null otherwise.
        /// </summary>
        private static string MakeFilterString(string s, bool dereferenceLinks) {
            if (string.IsNullOrEmpty(s)) {
                if (dereferenceLinks && Environment.OSVersion.Version.Major >= 5)
                {
                    s = " |*.*";
                }
                else {
                    return null;
                }
            }

            StringBuilder sb = new StringBuilder(s);
            sb.Replace('|', '\0');
            sb.Append('\0');
            sb.Append('\0');
            return sb.ToString();
        }
        [SecurityCritical]
        public void Reset() {
            Initialize();
        }
        public event EventHandler HelpRequest;
        private void OnHelpRequest() {
            if (HelpRequest != null) {
                EventArgs e = new EventArgs();
                HelpRequest(this, e);
            }
        }
        /// <summary>
        /// Called by the dialog for its child window hwnd; the Explorer-style dialog itself is
        /// GetParent(hwnd), so CDM messages go there. Returning zero leaves default processing in
        /// place for every message.
        /// </summary>
        private IntPtr OfnHook(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam) {
            switch (msg) {
                case WM_NOTIFY:
                    // lParam points to the notification data, which is copied into a managed
                    // OFNotify to read the code.
                    OFNotify notify = (OFNotify)Marshal.PtrToStructure(lParam, typeof(OFNotify));
                    if (notify == null) {
                        break;
                    }
                    switch (notify.header.code) {
                        case CDN_FILEOK:
                            // Copies the typed file-name text into _originalLocation before the
                            // dialog closes, passing the buffer capacity as its size.
                            SendMessage(GetParent(hwnd), CDM_GETSPEC, _originalLocation.Capacity, _originalLocation);
                            break;
                        case CDN_HELP:
                            OnHelpRequest();
                            // Closing the dialog makes GetOpenFileName return without a selection;
                            // _isHelpProcessed lets ShowDialog report CustomResult instead of
                            // Cancel.
                            if (_helpProcess) {
                                _isHelpProcessed = true;
                                SendMessage2(GetParent(hwnd), WM_CLOSE, 0, 0);
                            }
                            break;
                    }
                    break;
                case WM_INITDIALOG:
                    SetCenterScreen(hwnd);
                    if (!string.IsNullOrEmpty(HelpButtonText)) {
                        SendMessage(GetParent(hwnd), CDM_SETCONTROLTEXT, ID_HELP, new StringBuilder(HelpButtonText));
                    }
                    break;
            }
            return IntPtr.Zero;
        }
        private void SetCenterScreen(IntPtr hwnd) {
            // Centers with the dialog's current size: on a 1920x1080 desktop, an 800x600 dialog
            // moves to 560,240.
            GetWindowRect(GetParent(hwnd), out RECT sizeCD);
            int x = sizeCD.Right - sizeCD.Left;
            int y = sizeCD.Bottom - sizeCD.Top;

            GetWindowRect(GetDesktopWindow(), out RECT sizeWA);
            int cx = (sizeWA.Right - x) / 2;
            int cy = (sizeWA.Bottom - y) / 2;
            MoveWindow(GetParent(hwnd), cx, cy, x, y, true);
        }

        [SecurityCritical]
        private void Initialize() {
            // Rebuilds Flags from scratch: Explorer style with the hook enabled, plus the hidden
            // read-only box and the path and file existence checks, which gives 0x81824.
            _ofn.Flags = OFN_EXPLORER | OFN_ENABLEHOOK;
            _ofn.Hook = new HookProc(OfnHook);
            SetOption(OFN_HIDEREADONLY, true);
            SetOption(OFN_PATHMUSTEXIST, true);
            SetOption(OFN_FILEMUSTEXIST, true);

            Title = null;
            InitialDirectory = null;
            _defaultExtension = null;
            _fileNames = null; 
            _filter = null;
            // Index 1 selects the first filter pair.
            _filterIndex = 1; 
        }

        public CDialogResult ShowDialog() {
            return ShowDialog(null);
        }
        public CDialogResult ShowDialog(Window owner) {
            if (owner != null) {
                WindowInteropHelper helper = new WindowInteropHelper(owner);
                _ofn.HwndOwner = helper.Handle;
            }

            // Native code needs the marshaled size of the structure.
            _ofn.StructSize = Marshal.SizeOf(typeof(OpenFileName));
            _ofn.Filter = MakeFilterString(_filter, DereferenceLinks);
            _ofn.FilterIndex = _filterIndex;
            // The buffer is _iSize characters long; a stored first file name is copied in as the
            // initial selection, and a name longer than the buffer makes CopyTo throw.
            char[] fn = new char[_iSize];
            if (_fileNames != null) {
                _fileNames[0].CopyTo(0, fn, 0, _fileNames[0].Length);
                _ofn.File = new string(fn);
            } else {
                _ofn.File = new string(new char[_iSize]);
            }
            _ofn.MaxFile = _iSize;
            // The default extension is passed only when AddExtension is true.
            if (_defaultExtension != null && AddExtension) {
                _ofn.DefaultExt = _defaultExtension;
            }

            _isHelpProcessed = false;
            bool bResult = GetOpenFileName(_ofn);
            // Read right after the call, so a zero code with _isHelpProcessed set marks a help
            // close rather than a failure.
            int error = CommDlgExtendedError();
            if (error == 0 && _isHelpProcessed) {
                return CDialogResult.CustomResult;
            }
            if (bResult) {
                // With several files the captured text is quoted: "a.txt" "b.txt" splits on
                // quote-space-quote into two pieces, and the trims below strip the outer quotes to
                // leave a.txt and b.txt.
                _fileNames = _originalLocation.ToString().Split(new string[] { "\" \"" }, StringSplitOptions.None);
                _fileNames[0] = _fileNames.First().TrimStart('"');
                _fileNames[_fileNames.Length - 1] = _fileNames.Last().TrimEnd(' ', '"');
                // One piece means one file, whose full path is already in _ofn.File; otherwise
                // _ofn.File holds the folder, and each name is joined onto it.
                if (_fileNames.Length == 1) {
                    _fileNames[0] = _ofn.File;
                } else {
                    for (int i = 0; i < _fileNames.Length; i++) {
                        _fileNames[i] = System.IO.Path.Combine(_ofn.File, _fileNames[i]);
                    }
                }
                return CDialogResult.OK;
            }
            // A nonzero extended error is traced but still returned as Cancel, just like a user
            // cancel.
            if (error != 0) {
                DebugLog.Trace(555u, 1u, "CustOpenFileDialog: Failure. Error code: " + error.ToString());
            }
            return CDialogResult.Cancel;
        }

        private delegate IntPtr HookProc(IntPtr dlgHandle, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Header at the start of every WM_NOTIFY parameter; code carries the CDN value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class NMHDR {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class OFNotify {
            public NMHDR header;
            public IntPtr ofn;
            public IntPtr file;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class OpenFileName {
            public int StructSize = 0;
            public IntPtr HwndOwner = IntPtr.Zero;
            public IntPtr HInstance = IntPtr.Zero;
            public string Filter = null;
            public string CustomFilter = null;
            public int MaxCustFilter = 0;
            public int FilterIndex = 0;
            public string File = null;
            public int MaxFile = 0;
            public string FileTitle = null;
            public int MaxFileTitle = 0;
            public string InitialDirectory = null;
            public string Title = null;
            public int Flags = 0;
            public short FileOffset = 0;
            public short FileExtension = 0;
            public string DefaultExt = null;
            public IntPtr CustData = IntPtr.Zero;
            public HookProc Hook = null;
            public string TemplateName = null;
            public IntPtr Reserved = IntPtr.Zero;
            public uint Reserved2 = 0;
            public uint FlagsEx = 0;
        }
        /// <summary>
        /// Window bounds in screen coordinates, filled by GetWindowRect.
        /// </summary>
        private struct RECT {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
