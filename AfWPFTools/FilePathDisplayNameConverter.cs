using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Data;
using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Converts a file path into the its "known path name", e.g.,
    /// C:\Users\xxx\Videos becomes My Videos
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class FilePathDisplayNameConverter : IValueConverter
    {
        private class Mapping
        {
            public Mapping(string path, string displayName)
            {
                this.Path = path;
                this.DisplayName = displayName;
            }

            public string Path;
            public string DisplayName;
        };

        private static List<Mapping> s_Mappings;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertBack((string)value);
        }

        public static string Convert(string path)
		{
            if (string.IsNullOrEmpty(path))
                return path;

			// See if any mappings can be applied
			foreach (var mapping in Mappings)
			{
				// Only a match at the start of the path counts, so a known folder buried deeper in
				// the path is left as it is. The first match in list order wins and the loop stops
				// there.
				if (0 == path.IndexOf(mapping.Path))
				{
					// Replace the path with its display name
					path = path.Replace(mapping.Path, mapping.DisplayName);
					break;
				}
			}
			return path;
		}

        public static string ConvertBack(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
                return displayName;

			// See if any mappings can be applied 
			foreach (var mapping in Mappings)
			{
				// Reverse of Convert: only a display name at the start of the text is turned back
				// into its file system path.
				if (0 == displayName.IndexOf(mapping.DisplayName))
				{
					displayName = mapping.Path + displayName.Substring(mapping.DisplayName.Length);
					break;
				}
			}
			return displayName;
        }

        /// <summary>
        /// The list is built once, on first use, and then shared by every caller. Building it calls
        /// into the Windows shell, so the first conversion costs more than later ones.
        /// </summary>
        private static List<Mapping> Mappings
        {
            get
            {
				if (s_Mappings == null)
				{
					s_Mappings = new List<Mapping>(10);

					// Build up a list of some well-known paths and the names they are referred to in the UI
					IMalloc malloc = ShellAPI.GetMalloc();
					IShellFolder iShellFolder = ShellAPI.GetDesktopFolder();
					// The order of these entries decides which mapping wins when more than one
					// prefix matches, because Convert and ConvertBack both stop at the first hit.
					s_Mappings.Add(GetMapping(ShellAPI.CSIDL.MYMUSIC, malloc, iShellFolder));
					s_Mappings.Add(GetMapping(ShellAPI.CSIDL.MYPICTURES, malloc, iShellFolder));
					s_Mappings.Add(GetMapping(ShellAPI.CSIDL.MYVIDEO, malloc, iShellFolder));
					s_Mappings.Add(GetMapping(ShellAPI.CSIDL.PERSONAL, malloc, iShellFolder));
					s_Mappings.Add(GetMapping(ShellAPI.CSIDL.PROGRAM_FILES, malloc, iShellFolder));
					s_Mappings.Add(GetMapping(ShellAPI.CSIDL.WINDOWS, malloc, iShellFolder));
					// The shell folder and allocator are only needed while the list is built, so
					// they are released as soon as all six mappings exist.
					System.Runtime.InteropServices.Marshal.ReleaseComObject(iShellFolder);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(malloc);
				}
				return s_Mappings;
			}
        }

		/// <summary>
		/// Gets a known folder's path for parsing (FORPARSING) and the name Windows shows for it
		/// (NORMAL), using the same pidl for both.
		/// </summary>
		private static Mapping GetMapping(
			ShellAPI.CSIDL clsIdl,
			IMalloc			iMalloc, 
			IShellFolder	iShellFolder)
        {
            IntPtr pidl;
			// Get the path of the this known path in the File System's namespace
            ShellAPI.SHGetFolderLocation(IntPtr.Zero, (Int16)clsIdl, IntPtr.Zero, 0, out pidl);
			string path, displayName;
			ShellAPI.STRRET strRet;
			iShellFolder.GetDisplayNameOf(pidl, ShellAPI.SHGNO.FORPARSING, out strRet);
			ShellAPI.StrRetToBSTR(ref strRet, IntPtr.Zero, out path);
			// And the name used by Windows
			iShellFolder.GetDisplayNameOf(pidl, ShellAPI.SHGNO.NORMAL, out strRet);
			ShellAPI.StrRetToBSTR(ref strRet, IntPtr.Zero, out displayName);

			return new Mapping(path, displayName);
		}
    }
}
