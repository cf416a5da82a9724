/*
 * Reserves UInt32.MaxValue as the marker for an invalid index, leaving it out of the valid uint
 * range.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public static class StorylineConst
    {
        public const uint INVALID_INDEX = UInt32.MaxValue;
    }
}
