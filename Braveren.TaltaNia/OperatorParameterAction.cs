/*
 * Lists parameter actions: reset, smoothing, and paired on and off switches for activation,
 * keyframes and ease in/out.
 */
using System;

namespace Braveren.TaltaNia
{
    [Serializable]
    public enum OperatorParameterAction
    {
        none,
        ResetToDefault,
        Smooth,
        Activate,
        Deactivate,
        EnableKeyframes,
        DisableKeyframes,
        EnableEaseInOut,
        DisableEaseInOut,    
   }
}
