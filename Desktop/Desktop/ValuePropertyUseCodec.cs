/*
 * Adapts a UseCodecValue to the application's ValueProperty framework. It converts the value to
 * and from text, compares values, and reports edits made inside the current value as a change of
 * the property itself. Both constructors register their own change handler ahead of the caller's.
 * That handler moves a PropertyChanged subscription onto whichever object Value currently holds.
 */
namespace Desktop
{
    using System;
    using System.ComponentModel;

    using Braveren.AppFramework;

    public class ValuePropertyUseCodec : ValueProperty<UseCodecValue>
    {
        private UseCodecValue _currentValue;

        public ValuePropertyUseCodec(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
        {
            // Delegate combination runs ValuePropertyUseCodec_ChangeEvent before the caller's
            // handler on each change.
            base.Init(name, hint, visible, enabled, selected, customizedControlType, new ChangeEventHandler(ValuePropertyUseCodec_ChangeEvent) + change);
        }

        public ValuePropertyUseCodec( string id,
                                      string name,
                                      string hint,
                                      bool   visible,
                                      bool   enabled,
                                      bool   selected,
                                      string customizedControlType,
                                      ChangeEventHandler change )
        {
            ID = id;
            base.Init( name, hint, visible, enabled, selected, customizedControlType, new ChangeEventHandler(ValuePropertyUseCodec_ChangeEvent) + change );
        }

        private void ValuePropertyUseCodec_ChangeEvent(ValuePropertyBase sender, string propertyName)
        {
            if(propertyName == "Value")
            {
                // Unsubscribing from the previous object first stops a replaced value from
                // reporting into this property. A repeated "Value" change for the same object
                // still leaves exactly one subscription.
                if(_currentValue != null)
                {
                    _currentValue.PropertyChanged -= Value_PropertyChanged;
                }
                _currentValue = Value;
                if(_currentValue != null)
                {
                    _currentValue.PropertyChanged += Value_PropertyChanged;
                }
            }
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An edit to any property of the held value is reported as a change of "Value".
            OnChange("Value");
        }

        protected override bool Equal(UseCodecValue value1, UseCodecValue value2)
        {
            // Two nulls are equal, and a null first value against a non-null second is not. In
            // every other case UseCodecValue.Equals decides.
            if((value1 != null && value1.Equals(value2)) || (value1 == null && value2 == null))
            {
                return true;
            }
            return false;
        }

        public override string ValueToText()
        {
            if(Value != null)
                return Value.ToString();

            return string.Empty;
        }

        public override void TextToValue(string text)
        {
            if(String.IsNullOrEmpty(text))
            {
                // Empty or null text gives a new default UseCodecValue, not null. So a reset
                // value, which is null and written as an empty string by ValueToText, reads back
                // as a default instance.
                Value = new UseCodecValue();
            }
            else
            {
                Value = UseCodecValue.FromString(text);
            }
        }

        public override void ResetValueToDefault()
        {
            Value = null;
        }
    }
}
