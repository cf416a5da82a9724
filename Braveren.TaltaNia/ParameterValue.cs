using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Base value that records only its ParameterType; typed subclasses add the data.
    /// </summary>
    [Serializable]
    public class ParameterValue
    {
        public ParameterValue(ParameterType type)
        {
            _ValueType = type;
        }

        public ParameterType ValueType
        {
            get { return _ValueType; }
        }

        /// <summary>
        /// The base compares only the type tag; other must not be null.
        /// </summary>
        public virtual bool EqualValues(ParameterValue other)
        {
            return this._ValueType == other.ValueType;
        }

        protected ParameterType _ValueType;
    }

    #region == Typed Value ==
    [Serializable]
    public class TypedParameterValue<T> : ParameterValue
    {
        public TypedParameterValue(ParameterType type, T InititialValue)
            : base(type)
        {
            _value = InititialValue;
        }

        /// <summary>
        /// Arrays are compared element by element because Equals on an array only checks the
        /// reference.
        /// </summary>
        public override bool EqualValues(ParameterValue other)
        {
            var otherT = other as TypedParameterValue<T>;
            // A different T gives false even when the ParameterType tags match.
            if (otherT == null) // not even the same type of value
            {
                return false;
            }

            if (_value is Array) // we are arrays, so compare element per element (otherwise you are comparing binary object references!)
            {
                var thisA = _value as Array;
                var otherA = otherT.Value as Array;
                // The element types and lengths must match; for example, int[] {1,2} and long[]
                // {1,2} are not equal.
                if (thisA == null || otherA == null ||
                    thisA.GetType() != otherA.GetType() || thisA.Length != otherA.Length)
                {
                    return false;
                }

                for (int i = 0; i < thisA.Length; ++i)
                {
                    // A null element is equal only to another null.
                    if (!object.Equals(thisA.GetValue(i), otherA.GetValue(i)))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                // A null value on either side is equal only to another null.
                return object.Equals(otherT.Value, _value); // if the types equal, it should probably be the exact value!
            }
        }

        public T Value
        {
            get { return _value; }
        }

        protected T _value;
    }
    #endregion
}
