using Braveren.AppFramework;
using System;
using System.Windows;

namespace Braveren.TaltaNia
{
    [Flags]
    public enum eSeekMonitor
    {
        /// <summary>
        /// Values below 0x10000 are modes, not bits, so they must not be combined. SM_Trim is 3,
        /// which is not LastMode combined with NoSeek. Only SM_SeekAudio is ORed onto a mode.
        /// </summary>
        SM_Default = 0x00,

        // Stop on Movable Item in Track
        SM_NoSeek = 0x01,

        // Stay on last stop when feasible
        SM_LastMode = 0x02,

        // Stop on trim or center of move (provided it is first or less up to
        // focused)
        SM_Trim = 0x03,	//caller is responsible for determining which is closer

        // Stop on non-focused track edit (side independant)
        SM_LeftTrim = 0x04,
        /// <summary>
        /// The right-side pair of SM_LeftTrim.
        /// </summary>
        SM_RightTrim = 0x05,

        // Stop on focused track edit and on track edit that will be focused
        // (e.g use for seeking by trim operations)
        SM_TrimAdjust = 0x06,

        // Stop on selected moveable or left track edit of selection
        SM_Selection = 0x07,

        // Stop on selected moveable or right track edit of selection
        SM_SelectionEnd = 0x08,

        // Stop on track edit if in shift/move/drag mode
        SM_Move = 0x09,

        // Stop on track edit if in shift/move/drag mode or trim mode
        SM_MoveExact = 0x0a,

        //Seek on audio boundaries instead of clip boundaries
        SM_SeekAudio = 0x10000
    }
}
