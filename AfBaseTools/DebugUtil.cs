using System;
using System.Diagnostics;

namespace Braveren.AppFramework
{
	/// <summary>
	/// A debug output channel: the user (area) that writes and the level it writes at.
	/// </summary>
	public struct DebugUserLevel
	{
		public readonly uint user;
		public readonly uint level;

		public DebugUserLevel(uint user, uint level)
		{
			this.user = user;
			this.level = level;
		}
	}

	/// <summary>
	/// The debug output users (areas) of the framework.
	/// </summary>
	public static partial class DebugUser
	{
		public static partial class Users
		{
			public const uint General = 1;
			public const uint Commands = 2;
			public const uint Martin = 3;
		}

		public static partial class Perf
		{
			public const uint User = 100;

			public static partial class Misc
			{
				public static readonly DebugUserLevel Commands = new DebugUserLevel(Perf.User, 1);
			}
		}
	}

	public static partial class DebugLevel
	{
		public static partial class Levels
		{
			public const uint Critical = 0;
			public const uint Warning = 1;
			public const uint Track = 2;
			public const uint Verbose = 3;
		}
	}

	/// <summary>
	/// Writes debug output through System.Diagnostics.Trace, prefixed with its user and level.
	/// </summary>
	public static class DebugLog
	{
		public static void Trace(uint user, uint level, string format, params object[] args)
		{
			Write(user, level, Format(format, args), false);
		}

		public static void Traceln(uint user, uint level, string format, params object[] args)
		{
			Write(user, level, Format(format, args), true);
		}

		public static void Trace(DebugUserLevel userLevel, string format, params object[] args)
		{
			Trace(userLevel.user, userLevel.level, format, args);
		}

		public static void Traceln(DebugUserLevel userLevel, string format, params object[] args)
		{
			Traceln(userLevel.user, userLevel.level, format, args);
		}

		private static string Format(string format, object[] args)
		{
			if (args == null || args.Length == 0)
				return format;
			try
			{
				return string.Format(format, args);
			}
			catch (FormatException)
			{
				return format;
			}
		}

		private static void Write(uint user, uint level, string text, bool newLine)
		{
			string line = string.Format("[{0}:{1}] {2}", user, level, text);
			if (newLine)
				System.Diagnostics.Trace.WriteLine(line);
			else
				System.Diagnostics.Trace.Write(line);
		}
	}

	/// <summary>
	/// printf-style debug output of the framework; messages carry their own line ends.
	/// </summary>
	public static partial class ResDebug
	{
		public static void wPrintf(uint user, uint level, string message, params object[] args)
		{
			DebugLog.Trace(user, level, message, args);
		}
	}

	public static class GBTools
	{
		/// <summary>
		/// Monotonic time in milliseconds.
		/// </summary>
		public static long GetTime()
		{
			return (long)(Stopwatch.GetTimestamp() * (1000.0 / Stopwatch.Frequency));
		}
	}

	/// <summary>
	/// Records each command the executers run ("name Do", "name Undo", "name Redo").
	/// </summary>
	public static class CommandDump
	{
		public static void WriteCommand(string command)
		{
			DebugLog.Traceln(DebugUser.Users.Commands, DebugLevel.Levels.Track, "Command: {0}", command);
		}
	}
}
