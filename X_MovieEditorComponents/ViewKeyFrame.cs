/*
 * Immutable display key frame holding a time, a numeric value and a property name, with equality
 * that compares time through MTime.Equals, value within DoubleUtil.AreClose tolerance, and
 * property name by string equality.
 */
using System;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ViewKeyFrame : IEquatable<ViewKeyFrame>
    {
		private readonly double _value;
		private readonly MTime _time;
        private readonly string _property;

        public ViewKeyFrame( MTime time, double value, string property)
        {
            _time = time;
            _value = value;
            _property = property;
        }

        public double Value
        {
            get
            {
                return _value;
            }
        }

        public MTime Time
        {
            get
            {
                return _time;
            }
        }

        public string Property               
        {
            get
            {
                return _property;
            }
        }

        #region IEquatable<ViewKeyFrame> Member

        public bool Equals( ViewKeyFrame other )
        {
            // The other frame's fields are read directly, so other must not be null; two frames
            // whose values differ by a tiny rounding amount still count as equal.
            return _time.Equals( other._time ) && DoubleUtil.AreClose( _value, other._value ) && Property == other.Property;
        }

        #endregion
    }
}
