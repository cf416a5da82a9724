using System;
using System.Globalization;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// A choice among Items whose entries stand for the values in Mapping (entry i for
    /// Mapping[i]); without a Mapping an entry stands for its index. MappedSelectedItem is the
    /// value of the chosen entry (-1: none).
    /// </summary>
    [Serializable]
    public class ValuePropertyMappedItemList : ValuePropertyItemList
    {
        public ValuePropertyMappedItemList(string id, string name, string hint, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
            : base(id, name, hint, visible, enabled, selected, customizedControlType, change)
        {
        }

        public int[] Mapping { get; set; }

        public int MappedSelectedItem
        {
            get { return ToValue(SelectedItem); }
            set { SelectedItem = ToIndex(value); }
        }

        /// <summary>
        /// The value of the default entry.
        /// </summary>
        public int DefaultItem
        {
            get { return ToValue(DefaultValue); }
            set { DefaultValue = ToIndex(value); }
        }

        private int ToValue(int index)
        {
            if (Mapping == null)
                return index;
            return index >= 0 && index < Mapping.Length ? Mapping[index] : -1;
        }

        private int ToIndex(int value)
        {
            return Mapping == null ? value : Array.IndexOf(Mapping, value);
        }
    }

    /// <summary>
    /// A colour; ColorSpaceHint tells how it maps to the parameters, ModifyAlpha whether its alpha
    /// is edited too. Its text form is the ARGB value.
    /// </summary>
    [Serializable]
    public class ValuePropertyColor : ValueProperty<System.Drawing.Color>
    {
        public ValuePropertyColor(string id, string name, string hint, System.Drawing.Color defaultValue, bool visible, bool enabled, bool selected,
            bool modifyAlpha, string customizedControlType, ChangeEventHandler change)
        {
            ID = id;
            ModifyAlpha = modifyAlpha;
            Init(name, hint, defaultValue, visible, enabled, selected, customizedControlType, change);
        }

        public string ColorSpaceHint { get; set; }

        public bool ModifyAlpha { get; set; }

        public override string ValueToText()
        {
            return Value.ToArgb().ToString(CultureInfo.InvariantCulture);
        }

        public override void TextToValue(string text)
        {
            Value = System.Drawing.Color.FromArgb(int.Parse(text, CultureInfo.InvariantCulture));
        }
    }
}
