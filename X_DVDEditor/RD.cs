/*
 * Holds static uint codes: a User value, severity labels rising from CriticalError at 0 to Info at
 * 3, and a performance label.
 */
namespace Braveren.NGStudio.Editors.DVDEditorNS
{
	internal static class RD
	{
		public static uint User = 804;
		//Monitoring and debugging
		//Labels
		public static uint CriticalError = 0;
		public static uint Error = 1;
		public static uint Warning = 2;
		public static uint Info = 3;

		public static uint DVDEditorPerformance = 8;
	}
}
