using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	#region public interface

	/// <summary>
	/// Creates a clip from a file.
	/// </summary>
	public interface IImportManager : IPublicInterface
	{
		/// <summary>
		/// Returns the new clip.
		/// </summary>
		IClip CreateClip(string filename);
	}
	#endregion // public interface
}
