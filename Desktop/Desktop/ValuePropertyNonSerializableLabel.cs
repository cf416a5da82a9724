/*
 * A label property with no text form: ValueToText always returns an empty string and TextToValue
 * ignores its input, so its shown value comes only from what the constructor passes to Init.
 */
using Braveren.AppFramework;


namespace Desktop
{
  public class ValuePropertyNonSerializableLabel:ValuePropertyLabel
  {
    #region Constructors

    public ValuePropertyNonSerializableLabel(string id, string name, string hint, string value, bool visible, bool enabled, bool selected, string customizedControlType)
    {
      ID = id;
      Init(name, hint, value, visible, enabled, selected, customizedControlType, null);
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
