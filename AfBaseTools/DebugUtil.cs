using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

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
	public static class DebugUser
	{
		public static partial class Users
		{
			public const uint General = 1;
			public const uint Commands = 2;
			public const uint Martin = 3;
		}

		/// <summary>
		/// The framework's own debug output.
		/// </summary>
		public static class Af
		{
			public const uint User = 200;

			public static class Default
			{
				public static readonly DebugUserLevel Error = new DebugUserLevel(Af.User, DebugLevel.Levels.Critical);
				public static readonly DebugUserLevel Warning = new DebugUserLevel(Af.User, DebugLevel.Levels.Warning);
			}
		}

		public static class Perf
		{
			public const uint User = 100;

			public static class Misc
			{
				public static readonly DebugUserLevel Commands = new DebugUserLevel(Perf.User, 1);
				public static readonly DebugUserLevel WpfLayout = new DebugUserLevel(Perf.User, 2);
				public static readonly DebugUserLevel WpfLayoutVerbose = new DebugUserLevel(Perf.User, 3);

				/// <summary>
				/// Timings of the program's start and of opening editors.
				/// </summary>
				public static readonly DebugUserLevel AppStart = new DebugUserLevel(Perf.User, 4);
				public static readonly DebugUserLevel OpenEditor = new DebugUserLevel(Perf.User, 5);

				/// <summary>
				/// Timings of the smart generator's runs.
				/// </summary>
				public static readonly DebugUserLevel SmartTransformation = new DebugUserLevel(Perf.User, 6);
			}

			/// <summary>
			/// Switches that turn features off for measurements: a feature is off while its
			/// channel is active and the Ignore channel is not.
			/// </summary>
			public static class Disable
			{
				public const uint User = 101;

				public static readonly DebugUserLevel Waveform = new DebugUserLevel(Disable.User, 1);
				public static readonly DebugUserLevel Thumbnails = new DebugUserLevel(Disable.User, 2);
				public static readonly DebugUserLevel Ignore = new DebugUserLevel(Disable.User, 0);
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
	public static class ResDebug
	{
		/// <summary>
		/// The debug output user of the video inlay (it also writes as user 168 directly) and its
		/// levels.
		/// </summary>
		public const uint Debug = 168;
		public const uint Init = 1;
		public const uint PropertyChanges = 2;
		public const uint Mode = 5;

		public static void wPrintf(uint user, uint level, string message, params object[] args)
		{
			DebugLog.Trace(user, level, message, args);
		}

		/// <summary>
		/// Whether the debug output of the user at the level is switched on; none is.
		/// </summary>
		public static bool Is_wPrintf_User_Level_Active(uint user, uint level)
		{
			return false;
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

	/// <summary>
	/// Receives a timing when the GBMess that was given it ends: the milliseconds, the text and the
	/// measurement's name.
	/// </summary>
	public delegate void GBMessResult(double time, string details, object name);

	/// <summary>
	/// Times a block: created with "using", it writes the block's text and its duration in
	/// milliseconds to the debug output when disposed.
	/// </summary>
	public sealed class GBMess : IDisposable
	{
		private readonly uint _user;
		private readonly uint _level;
		private readonly string _text;
		private readonly Stopwatch _watch = Stopwatch.StartNew();
		private readonly GBMessResult _result;
		private readonly object _name;

		public GBMess(uint user, uint level, string text)
		{
			_user = user;
			_level = level;
			_text = text;
		}

		public GBMess(DebugUserLevel userLevel, string text)
			: this(userLevel.user, userLevel.level, text)
		{
		}

		/// <summary>
		/// Also hands the timing to result, under name, when disposed.
		/// </summary>
		public GBMess(DebugUserLevel userLevel, string text, GBMessResult result, object name)
			: this(userLevel, text)
		{
			_result = result;
			_name = name;
		}

		public void Dispose()
		{
			_watch.Stop();
			DebugLog.Traceln(_user, _level, "{0}: {1} ms", _text, _watch.ElapsedMilliseconds);
			if (_result != null)
			{
				_result(_watch.ElapsedMilliseconds, _text, _name);
			}
		}

		/// <summary>
		/// Ends the timing once the current thread has done the work it has queued (the UI
		/// thread: the work started with the message); at once on a thread without a queue.
		/// </summary>
		public static void DisposeOnIdle(GBMess mess)
		{
			SynchronizationContext context = SynchronizationContext.Current;
			if (context == null)
			{
				mess.Dispose();
				return;
			}
			context.Post(state => ((GBMess)state).Dispose(), mess);
		}
	}

	/// <summary>
	/// Finds objects that outlive their use: ShouldCollect notes an object that is done with,
	/// and after Check (a full collection) GetCollectionCandidates lists the noted objects of a
	/// category that are still alive.
	/// </summary>
	public static class MemDebug
	{
		public class CollectionCandidate
		{
			internal CollectionCandidate(object instance, string category, string description)
			{
				Reference = new WeakReference(instance);
				Category = category;
				InstanceDescription = description;
			}

			internal WeakReference Reference { get; private set; }

			public string Category { get; private set; }

			public string InstanceDescription { get; private set; }
		}

		private static readonly List<CollectionCandidate> _candidates = new List<CollectionCandidate>();

		public static void ShouldCollect(object instance, string category, string kind)
		{
			if (instance == null)
			{
				return;
			}
			lock (_candidates)
			{
				_candidates.Add(new CollectionCandidate(instance, category, kind + " " + instance.GetType().FullName));
			}
		}

		/// <summary>
		/// Collects garbage and forgets the noted objects that are gone.
		/// </summary>
		public static void Check()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			lock (_candidates)
			{
				_candidates.RemoveAll(candidate => !candidate.Reference.IsAlive);
			}
		}

		/// <summary>
		/// The noted objects of the category (all with a null or empty category) still alive.
		/// </summary>
		public static IList<CollectionCandidate> GetCollectionCandidates(string category)
		{
			lock (_candidates)
			{
				return _candidates.FindAll(candidate => candidate.Reference.IsAlive &&
					(string.IsNullOrEmpty(category) || candidate.Category == category));
			}
		}

		public static void Reset()
		{
			lock (_candidates)
			{
				_candidates.Clear();
			}
		}
	}
}
