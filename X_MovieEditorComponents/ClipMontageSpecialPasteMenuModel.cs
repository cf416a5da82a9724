using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The "paste into" sub menu of a montage clip's context menu: it keeps the clip it is for and
    /// lists the montage's drop zones (MontageMenuList), one for each input of the clip.
    /// </summary>
    public class ClipMontageSpecialPasteMenuModel : Model
    {
        private ISequenceClipModel _clipModel;

        public ClipMontageSpecialPasteMenuModel(ISequenceClipModel clipModel)
        {
            _clipModel = clipModel;
        }

        public ISequenceClipModel ClipModel
        {
            get { return _clipModel; }
            set
            {
                _clipModel = value;
                OnPropertyChanged("IsPasteVisible");
                OnPropertyChanged("DropZones");
            }
        }

        private IInputList Inputs
        {
            get { return _clipModel == null || _clipModel.BaseClip == null ? null : _clipModel.BaseClip.As<IInputList>(); }
        }

        public bool IsPasteVisible
        {
            get { return Inputs != null && Inputs.InputCount > 0; }
        }

        /// <summary>
        /// A drop zone takes the paste where the timeline could paste the clipboard into its input.
        /// </summary>
        public IList<MontageDropZoneItemModel> DropZones
        {
            get
            {
                var zones = new List<MontageDropZoneItemModel>();
                IInputList inputs = Inputs;
                for (uint index = 0; inputs != null && index < inputs.InputCount; index++)
                {
                    var parameter = new EditActionParameterPasteInputToMontage(_clipModel.ClipIndex, _clipModel.TrackIndex, index);
                    bool canDrop = _clipModel.SequenceModel.CanDoEditAction(EditActions.PasteInputToMontage, EditActionType.doIt, parameter).CanDo;
                    zones.Add(new MontageDropZoneItemModel(_clipModel, index, canDrop));
                }
                return zones;
            }
        }
    }
}
