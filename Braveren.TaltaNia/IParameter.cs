using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// One operator parameter: its value type, its keyframes and how it is interpolated.
    /// </summary>
    public interface IParameter
    {
        int ID { get; }
        string name { get; }

        ParameterType ValueType { get; }

        InterpolationTypes SupportedInterpolationTypes { get; }

        IList<Keyframe> Keyframes { get; }
        /// <summary>
        /// When KeyframesEnabled is false, the parameter is treated as constant rather than driven
        /// by its Keyframes list.
        /// </summary>
        bool KeyframesEnabled { get; }

        // If this property is true, then the parameter will assume
        // smoother acceleration and deceleration at each keyframe.
        bool EaseInOutEnabled { get; }

        bool CanDeactivate { get; }
        bool IsActivated { get; }

        ParameterValue InterpolatedValue(MTime position);
        /// <summary>
        /// Returns one value per sample, taken at start, start + step, and so on. For example, 3
        /// samples with a step of 1s starting at 0 cover 0s, 1s and 2s.
        /// </summary>
        double[] InterpolatedValues(MTime start, MTime step, int samples);

        // Setting this to false ensures that even if a Parameter has an editor, it
        // cannot be modified via the GUI. Playback Core, however, will continue to
        // modify the parameter value.
        bool Writable { get; }

        /// <summary>
        /// Replaces the parameter with a single constant value. The return value reports success.
        /// </summary>
        bool SetConstantValue(ParameterValue pv);
    }
}
