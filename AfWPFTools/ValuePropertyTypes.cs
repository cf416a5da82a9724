/*
 * Defines the concrete value-property kinds, each a ValueProperty<T> for one value type. Each
 * class has a chain of constructors: the shorter ones fill in defaults and pass on, until one
 * constructor sets ID and calls Init. The integer and double kinds clamp every assignment to their
 * range in the Value setter. Some kinds override the text conversion: doubles write round-trip
 * invariant text, triggers save nothing, and binary values use base64.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Braveren.AppFramework
{
    /// <summary>
    /// A yes/no option. The shorter constructors supply what is missing (no ID, default false,
    /// visible, enabled, not selected, no control type and no change handler) and end in the full
    /// constructor.
    /// </summary>
    [Serializable]
    public class ValuePropertyBool : ValueProperty<bool>
    {
        public ValuePropertyBool(string name, string hint)
            : this(null, name, hint, false, true, true, false, null, null)
        {
        }

        public ValuePropertyBool(string name, string hint, bool defaultValue, bool visible)
            : this(null, name, hint, defaultValue, visible, true, false, null, null)
        {
        }

        public ValuePropertyBool(string id, string name, string hint, bool defaultValue, bool visible)
            : this(id, name, hint, defaultValue, visible, true, false, null, null)
        {
        }

        /// <summary>
        /// Goes through the seven-argument constructor, which then adds the null control type and
        /// null handler.
        /// </summary>
        public ValuePropertyBool(string id, string name, string hint, bool defaultValue, bool visible, bool enabled)
            : this(id, name, hint, defaultValue, visible, enabled, false)
        {
        }

        public ValuePropertyBool(string id, string name, string hint, bool defaultValue, bool visible, bool enabled, bool selected)
            : this(id, name, hint, defaultValue, visible, enabled, selected, null, null)
        {
        }

        public ValuePropertyBool(string name, string hint, bool defaultValue, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
            : this(null, name, hint, defaultValue, visible, enabled, selected, customizedControlType, change)
        {
        }

        /// <summary>
        /// The end of the chain. ID is set here, and everything else is set by Init.
        /// </summary>
        public ValuePropertyBool(string id, string name, string hint, bool defaultValue, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
        {
            ID = id;
            Init(name, hint, defaultValue, visible, enabled, selected, customizedControlType, change);
        }

        /// <summary>
        /// Shows the option as the heading of a section.
        /// </summary>
        public bool IsHeaderSection { get; set; }
    }

    /// <summary>
    /// A number kept within MinRange and MaxRange: values set outside are clamped.
    /// </summary>
    [Serializable]
    public class ValuePropertyInt : ValueProperty<int>
    {
        /// <summary>
        /// Without a hint. The property is shown and enabled, not selected, and has no control type
        /// or handler.
        /// </summary>
        public ValuePropertyInt(string id, string name, int min, int max, int defaultValue)
            : this(id, name, null, min, max, defaultValue, true, true, false, null, null)
        {
        }

        public ValuePropertyInt(string id, string name, string hint, int min, int max, int defaultValue, bool visible, bool enabled, bool selected)
            : this(id, name, hint, min, max, defaultValue, visible, enabled, selected, null, null)
        {
        }

        public ValuePropertyInt(string name, string hint, int min, int max, int defaultValue, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
            : this(null, name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change)
        {
        }

        public ValuePropertyInt(string id, string name, string hint, int min, int max, int defaultValue, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
        {
            ID = id;
            // The range is stored before Init. If Init assigns the default through Value, the
            // clamping setter then sees the real bounds and not fields that are still 0.
            MinRange = min;
            MaxRange = max;
            Init(name, hint, defaultValue, visible, enabled, selected, customizedControlType, change);
        }

        public int MinRange { get; set; }

        public int MaxRange { get; set; }

        public override int Value
        {
            get { return base.Value; }
            // Inner Min caps at MaxRange, outer Max raises to MinRange. With range 0..10, 15 gives
            // Min(10,15)=10 and then Max(0,10)=10, and -3 gives Min(10,-3)=-3 and then
            // Max(0,-3)=0. If MinRange exceeds MaxRange, the result is always MinRange.
            set { base.Value = Math.Max(MinRange, Math.Min(MaxRange, value)); }
        }
    }

    /// <summary>
    /// A number within MinRange and MaxRange, given with a caption for each end (e.g. "Off" and
    /// "Aggressive").
    /// </summary>
    [Serializable]
    public class ValuePropertyIntCaptionedRange : ValuePropertyInt
    {
        /// <summary>
        /// The base gets visible and enabled as given, and selected as false.
        /// </summary>
        public ValuePropertyIntCaptionedRange(string id, string name, string hint, string minCaption, string maxCaption,
            int min, int max, int defaultValue, bool visible, bool enabled)
            : base(id, name, hint, min, max, defaultValue, visible, enabled, false)
        {
        }
    }

    /// <summary>
    /// A number kept within MinRange and MaxRange (values set outside are clamped), edited in steps of
    /// Granularity.
    /// </summary>
    [Serializable]
    public class ValuePropertyDouble : ValueProperty<double>, ValuePropertyRange<double, double>
    {
        /// <summary>
        /// The range spans all finite doubles, so clamping leaves any finite number unchanged. The
        /// default and the granularity are both 0.
        /// </summary>
        public ValuePropertyDouble(string name)
            : this(null, name, null, double.MinValue, double.MaxValue, 0, 0, true, true, false, null, null)
        {
        }

        public ValuePropertyDouble(string name, string hint, double min, double max, double defaultValue, double granularity)
            : this(null, name, hint, min, max, defaultValue, granularity, true, true, false, null, null)
        {
        }

        /// <summary>
        /// The granularity is 0 here and in the overload below that takes no granularity.
        /// </summary>
        public ValuePropertyDouble(string id, string name, string hint, double min, double max, double defaultValue, bool visible, bool enabled, bool selected)
            : this(id, name, hint, min, max, defaultValue, 0, visible, enabled, selected, null, null)
        {
        }

        public ValuePropertyDouble(string name, string hint, double min, double max, double defaultValue, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
            : this(null, name, hint, min, max, defaultValue, 0, visible, enabled, selected, customizedControlType, change)
        {
        }

        public ValuePropertyDouble(string name, string hint, double min, double max, double defaultValue, double granularity, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
            : this(null, name, hint, min, max, defaultValue, granularity, visible, enabled, selected, customizedControlType, change)
        {
        }

        public ValuePropertyDouble(string id, string name, string hint, double min, double max, double defaultValue, double granularity, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
        {
            ID = id;
            MinRange = min;
            // Both bounds are set before Init, as in ValuePropertyInt, so the default meets the
            // clamp with its real range.
            MaxRange = max;
            Granularity = granularity;
            Init(name, hint, defaultValue, visible, enabled, selected, customizedControlType, change);
        }

        public double MinRange { get; set; }

        public double MaxRange { get; set; }

        public double Granularity { get; set; }

        public override double Value
        {
            get { return base.Value; }
            // Clamps in the same way as the integer kind. With range 0.0..1.0, 1.7 becomes 1.0 and
            // -0.2 becomes 0.0.
            set { base.Value = Math.Max(MinRange, Math.Min(MaxRange, value)); }
        }

        /// <summary>
        /// Round-trip text, so a saved value reads back exactly.
        /// </summary>
        public override string ValueToText()
        {
            // The invariant culture always writes a point as the decimal separator. So 1.5 is
            // saved as "1.5" even under a culture that would show "1,5", and text saved under one
            // culture still parses under another.
            return Value.ToString("R", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A text; with UpDateOnEveryKey the value follows each key stroke instead of the end of the
    /// edit.
    /// </summary>
    [Serializable]
    public class ValuePropertyString : ValueProperty<string>
    {
        /// <summary>
        /// For subclasses: it sets neither ID nor any setting, so a subclass has to assign ID and
        /// call one of the Init overloads itself.
        /// </summary>
        protected ValuePropertyString()
        {
        }

        public ValuePropertyString(string id, string name, string hint)
            : this(id, name, hint, string.Empty)
        {
        }

        public ValuePropertyString(string id, string name, string hint, string defaultValue)
            : this(id, name, hint, defaultValue, true, true, false, false, null)
        {
        }

        public ValuePropertyString(string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey)
            : this(id, name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, null)
        {
        }

        public ValuePropertyString(string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey,
            string customizedControlType)
            : this(id, name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, 1, 0, 0, null)
        {
        }

        public ValuePropertyString(string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey,
            string customizedControlType, ChangeEventHandler change)
            : this(id, name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, 1, 0, 0, change)
        {
        }

        /// <summary>
        /// The minimum length defaults to 0 and is passed on with the given maximum.
        /// </summary>
        public ValuePropertyString(string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey,
            string customizedControlType, int lines, int maxLength, ChangeEventHandler change)
            : this(id, name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, lines, 0, maxLength, change)
        {
        }

        public ValuePropertyString(string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey,
            string customizedControlType, int lines, int minLength, int maxLength, ChangeEventHandler change)
        {
            ID = id;
            // Uses the string Init below, which also stores the per-key flag.
            Init(name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, change);
        }

        protected void Init(string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey,
            string customizedControlType, ChangeEventHandler change)
        {
            // The flag is stored first. Init then runs the base initialisation with the remaining
            // settings.
            UpDateOnEveryKey = updateOnEveryKey;
            Init(name, hint, defaultValue, visible, enabled, selected, customizedControlType, change);
        }

        public bool UpDateOnEveryKey { get; set; }

        public override void TextToValue(string text)
        {
            // Stores the text exactly as given, with no trimming, and keeps null as null.
            Value = text;
        }
    }

    /// <summary>
    /// A text the inspector shows but does not edit.
    /// </summary>
    [Serializable]
    public class ValuePropertyLabel : ValueProperty<string>
    {
        protected ValuePropertyLabel()
        {
        }

        /// <summary>
        /// Without a hint. The label is shown and enabled, not selected, and has no control type.
        /// </summary>
        public ValuePropertyLabel(string id, string name, string value)
            : this(id, name, null, value, true, true, false, null)
        {
        }

        public ValuePropertyLabel(string id, string name, string hint, string value, bool visible, bool enabled, bool selected, string customizedControlType)
        {
            ID = id;
            // A label never gets a change handler: null is always passed here.
            Init(name, hint, value, visible, enabled, selected, customizedControlType, null);
        }

        /// <summary>
        /// Shows the label as the heading of a section.
        /// </summary>
        public bool IsHeaderSection { get; set; }

        public override void TextToValue(string text)
        {
            Value = text;
        }
    }

    /// <summary>
    /// A choice among Items; SelectedItem is the index of the chosen one (-1: none).
    /// </summary>
    [Serializable]
    public class ValuePropertyItemList : ValueProperty<int>
    {
        /// <summary>
        /// A single collection created with the object and never replaced. Bindings to Items
        /// therefore keep seeing later AddItem calls.
        /// </summary>
        private readonly ObservableCollection<string> _items = new ObservableCollection<string>();

        public ValuePropertyItemList(string id, string name, string hint, bool visible, bool enabled)
            : this(id, name, hint, visible, enabled, false)
        {
        }

        public ValuePropertyItemList(string id, string name, string hint, bool visible, bool enabled, bool selected)
            : this(id, name, hint, visible, enabled, selected, null, null)
        {
        }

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

        public ValuePropertyItemList(string id, string name, string hint, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
        {
            ID = id;
            // Starts at -1, meaning that nothing is chosen yet.
            Init(name, hint, -1, visible, enabled, selected, customizedControlType, change);
        }

        public ObservableCollection<string> Items
        {
            get { return _items; }
        }

        public void AddItem(string item)
        {
            _items.Add(item);
        }

        public int SelectedItem
        {
            get { return Value; }
            set
            {
                // Setting the index that is already selected changes nothing and raises no
                // notification.
                if (Value != value)
                {
                    Value = value;
                    // Raises the binding notification for SelectedItem and then the change event,
                    // both after Value holds the new index.
                    OnPropertyChanged("SelectedItem");
                    OnChange("SelectedItem");
                }
            }
        }
    }

    /// <summary>
    /// A button in the inspector: Value is its caption, and Trigger raises ChangeEvent with
    /// "Trigger" for the owner to act on.
    /// </summary>
    [Serializable]
    public class ValuePropertyTrigger : ValueProperty<string>
    {
        public ValuePropertyTrigger(string name, string hint, string caption, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
            : this(null, name, hint, caption, visible, enabled, selected, customizedControlType, change)
        {
        }

        public ValuePropertyTrigger(string id, string name, string hint, string caption, bool visible, bool enabled, bool selected,
            string customizedControlType, ChangeEventHandler change)
        {
            ID = id;
            Init(name, hint, caption, visible, enabled, selected, customizedControlType, change);
        }

        /// <summary>
        /// Leaves Value (the caption) untouched. It only raises the change event with "Trigger".
        /// </summary>
        public void Trigger()
        {
            OnChange("Trigger");
        }

        /// <summary>
        /// A trigger holds no setting, so nothing of it is saved.
        /// </summary>
        public override string ValueToText()
        {
            return string.Empty;
        }

        /// <summary>
        /// The empty body keeps a loaded text from replacing the caption.
        /// </summary>
        public override void TextToValue(string text)
        {
        }
    }

    /// <summary>
    /// A block of bytes, saved as base64 text.
    /// </summary>
    [Serializable]
    public class ValuePropertyBinary : ValueProperty<byte[]>
    {
        public override string ValueToText()
        {
            // A null value is saved as empty text. An empty array also gives empty text, so it
            // reads back as null.
            return Value == null ? string.Empty : Convert.ToBase64String(Value);
        }

        public override void TextToValue(string text)
        {
            // Empty or null text gives null. Text that is not valid base64 makes
            // Convert.FromBase64String throw a FormatException.
            Value = string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text);
        }
    }
}
