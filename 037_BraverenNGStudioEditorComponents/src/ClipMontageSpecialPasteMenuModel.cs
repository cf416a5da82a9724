using System.Collections.Generic;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The "paste into" sub menu of a montage clip's context menu: one item per drop zone
    /// (input) of the montage, each pasting the clipboard into its zone.
    /// </summary>
    public class ClipMontageSpecialPasteMenuModel
    {
        public ClipMontageSpecialPasteMenuModel(ISequenceClipModel clipModel)
        {
            ClipModel = clipModel;
        }

        public ISequenceClipModel ClipModel { get; set; }

        /// <summary>
        /// Empty for clips that are no montage.
        /// </summary>
        public IList<MontageDropZoneItemModel> DropZoneItems
        {
            get
            {
                var items = new List<MontageDropZoneItemModel>();
                IInputList inputList = (ClipModel != null && ClipModel.BaseClip != null) ? ClipModel.BaseClip.As<IInputList>() : null;
                if (inputList != null)
                {
                    for (uint i = 0; i < inputList.InputCount; i++)
                        items.Add(new MontageDropZoneItemModel(ClipModel, i, true));
                }
                return items;
            }
        }

    }
}
