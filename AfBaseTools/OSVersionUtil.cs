using System;

namespace Braveren.AppFramework
{
	/// <summary>
	/// Facts about the operating system the program runs on.
	/// </summary>
	public static class OSVersionUtil
	{
		public static bool Is64BitOS
		{
			get { return Environment.Is64BitOperatingSystem; }
		}

		/// <summary>
		/// True on Windows Vista (NT 6.0) and later.
		/// </summary>
		public static bool IsWindowsVistaOrBetter
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
			}
		}
	}
}
