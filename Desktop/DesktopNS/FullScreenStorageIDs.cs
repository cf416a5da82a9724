namespace DesktopNS
{
	/// <summary>
	/// The monitor of the full-screen preview as the runtime inspector stores it in the settings
	/// ("Runtime", "FullScreenMonitor"); a setting never stored reads as Unknown.
	/// </summary>
	public enum FullScreenStorageIDs
	{
		Unknown,
		SameAsApp,
		OtherThanApp,
		MainMonitor,
		SecondMonitor,
		ThirdMonitor,
		FourthMonitor
	}
}
