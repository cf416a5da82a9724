/*
 * Wraps an EditingStyleValue as a property value that converts to and from text. Changes made
 * inside the current value object are reported as changes of the property itself. Both
 * constructors add ValuePropertyUseCodec_ChangeEvent to the change delegate before passing it to
 * Init. Each change named "Value" then moves the PropertyChanged subscription from the old value
 * object to the new one, and Value_PropertyChanged reports "Value" again through OnChange.
 */
using System;
using Braveren.AppFramework;
using System.ComponentModel;
using Desktop;
using System.Windows;
using Braveren.NGStudio.EditorComponents.Util;

namespace Desktop
{
    public class ValuePropertyEditingStyle : ValueProperty<EditingStyleValue>
    {
        public ValuePropertyEditingStyle(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
        {
            // Delegates are immutable, so this builds a new combined delegate; Init receives the
            // combined one. If the caller passes null, only this handler remains.
            change += ValuePropertyUseCodec_ChangeEvent;
            Init(name, hint, visible, enabled, selected, customizedControlType, change);
        }

        public ValuePropertyEditingStyle(string id, string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
        {
            this.ID = id;
            change += ValuePropertyUseCodec_ChangeEvent;
            Init(name, hint, visible, enabled, selected, customizedControlType, change);
        }

        /// <summary>
        /// The value object this instance is currently subscribed to, kept so the handler can be
        /// detached when Value is replaced.
        /// </summary>
        private EditingStyleValue _currentValue = null;

        void ValuePropertyUseCodec_ChangeEvent(ValuePropertyBase sender, string propertyName)
        {
            if (propertyName == "Value")
            {
                // Detaching first stops a replaced value object from raising changes for this
                // property.
                if (_currentValue != null)
                {
                    _currentValue.PropertyChanged -= Value_PropertyChanged;
                }

                _currentValue = Value;

                if (_currentValue != null)
                {
                    _currentValue.PropertyChanged += Value_PropertyChanged;
                
                }
               
            }
        }

        void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnChange("Value");
        }

        protected override bool Equal(EditingStyleValue value1, EditingStyleValue value2)
        {
            // Two nulls are equal, and a null first value never equals a non-null second;
            // otherwise the first value's Equals decides.
            return (value1 != null && value1.Equals(value2)) ||
                 (value1 == null && value2 == null);
        }

        public override string ValueToText()
        {
            if (Value != null)
            {
                return Value.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public override void TextToValue(string text)
        {
            // Null or empty text gives a new EditingStyleValue rather than null. A null Value
            // therefore becomes an empty string in ValueToText, and that text comes back as a
            // fresh instance.
            if (string.IsNullOrEmpty(text))
            {
                Value = new EditingStyleValue();
            }
            else
            {
                Value = EditingStyleValue.FromString(text);
            }
        }

        public override void ResetValueToDefault()
        {
            // Resetting clears to null, unlike empty text, which produces a new instance.
            Value = null;
        }
    }
}
