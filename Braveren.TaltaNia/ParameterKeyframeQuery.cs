/*
 * Defines serializable value types for parameter animation: a ParameterPoint pairs a value with a
 * time, and a Keyframe combines a key point, anchor points and interpolation settings. Both expose
 * their fields only through getters.
 */
namespace Braveren.TaltaNia
{
    using System;

    [Serializable]
    public struct ParameterPoint
    {
        private ParameterValue _value;
        private MTime _time;

        /// <summary>
        /// A default ParameterPoint has a null Value and the default MTime.
        /// </summary>
        public ParameterPoint(ParameterValue value, MTime Time)
        {
            this._value = value;
            this._time = Time;
        }

        public ParameterValue Value
        {
            get
            {
                return this._value;
            }
        }

        public MTime Time
        {
            get
            {
                return this._time;
            }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        private ParameterPoint _key;
        /// <summary>
        /// Holds the caller's array reference, not a copy, so later changes to that array show
        /// through AnchorPoints; default(Keyframe) leaves it null.
        /// </summary>
        private ParameterPoint[] _anchorPoints;
        private InterpolationTypes _interpolation;
        private TimeInterpolation _timeInterpolation;

        public Keyframe(ParameterPoint Key, ParameterPoint[] AnchorPoints, InterpolationTypes InterpolationType, TimeInterpolation timeInterpolation)
        {
            this._key = Key;
            this._anchorPoints = AnchorPoints;
            this._interpolation = InterpolationType;
            this._timeInterpolation = timeInterpolation;
        }

        public InterpolationTypes Interpolation
        {
            get
            {
                return this._interpolation;
            }
        }

        public TimeInterpolation TimeInterpolation
        {
            get
            {
                return this._timeInterpolation;
            }
        }

        public ParameterPoint key
        {
            get
            {
                return this._key;
            }
        }

        public ParameterPoint[] AnchorPoints
        {
            get
            {
                return this._anchorPoints;
            }
        }
    }
}
