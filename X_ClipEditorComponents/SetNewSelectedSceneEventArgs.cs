/*
 * Event arguments that name one scene by a signed index, in the same form as the row indexes and
 * unlike the unsigned indexes used for deletion.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class SetNewSelectedSceneEventArgs : EventArgs
    {
        public SetNewSelectedSceneEventArgs(int _iSceneIdx)
        {
            iSceneIdx = _iSceneIdx;
        }

        public int iSceneIdx
        {
            get;
            set;
        }
    }
}
