/*
 * Event arguments that carry the indexes of the scenes to delete, held as the same array reference
 * that was passed in.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class SetDeleteEventArgs : EventArgs
    {
        public SetDeleteEventArgs(uint[] _Indexes)
        {
            SceneIndexes = _Indexes;
        }

        public uint[] SceneIndexes
        {
            get;
            set;
        }

    }
}
