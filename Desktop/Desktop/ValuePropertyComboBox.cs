/*
 * Holds a ComboBoxValue as a property value and re-raises a "Value" change whenever the held
 * object reports PropertyChanged, by keeping its subscription on whichever object is current. Text
 * conversion goes through the value's ToString and ComboBoxValue.FromString.
 */
using System;
using Braveren.AppFramework;

namespace Desktop
{
  public class ValuePropertyComboBox:ValueProperty<ComboBoxValue> 
  {
    # region Private
    ComboBoxValue _currentValue = null;
    #endregion

    public ValuePropertyComboBox(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType)
    {
      ChangeEvent += ValuePropertyUseCodec_ChangeEvent;
      Init(name, hint, visible, enabled, selected, customizedControlType, null);
    }

    /// <summary>
    /// Same as the other constructor but sets ID first; both hook the change handler before Init
    /// runs.
    /// </summary>
    public ValuePropertyComboBox(string id, string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType)
    {
      ID = id;
      ChangeEvent += ValuePropertyUseCodec_ChangeEvent;
      Init(name, hint, visible, enabled, selected, customizedControlType, null);
    }

    /// <summary>
    /// Moves the PropertyChanged subscription to each new Value, so edits inside the value raise a
    /// change on this property. The constructors subscribe this handler.
    /// </summary>
    void ValuePropertyUseCodec_ChangeEvent(ValuePropertyBase sender, string propertyName)
    {
      if (propertyName == "Value")
      {
        // Detaches from the previous value first, so a replaced value no longer raises changes on
        // this property.
        if (_currentValue != null)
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

    void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnChange("Value");
    }

    protected override bool Equal(ComboBoxValue value1, ComboBoxValue value2)
    {
      // Two nulls are equal, a null and a non-null are not, and otherwise ComboBoxValue.Equals
      // decides.
      return (value1 != null && value1.Equals(value2)) || (value1 == null && value2 == null);
    }

    #region ValuePropertyBase (non-Serializable value) Methods
    public override string ValueToText()
    {
      if (Value != null)
      {
        return Value.ToString();
      }
      else
        return string.Empty;
    }

    public override void TextToValue(string text)
    {
      // Empty or null text gives a new empty ComboBoxValue rather than null, unlike
      // ResetValueToDefault, which sets null.
      if (string.IsNullOrEmpty(text))
      {
        Value = new ComboBoxValue();
      }
      else
      {
        Value = ComboBoxValue.FromString(text);
      }

    }

    public override void ResetValueToDefault()
    {
      Value = null;
    }

    #endregion
  }
}
