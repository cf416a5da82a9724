/*
 * An indexed list of inputs, where each index yields an input ID, a filter list ID, a mark range,
 * a clipboard object and a placeholder flag. Reverse lookups map a main clip ID or a filter list
 * ID back to an index.
 */
using Braveren.AppFramework; // IPublicInterface

namespace Braveren.TaltaNia
{
    #region public interfaces

    public interface IInputList
    {
		uint InputCount { get; }

		ID GetInput(uint index);

        ID GetFilterList(uint index);

		bool GetInputRange(
			uint				index, 
			out MTime			MarkIn, 
			out MTime			Duration
		);

		IClipboardObject GetClipboard(uint index, bool bFilterListOnly);

		bool IsPlaceholderInput(uint index);

		int GetIndexFromMainClip(ID ClipId);
		int GetIndexFromFilterList(ID FilterListId);

    }

    #endregion

}
