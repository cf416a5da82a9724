namespace Braveren.AppFramework
{
	public partial interface IStatistics
	{
		/// <summary>
		/// How long the program has been running, in milliseconds.
		/// </summary>
		double QueryUptime();
	}
}
