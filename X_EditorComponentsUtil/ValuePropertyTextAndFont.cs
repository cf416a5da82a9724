using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// A text with its font attributes and colour (ColorSpaceHint tells how the colour maps to
    /// the parameters).
    /// </summary>
    [Serializable]
    public class ValuePropertyTextAndFontValue
    {
        public ValuePropertyString Text { get; set; }
        public string FamilyName { get; set; }
        public uint Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public BraverenFontAttributeTextAlignment Alignment { get; set; }
        public System.Drawing.Color Color { get; set; }
        public string ColorSpaceHint { get; set; }
    }

    /// <summary>
    /// A text property with font attributes; EditMask tells which attributes are edited. Its
    /// text form is the text's.
    /// </summary>
    [Serializable]
    public class ValuePropertyTextAndFont : ValueProperty<ValuePropertyTextAndFontValue>
    {
        public ValuePropertyTextAndFont(string id, string name, string hint, ValuePropertyTextAndFontValue value, bool visible, bool enabled, bool selected,
            bool updateOnEveryKey, string customizedControlType, ChangeEventHandler change, BraverenFontAttributeEditMask editMask)
        {
            ID = id;
            UpDateOnEveryKey = updateOnEveryKey;
            EditMask = editMask;
            Init(name, hint, value, visible, enabled, selected, customizedControlType, change);
        }

        public bool UpDateOnEveryKey { get; set; }

        public BraverenFontAttributeEditMask EditMask { get; set; }

        public override string ValueToText()
        {
            return Value.Text.ValueToText();
        }

        public override void TextToValue(string text)
        {
            Value.Text.TextToValue(text);
        }
    }
}
