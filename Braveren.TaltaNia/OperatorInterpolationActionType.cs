/*
 * Lists the edit kinds carried in OperatorInterpolationAction.type; none is zero.
 */
using System;

namespace Braveren.TaltaNia
{
    [Serializable]
    public enum OperatorInterpolationActionType
    {
        none,
        AddKeyframe,
        RemoveKeyframe,
        MofifyKeyframe,
        SetConstantValue,
        InsertKeyFrame,
        SetValue,
   }
}
