/*
 * A string property with no text form: ValueToText returns an empty string and TextToValue
 * discards its input, so parsing text never changes the value; the constructor passes
 * updateOnEveryKey and the optional change handler straight to Init.
 */
using Braveren.AppFramework;


namespace Desktop
{
  public class ValuePropertyNonSerializableString:ValuePropertyString
  {
    #region Constructors

    public ValuePropertyNonSerializableString( string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ChangeEventHandler change = null)
    {
      ID = id;
      Init(name, hint, defaultValue,visible, enabled, selected, updateOnEveryKey, customizedControlType, change);
    }
    #endregion

    #region ValuePropertyBase
    public override string ValueToText()
    {
      return string.Empty;
    }

    public override void TextToValue(string text)
    {
      
    }
    #endregion
  }
}
