namespace Braveren.TaltaNia
{
	#region public interface

	/// <summary>
	///  Provides mixed media samples belonging to the same scene (clips that overlap in time)
	///  at the specific time that is set before the call to Render(). If audio samples are requested, the
	///  range for the samples are determined by graph. If video samples are requested, there's only one
	///  sample per input.
	/// </summary>
	public interface IIMGScene
	{
		/// <summary>
		///  Determines how many input sampler subgraphs are attached to the Mixed media
		///  Input.
		/// </summary>
		uint InputCount { get; }

		/// <summary>
		///  Given an index, returns the first sample from each Input 1 to n. Indices are
		///  supposed to be passed as 0 to InputCount().
		/// </summary>
		uint GetInputRefID(uint uSeqCount);

		/// <summary>
		/// Takes a refID from GetInputRefID, not an index.
		/// </summary>
		IClip GetInputClip(uint refID);

		/// <summary>
		/// Check this before GetInputClip.
		/// </summary>
		bool IsValidInputRefID(uint refID);
	} 

	#endregion // public interface
}
