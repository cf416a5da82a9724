namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// ViewDetail defines the current view of a <see cref="Storyline"/> item.
    /// </summary>
    public enum ViewDetail
	{
		/// <summary>
		/// Each level adds one strip to the level below it; none hides the item entirely.
		/// </summary>
		block,		//< minimal view (like default JKL)
		simple,		//< view with additional audio timeline on top (mundi: simple view)
		full,		//< additionaly video timeline is displayed
		fullcontrol,//< additionaly panning keyframe strip is displayed
		none		//< totally minimized view
    }
}
