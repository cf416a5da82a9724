/*
 * Event arguments that carry a scene index, a proposed start time in seconds, and a bCommit flag.
 * The constructor stores all three exactly as given, and every property stays settable afterwards.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class SetNewStartTimeEventArgs : EventArgs
    {
        public SetNewStartTimeEventArgs(int _iSceneIdx, double _dNewStartTime, bool _bCommit)
        {
            iSceneIdx = _iSceneIdx;
            dNewStartTime = _dNewStartTime;
            bCommit = _bCommit;
        }

        public int iSceneIdx
        {
            get;
            set;
        }

        public double dNewStartTime
        {
            get;
            set;
        }

        public bool bCommit
        {
            get;
            set;
        }
    }

}
