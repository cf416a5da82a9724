using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Parameter for EditAction PasteInputToMontage
	/// </summary>
	public class EditActionParameterPasteInputToMontage : EditActionParameterTrackClipIndex
	{
		private uint _dropZoneIndex;

		/// <summary>
		/// dropZoneIndex addresses a drop zone on the input montage, not a track, and it is not
		/// range-checked here.
		/// </summary>
		public EditActionParameterPasteInputToMontage(uint clipIndex, uint trackIndex, uint dropZoneIndex)
			: base(clipIndex, trackIndex)
		{
			_dropZoneIndex = dropZoneIndex;
		}

		/// <summary>
		/// Gets the drop zone index on the input montage.
		/// </summary>
		public uint DropZoneIndex
		{
			get { return _dropZoneIndex; }
		}
	}
}
