namespace MovieEditorNS
{
	/// <summary>
	/// Numeric labels for the movie editor's monitoring output (ResDebug / GBMess).
	/// </summary>
	internal static class RD
	{
		public static uint User = 804;

		public static uint MovieeditorPerformance = 8;
		public static uint EditAction = 9;
	}
}
