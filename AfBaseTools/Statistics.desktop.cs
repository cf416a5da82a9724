namespace Braveren.AppFramework
{
	public partial interface IStatistics
	{
		/// <summary>
		/// Tells the statistics of an activity of the type now (e.g. a click in an editor window).
		/// </summary>
		void ReportUptimeActivity(ActivityType type);

		/// <summary>
		/// Asks the holders of caches to empty them (the FlushCache public event); hint tells which
		/// caches (null: all).
		/// </summary>
		void FlushCacheRequest(object hint);
	}

	public static partial class PublicEvent
	{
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
