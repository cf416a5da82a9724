using System;
using System.Collections.Generic;
using System.Linq;

namespace Braveren.AppFramework
{
    /// <summary>
    /// A list of texts (for example an asset's tags), edited as separate entries; NewEntryText is
    /// the prompt of the entry that adds one, PredefinedEntries the texts offered for it. As text
    /// the entries are joined by "; ".
    /// </summary>
    [Serializable]
    public class ValuePropertyMultiEntryString : ValueProperty<IList<string>>
    {
        public ValuePropertyMultiEntryString(string id, string name, string hint, IList<string> defaultValue, bool visible, bool enabled, bool selected,
            string customizedControlType, int lines, ChangeEventHandler change)
        {
            ID = id;
            Init(name, hint, defaultValue ?? new List<string>(), visible, enabled, selected, customizedControlType, change);
        }

        public string NewEntryText { get; set; }

        public IList<string> PredefinedEntries { get; set; }

        protected override bool Equal(IList<string> value1, IList<string> value2)
        {
            if (value1 == null || value2 == null)
                return value1 == value2;
            return value1.SequenceEqual(value2);
        }

        public override string ValueToText()
        {
            return Value == null ? string.Empty : string.Join("; ", Value);
        }

        public override void TextToValue(string text)
        {
            Value = (text ?? string.Empty).Split(';').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
        }
    }
}
