using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	/// <summary>
	/// What the program's statistics time: GetLastActivity gives the milliseconds since the last
	/// activity of the type.
	/// </summary>
	public enum ActivityType
	{
		UserActivity,
		MainWindowActivity
	}

	/// <summary>
	/// The program's statistics (published by the desktop).
	/// </summary>
	public partial interface IStatistics : IPublicInterface
	{
		double GetLastActivity(ActivityType type);
		MemoryInfo GetMemoryInfo();
	}

	/// <summary>
	/// Raised to suspend (true) or resume (false) the background work of the services.
	/// </summary>
	public delegate void ControlBackgroundActivity(bool suspend, object hint);

	/// <summary>
	/// Program-wide events, one per delegate type: the handlers attached to a type are kept
	/// together.
	/// </summary>
	public static partial class PublicEvent
	{
		private static readonly Dictionary<Type, Delegate> _handlers = new Dictionary<Type, Delegate>();

		public static void Attach<T>(T handler) where T : Delegate
		{
			lock (_handlers)
			{
				Delegate current;
				_handlers.TryGetValue(typeof(T), out current);
				_handlers[typeof(T)] = Delegate.Combine(current, handler);
			}
		}
	}

	public static partial class ResDebug
	{
		/// <summary>
		/// Whether the debug output of the user at the level is switched on; none is.
		/// </summary>
		public static bool Is_wPrintf_User_Level_Active(uint user, uint level)
		{
			return false;
		}
	}
}
