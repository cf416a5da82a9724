namespace Braveren.AppFramework
{
	public partial interface IStatistics
	{
		/// <summary>
		/// How far the mouse moved lately (distance) and how many moves per second it made.
		/// </summary>
		void GetMouseStatistics(out double distance, out int movesPerSecond);
	}
}
