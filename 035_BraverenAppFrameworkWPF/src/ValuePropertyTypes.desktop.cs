using System;

namespace Braveren.AppFramework
{
    public partial class ValuePropertyBool
    {
        public ValuePropertyBool(string id, string name, string hint, bool defaultValue, bool visible, bool enabled)
            : this(id, name, hint, defaultValue, visible, enabled, false)
        {
        }

        /// <summary>
        /// Shows the option as the heading of a section.
        /// </summary>
        public bool IsHeaderSection { get; set; }
    }

    public partial class ValuePropertyString
    {
        public ValuePropertyString(string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey,
            string customizedControlType, ChangeEventHandler change)
            : this(id, name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, 1, 0, 0, change)
        {
        }
    }

    public partial class ValuePropertyItemList
    {
        public ValuePropertyItemList(string id, string name)
            : this(id, name, null, true, true)
        {
        }

        public ValuePropertyItemList(string id, string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType)
            : this(id, name, hint, visible, enabled, selected, customizedControlType, null)
        {
        }

        public ValuePropertyItemList(string id, string name, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
            : this(id, name, null, visible, enabled, selected, customizedControlType, change)
        {
        }
    }

    /// <summary>
    /// A number within MinRange and MaxRange whose ends are shown with a caption each (e.g. "Off"
    /// and "Aggressive").
    /// </summary>
    [Serializable]
    public class ValuePropertyIntCaptionedRange : ValuePropertyInt
    {
        public ValuePropertyIntCaptionedRange(string id, string name, string hint, string minCaption, string maxCaption,
            int min, int max, int defaultValue, bool visible, bool enabled)
            : base(id, name, hint, min, max, defaultValue, visible, enabled, false)
        {
            MinCaption = minCaption;
            MaxCaption = maxCaption;
        }

        public string MinCaption { get; set; }

        public string MaxCaption { get; set; }
    }
}
