namespace Braveren.AppFramework
{
	public static partial class ResDebug
	{
		/// <summary>
		/// The debug output user of the video inlay (it also writes as user 168 directly) and its
		/// levels.
		/// </summary>
		public const uint Debug = 168;
		public const uint Init = 1;
		public const uint PropertyChanges = 2;
		public const uint Mode = 5;
	}
}
