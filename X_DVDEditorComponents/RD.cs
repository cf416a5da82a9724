namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
	/// <summary>
	/// Numeric labels for monitoring output of the DVD editor's components.
	/// </summary>
	internal static class RD
	{
		public static uint User = 804;
		public static uint DVDEditorPerformance = 8;
	}
}
