/*
 * Stores a list and turns it into text by appending each item's ToString followed by ";", and back
 * by splitting on that separator, skipping empty pieces and converting each piece to the element
 * type. Example: a List<int> of 1, 2, 3 becomes "1;2;3;", which splits into "1", "2", "3" and a
 * skipped empty piece.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using Braveren.AppFramework;


namespace DesktopNS
{
  [Serializable]
  public class ValuePropertyList<TValue>:ValueProperty<List<TValue>>
  {
    
    #region Constants
    /// <summary>
    /// Split uses each character of this string as a separator, so a longer string would split on
    /// each of its characters separately.
    /// </summary>
    readonly string itemsSeparator = ";";
    #endregion

    public ValuePropertyList( string id, string name, string hint, List<TValue>defaultValue, bool visible, bool enabled, bool selected, string customizedControlType = null, ChangeEventHandler change = null ) {
      ID = id;
      Init (name, hint, defaultValue, visible, enabled, selected, customizedControlType, change);
    }

    public override string ValueToText() {
    
      string stringValue = string.Empty;
      foreach (TValue item in Value)
      {
        stringValue = stringValue + item.ToString() + itemsSeparator;
      }
      return stringValue;
    }

    
    public override void TextToValue(string text)
    {
      Value.Clear();
      string[] items = text.Split(itemsSeparator.ToCharArray());
      foreach (string item in items)
      {
        if (!item.Equals(string.Empty))
          Value.Add((TValue)GetValueItem(item));
      }
    }


    protected override bool Equal(List<TValue> value1, List<TValue> value2)
    {
      // A null on either side counts as unequal, even when both are null; otherwise List.Equals
      // compares references, so two separate lists with the same items are unequal.
      if (value1 == null || value2 == null)
        return false;
      return value1.Equals(value2);
    }


    #region Properties and Methods

    private object GetValueItem(string stringValue)
    {
      object retVal = stringValue;

            // The element type comes from the runtime type of Value; types not listed keep the raw
            // string, so the (TValue) cast in TextToValue needs TValue to accept a string there.
            switch (Type.GetTypeCode(Value.GetType().GetGenericArguments()[0]))
      {
        case TypeCode.Single:
          retVal = Convert.ToSingle(stringValue);
          break;
        case TypeCode.Double:
          retVal = Convert.ToDouble(stringValue);
          break;
        case TypeCode.Int16:
          retVal = Convert.ToInt16(stringValue);
          break;
        case TypeCode.Int32:
          retVal = Convert.ToInt32(stringValue);
          break;
        case TypeCode.Int64:
          retVal = Convert.ToInt64(stringValue);
          break;
        case TypeCode.Boolean:
          retVal = Convert.ToBoolean(stringValue);
          break;
        case TypeCode.Byte:
          retVal = Convert.ToByte(stringValue);
          break;
        case TypeCode.Char:
          retVal = Convert.ToChar(stringValue);
          break;
        case TypeCode.DateTime:
          retVal = Convert.ToDateTime(stringValue);
          break;
        default:
          break;
      }
      return retVal;
    }

    #endregion
  }
}
