using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	/// <summary>
	/// Raised to suspend (true) or resume (false) the background work of the services.
	/// </summary>
	public delegate void ControlBackgroundActivity(bool suspend, object hint);

	/// <summary>
	/// Program-wide events, one per delegate type: the handlers attached to a type are kept
	/// together.
	/// </summary>
	public static class PublicEvent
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

		/// <summary>
		/// The handlers attached to the delegate type, combined (null: none), to raise the event.
		/// </summary>
		public static T Get<T>() where T : System.Delegate
		{
			lock (_handlers)
			{
				System.Delegate handlers;
				_handlers.TryGetValue(typeof(T), out handlers);
				return (T)handlers;
			}
		}
	}
}
