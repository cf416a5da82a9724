/*
 * Describes one interpolation edit: its type, the parameter id, a key and a modified key.
 */
using System;

namespace Braveren.TaltaNia
{
    [Serializable]
    public struct OperatorInterpolationAction
    {
        public OperatorInterpolationActionType type;
        public int ParameterID;
        public Keyframe key;
        public Keyframe ModifiedKey;
   }
}
