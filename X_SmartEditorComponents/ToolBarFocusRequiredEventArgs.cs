/*
 * Event data carrying an OutAction and whether focus is required, both set by the constructor and
 * held in public writable fields.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    public class ToolBarFocusRequiredEventArgs : EventArgs
    {
        public ToolBarFocusRequiredEventArgs(OutAction outAction, bool isFocusRequired)
        {
            OutAction = outAction;
            IsFocusRequired = isFocusRequired;
        }

        public OutAction OutAction;
        public bool IsFocusRequired;
    }
}
