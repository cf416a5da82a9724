using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	public interface IWeakEventConsumer<T> where T : EventArgs
	{
		void OnWeakEvent(object sender, T e);
	}

	/// <summary>
	/// An event that holds its consumers weakly, so subscribing does not keep a consumer alive.
	/// "ev += consumer" works on a null event and returns the event to store.
	/// </summary>
	public class WeakEvent<T> where T : EventArgs
	{
		private readonly List<WeakReference> _consumers = new List<WeakReference>();

		public static WeakEvent<T> operator +(WeakEvent<T> ev, IWeakEventConsumer<T> consumer)
		{
			if (ev == null)
				ev = new WeakEvent<T>();
			lock (ev._consumers)
			{
				ev._consumers.Add(new WeakReference(consumer));
			}
			return ev;
		}

		/// <summary>
		/// Calls every consumer still alive, in subscription order, and forgets the collected ones.
		/// </summary>
		public void Raise(object sender, T e)
		{
			List<IWeakEventConsumer<T>> alive = new List<IWeakEventConsumer<T>>();
			lock (_consumers)
			{
				_consumers.RemoveAll(reference => !reference.IsAlive);
				foreach (WeakReference reference in _consumers)
				{
					IWeakEventConsumer<T> consumer = reference.Target as IWeakEventConsumer<T>;
					if (consumer != null)
						alive.Add(consumer);
				}
			}
			foreach (IWeakEventConsumer<T> consumer in alive)
				consumer.OnWeakEvent(sender, e);
		}
	}
}
