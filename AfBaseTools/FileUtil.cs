using System;
using System.Collections.Generic;
using System.IO;

namespace Braveren.AppFramework
{
	/// <summary>
	/// File name helpers: unique names for new files and checks of user folders.
	/// </summary>
	public static class FileUtil
	{
		/// <summary>
		/// Longest file name (without folder) that the file system takes.
		/// </summary>
		public const int MaxFileNameLength = 255;

		/// <summary>
		/// Number pattern that AutonameFile inserts before the extension when none is given.
		/// </summary>
		private const string DefaultNumberFormat = "({0})";

		/// <summary>
		/// Names handed out with rememberPathAsUsed; they count as taken although no file exists yet.
		/// </summary>
		private static readonly HashSet<string> _usedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Returns path when no file or folder of that name exists, otherwise the first free name
		/// with a number inserted before the extension: "C:\x\Movie.axp" gives "C:\x\Movie(1).axp",
		/// then "C:\x\Movie(2).axp".
		/// </summary>
		public static string AutonameFile(string path)
		{
			return AutonameFile(path, DefaultNumberFormat, false);
		}

		/// <summary>
		/// As AutonameFile(path), with numberFormat ("({0})", "_{0}", ...) as the inserted number.
		/// </summary>
		public static string AutonameFile(string path, string numberFormat)
		{
			return AutonameFile(path, numberFormat, false);
		}

		/// <summary>
		/// As AutonameFile(path); with rememberPathAsUsed the name returned counts as taken for
		/// later calls, so that two files being prepared at once do not get the same name.
		/// </summary>
		public static string AutonameFile(string path, bool rememberPathAsUsed)
		{
			return AutonameFile(path, DefaultNumberFormat, rememberPathAsUsed);
		}

		private static string AutonameFile(string path, string numberFormat, bool rememberPathAsUsed)
		{
			lock (_usedPaths)
			{
				string name = path;
				string folder = Path.GetDirectoryName(path);
				string baseName = Path.GetFileNameWithoutExtension(path);
				string extension = Path.GetExtension(path);
				for (int number = 1; IsTaken(name); number++)
				{
					name = Path.Combine(folder ?? string.Empty, baseName + string.Format(numberFormat, number) + extension);
				}
				if (rememberPathAsUsed)
					_usedPaths.Add(name);
				return name;
			}
		}

		private static bool IsTaken(string path)
		{
			return File.Exists(path) || Directory.Exists(path) || _usedPaths.Contains(path);
		}

		/// <summary>
		/// A path in folder with a random name and the given extension (".mp4") that no file has.
		/// </summary>
		public static string GetRandomName(string folder, string extension)
		{
			string path;
			do
			{
				path = Path.Combine(folder, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + extension);
			}
			while (File.Exists(path));
			return path;
		}

		/// <summary>
		/// True when path is an absolute path on a ready, fixed (internal) drive; false for an
		/// empty or relative path and for removable, network or missing drives.
		/// </summary>
		public static bool IsDrivePathValid(string path)
		{
			if (string.IsNullOrEmpty(path) || !Path.IsPathRooted(path))
				return false;
			try
			{
				DriveInfo drive = new DriveInfo(Path.GetPathRoot(path));
				return drive.IsReady && drive.DriveType == DriveType.Fixed;
			}
			catch (ArgumentException)
			{
				return false;
			}
			catch (IOException)
			{
				return false;
			}
		}
	}
}
