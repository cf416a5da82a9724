/*
 * Lists mouse feedback kinds: no hit, a single object, multiple objects, input, and the handles
 * below.
 */
using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    public enum MouseFeedbackTypes
    {
        None,
        Object,
        Multiple,
        /// <summary>
        /// Each Handle_Scale name ends in one of L, C or R followed by one of B, C or T, which
        /// gives nine combinations.
        /// </summary>
        Handle_None,
        Handle_Move,
        Handle_Rotate,
        Handle_ScaleLB,
        Handle_ScaleCB,
        Handle_ScaleRB,
        Handle_ScaleRC,
        Handle_ScaleRT,
        Handle_ScaleCT,
        Handle_ScaleLT,
        Handle_ScaleLC,
        Handle_ScaleCC,
        Handle_MovePivot,
        Handle_Shear,
        Input,
    }
}
