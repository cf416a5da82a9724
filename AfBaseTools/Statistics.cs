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
	public interface IStatistics : IPublicInterface
	{
		double GetLastActivity(ActivityType type);
		MemoryInfo GetMemoryInfo();

		/// <summary>
		/// Tells the statistics of an activity of the type now (e.g. a click in an editor window).
		/// </summary>
		void ReportUptimeActivity(ActivityType type);

		/// <summary>
		/// Asks the holders of caches to empty them (the FlushCache public event); hint tells which
		/// caches (null: all).
		/// </summary>
		void FlushCacheRequest(object hint);

		/// <summary>
		/// How long the program has been running, in milliseconds.
		/// </summary>
		double QueryUptime();

		/// <summary>
		/// How far the mouse moved lately (distance) and how many moves per second it made.
		/// </summary>
		void GetMouseStatistics(out double distance, out int movesPerSecond);
	}

	/// <summary>
	/// The state of the process's virtual address space, in bytes, as IStatistics.GetMemoryInfo
	/// reports it.
	/// </summary>
	public struct MemoryInfo
	{
		public ulong virtTotalFree;
		public ulong virtFreeBlocks;
		public ulong virtLargestBlock;
	}
}
