/*
 * Event arguments that carry a scene index and the requested hidden state, as raised by
 * ScenesListItem.SetNewIsHidden with the row's Idx.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class SetNewIsHiddenEventArgs : EventArgs
    {
        public SetNewIsHiddenEventArgs(int _iSceneIdx, bool _bIsHidden)
        {
            iSceneIdx = _iSceneIdx;
            IsHidden = _bIsHidden;
        }

        public int iSceneIdx
        {
            get;
            set;
        }

        public bool IsHidden
        {
            get;
            set;
        }
    }
}
