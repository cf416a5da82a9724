namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Debug output user and levels of the movie editor's timeline (ResDebug / DebugLog).
	/// </summary>
	internal static class RD
	{
		public static uint User = 805;

		public static uint Controls = 10;
		public static uint BasicTimelineControl = 11;
		public static uint MouseStats = 12;
		public static uint MouseMove = 13;
		public static uint Refresh = 14;
		public static uint EditAction = 15;
	}

	/// <summary>
	/// Debug output user and levels of the storyline.
	/// </summary>
	internal static class DL
	{
		public static uint StorylineUser = 806;

		public static uint StorylineModel = 1;
		public static uint StorylineNavigation = 2;
	}
}
