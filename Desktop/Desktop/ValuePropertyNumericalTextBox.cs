/*
 * Binds a NumericalTextBoxValue to a property with text conversion. Empty text yields a fresh
 * default value, but a reset yields null, so after a reset ValueToText returns an empty string.
 */
using System;
using Braveren.AppFramework;

namespace Desktop
{
    public class ValuePropertyNumericalTextBox : ValueProperty<NumericalTextBoxValue>
    {
        public ValuePropertyNumericalTextBox(string name, string hint, bool visible, bool enabled,
            bool selected, string customizedControlType)
        {
            base.Init(name, hint, visible, enabled, selected, customizedControlType, null);
        }

        public ValuePropertyNumericalTextBox(string id, string name, string hint, bool visible, bool enabled,
            bool selected, string customizedControlType)
        {
            ID = id;
            base.Init(name, hint, visible, enabled, selected, customizedControlType, null);
        }

        protected override bool Equal(NumericalTextBoxValue value1, NumericalTextBoxValue value2)
        {
            // True when both values are null or when value1.Equals(value2) holds. A null value1
            // with a non-null value2 gives false without calling Equals.
            return (value1 != null && value1.Equals(value2)) ||
                   ((value1 == null) && (value2 == null));
        }

        public override string ValueToText()
        {
            if (Value != null)
                return Value.ToString();
            return String.Empty;
        }

        public override void TextToValue(string text)
        {
            // Null or empty text creates a new value rather than null, which is not the same state
            // that ResetValueToDefault leaves.
            if (String.IsNullOrEmpty(text))
                Value = new NumericalTextBoxValue();
            else
                Value = NumericalTextBoxValue.FromString(text);
        }

        public override void ResetValueToDefault()
        {
            Value = null;
        }
    }
}
