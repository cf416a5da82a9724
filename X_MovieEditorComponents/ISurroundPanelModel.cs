/*
 * Declares a canvas item panel model for surround keyframes, with commands to navigate, set,
 * delete and toggle keyframes, button visibility flags, and calls to update track data and
 * refresh.
 */
using Braveren.NGStudio.Api;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface ISurroundPanelModel : ICanvasItemPanelModel
    {
        ICommand MoveToLeftKeyFrame { get; }
        ICommand MoveToRightKeyFrame { get; }
        ICommand DeleteAllKeyFrames { get; }
        ICommand SetKeyFrame { get; }
        ICommand DeleteKeyFrame { get; }
        ICommand ToggleKeyFrame { get; }

        bool IsDeleteKeyFrameButtonVisible { get; }
        bool IsAddKeyFrameButtonVisible { get; }

        bool IsSelectionChangeCommitDisabled { get; set; }

        void UpdateSurroundTrackData(bool isStartAction);
        void Refresh();
    }
}
