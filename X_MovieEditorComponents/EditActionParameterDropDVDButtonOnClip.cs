using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Parameter for EditAction DropDVDButtonOnClip
	/// </summary>
	public class EditActionParameterDropDVDButtonOnClip : EditActionParameterTrackClipIndex
	{
		private IDVDButtonInfo _buttonInfo;

		/// <summary>
		/// Clip index comes before track index here, and it is passed to the base constructor in
		/// that order.
		/// </summary>
		public EditActionParameterDropDVDButtonOnClip(uint clipIndex, uint trackIndex, IDVDButtonInfo buttonInfo)
			: base(clipIndex, trackIndex)
		{
			_buttonInfo = buttonInfo;
		}

		/// <summary>
		/// Gets the DVD button info.
		/// </summary>
		public IDVDButtonInfo DVDButtonInfo
		{
			get { return _buttonInfo; }
		}
	}
}
