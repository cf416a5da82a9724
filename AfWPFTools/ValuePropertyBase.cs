using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Braveren.AppFramework
{
    /// <summary>
    /// One named setting or parameter as the inspectors show it: an id, a caption (Name), a hint,
    /// flags for visibility, editability and selection, an optional control type for the
    /// inspector, and a value that is saved and restored as text (ValueToText/TextToValue).
    /// Changes reach bindings through PropertyChanged and owners through ChangeEvent.
    /// </summary>
    [Serializable]
    public abstract class ValuePropertyBase : INotifyPropertyChanged
    {
        public delegate void ChangeEventHandler(ValuePropertyBase sender, string propertyName);

        private string _id;
        private string _name;
        private string _hint;
        private bool _visible = true;
        private bool _enabled = true;
        private bool _selected;
        private string _customizedControlType;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event ChangeEventHandler ChangeEvent;

        /// <summary>
        /// Falls back to the name when no id was given.
        /// </summary>
        public string ID
        {
            get { return _id ?? _name; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value, "Name"); }
        }

        public string Hint
        {
            get { return _hint; }
            set { SetField(ref _hint, value, "Hint"); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { SetField(ref _visible, value, "Visible"); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { SetField(ref _enabled, value, "Enabled"); }
        }

        public bool Selected
        {
            get { return _selected; }
            set { SetField(ref _selected, value, "Selected"); }
        }

        public string CustomizedControlType
        {
            get { return _customizedControlType; }
            set { SetField(ref _customizedControlType, value, "CustomizedControlType"); }
        }

        /// <summary>
        /// The bag this property was added to, or null.
        /// </summary>
        public ValuePropertyBag Parent { get; internal set; }

        private bool _changing;
        private bool _nameVisible = true;
        private string _unit;

        /// <summary>
        /// True while the user is still changing the value (dragging a slider, for example).
        /// </summary>
        public bool Changing
        {
            get { return _changing; }
            set { SetField(ref _changing, value, "Changing"); }
        }

        public bool NameVisible
        {
            get { return _nameVisible; }
            set { SetField(ref _nameVisible, value, "NameVisible"); }
        }

        /// <summary>
        /// The unit shown after the value.
        /// </summary>
        public string Unit
        {
            get { return _unit; }
            set { SetField(ref _unit, value, "Unit"); }
        }

        /// <summary>
        /// Properties with the same lock id (0: none) in one bag can be locked together (see
        /// ValuePropertyBag.CreateLocks).
        /// </summary>
        public int LockID { get; set; }

        public PropertyLocking PropertyLocking { get; internal set; }

        /// <summary>
        /// Converter parameters for the inspector: how the value is shown as text and on its
        /// control.
        /// </summary>
        public object TextConverterParam { get; set; }

        public object ControlConverterParam { get; set; }

        /// <summary>
        /// Takes over the value of another property of the same kind.
        /// </summary>
        public virtual void Assign(ValuePropertyBase other)
        {
            TextToValue(other.ValueToText());
        }

        public abstract string ValueToText();

        public abstract void TextToValue(string text);

        public virtual void ResetValueToDefault()
        {
        }

        /// <summary>
        /// Whether the property holds its default value; one without a value of its own (a bag)
        /// never does.
        /// </summary>
        public virtual bool IsDefault
        {
            get { return false; }
        }

        protected void InitBase(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
        {
            _name = name;
            _hint = hint;
            _visible = visible;
            _enabled = enabled;
            _selected = selected;
            _customizedControlType = customizedControlType;
            if (change != null)
            {
                ChangeEvent += change;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Tells the owners (and, through the bags, the owners of the bags) that the property
        /// changed.
        /// </summary>
        protected void OnChange(string propertyName)
        {
            RaiseChangeEvent(this, propertyName);
        }

        /// <summary>
        /// Tells the owners that a property changed on behalf of another (sender).
        /// </summary>
        protected void OnChange(ValuePropertyBase sender, string propertyName)
        {
            RaiseChangeEvent(sender, propertyName);
        }

        internal void RaiseChangeEvent(ValuePropertyBase sender, string propertyName)
        {
            ChangeEventHandler handler = ChangeEvent;
            if (handler != null)
            {
                handler(sender, propertyName);
            }
        }

        protected void SetField<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
                OnChange(propertyName);
            }
        }
    }

    /// <summary>
    /// The properties of a bag that share a lock id: while IsLocked, a change of one of them is
    /// meant for all of them.
    /// </summary>
    public class PropertyLocking
    {
        public PropertyLocking(ValuePropertyBase[] lockedProperties)
        {
            LockedProperties = lockedProperties;
            IsLocked = true;
        }

        public bool IsLocked { get; set; }

        public ValuePropertyBase[] LockedProperties { get; internal set; }
    }

    /// <summary>
    /// A value property holding a T with a default. Setting an unequal value notifies "Value".
    /// </summary>
    [Serializable]
    public class ValueProperty<T> : ValuePropertyBase
    {
        private T _value;

        public T DefaultValue { get; set; }

        public virtual T Value
        {
            get { return _value; }
            set
            {
                if (!Equal(_value, value))
                {
                    _value = value;
                    OnPropertyChanged("Value");
                    OnChange("Value");
                }
            }
        }

        protected void Init(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
        {
            InitBase(name, hint, visible, enabled, selected, customizedControlType, change);
        }

        protected void Init(string name, string hint, T defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
        {
            InitBase(name, hint, visible, enabled, selected, customizedControlType, change);
            DefaultValue = defaultValue;
            _value = defaultValue;
        }

        protected virtual bool Equal(T value1, T value2)
        {
            return EqualityComparer<T>.Default.Equals(value1, value2);
        }

        /// <summary>
        /// Invariant-culture text of the value; an empty string for null.
        /// </summary>
        public override string ValueToText()
        {
            return Value == null ? string.Empty : Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        public override void TextToValue(string text)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (string.IsNullOrEmpty(text) && type != typeof(string))
            {
                Value = DefaultValue;
            }
            else if (type.IsEnum)
            {
                Value = (T)Enum.Parse(type, text);
            }
            else
            {
                Value = (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
        }

        public override void ResetValueToDefault()
        {
            Value = DefaultValue;
        }

        public override bool IsDefault
        {
            get { return Equal(Value, DefaultValue); }
        }
    }
}
