using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// What a ChangeRequest of the keyframed parameters list asks for.
    /// </summary>
    public enum KeyframedParametersListChangeRequestType
    {
        Move
    }

    public delegate void KeyframedParametersListChangeRequestHandler(object sender, KeyframedParametersListChangeRequestArgs e);

    /// <summary>
    /// One keyframe of a parameter as the keyframe views show it, or one anchor point of a
    /// keyframe (a point of a motion path): an anchor point is no key of its own (IsKey false)
    /// and lies at the anchor's time.
    /// </summary>
    public class KeyframeListItem : INotifyPropertyChanged
    {
        private readonly Keyframe _key;
        private readonly ParameterPoint? _anchorPoint;
        private readonly string _toolTip;
        private bool _isSelected;

        public KeyframeListItem(Keyframe key)
        {
            _key = key;
        }

        public KeyframeListItem(Keyframe key, string toolTip)
        {
            _key = key;
            _toolTip = toolTip;
        }

        public KeyframeListItem(Keyframe key, ParameterPoint anchorPoint)
        {
            _key = key;
            _anchorPoint = anchorPoint;
        }

        public Keyframe Key { get { return _key; } }

        public string ToolTip { get { return _toolTip; } }

        public bool IsKey { get { return !_anchorPoint.HasValue; } }

        public MTime Time { get { return _anchorPoint.HasValue ? _anchorPoint.Value.Time : _key.key.Time; } }

        /// <summary>
        /// The list the item was added to.
        /// </summary>
        public KeyframeList Parent { get; internal set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The display state of one parameter's keyframe list. The colour is kept boxed, so that the
    /// list can be used where no WPF is loaded.
    /// </summary>
    public class KeyframeListProperties : INotifyPropertyChanged
    {
        private bool _isSelected;
        private object _parameterColor;
        private KeyframeListItem _selectedKeyframe;

        /// <summary>
        /// Whether this parameter's list is the selected one of its KeyframedParametersList.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public System.Windows.Media.Color ParameterColor
        {
            get { return _parameterColor is System.Windows.Media.Color ? (System.Windows.Media.Color)_parameterColor : default(System.Windows.Media.Color); }
            set
            {
                _parameterColor = value;
                OnPropertyChanged("ParameterColor");
            }
        }

        /// <summary>
        /// The first selected item of the list, null when none is selected.
        /// </summary>
        public KeyframeListItem SelectedKeyframe
        {
            get { return _selectedKeyframe; }
            internal set
            {
                if (_selectedKeyframe != value)
                {
                    _selectedKeyframe = value;
                    OnPropertyChanged("SelectedKeyframe");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The keyframes of one effect parameter, ordered by time. Selecting the list makes it the
    /// SelectedKeyframeList of its parent; the items' selection gives SelectedKeyframe.
    /// </summary>
    public class KeyframeList : ObservableCollection<KeyframeListItem>
    {
        private readonly KeyframeListProperties _properties = new KeyframeListProperties();

        public KeyframeList()
        {
            _properties.PropertyChanged += OnPropertiesChanged;
        }

        public int ParameterID { get; set; }

        public KeyframedParametersList Parent { get; set; }

        public KeyframeListProperties Properties { get { return _properties; } }

        /// <summary>
        /// The real key (no anchor point) at exactly pos, or null.
        /// </summary>
        public KeyframeListItem KeyAtPos(MTime pos)
        {
            foreach (KeyframeListItem item in this)
            {
                if (item.IsKey && item.Time == pos)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Inserts the item after every item that does not lie later, so the list stays ordered
        /// by time.
        /// </summary>
        public void InsertAtPos(KeyframeListItem item)
        {
            int index = Count;
            while (index > 0 && this[index - 1].Time > item.Time)
                index--;
            InsertItem(index, item);
        }

        protected override void InsertItem(int index, KeyframeListItem item)
        {
            base.InsertItem(index, item);
            item.Parent = this;
            item.PropertyChanged += OnItemPropertyChanged;
            UpdateSelectedKeyframe();
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= OnItemPropertyChanged;
            base.RemoveItem(index);
            UpdateSelectedKeyframe();
        }

        protected override void ClearItems()
        {
            foreach (KeyframeListItem item in this)
                item.PropertyChanged -= OnItemPropertyChanged;
            base.ClearItems();
            UpdateSelectedKeyframe();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
                UpdateSelectedKeyframe();
        }

        private void UpdateSelectedKeyframe()
        {
            KeyframeListItem selected = null;
            foreach (KeyframeListItem item in this)
            {
                if (item.IsSelected)
                {
                    selected = item;
                    break;
                }
            }
            _properties.SelectedKeyframe = selected;
        }

        private void OnPropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSelected" || Parent == null)
                return;
            if (_properties.IsSelected)
                Parent.Properties.SelectedKeyframeList = this;
            else if (Parent.Properties.SelectedKeyframeList == this)
                Parent.Properties.SelectedKeyframeList = null;
        }
    }
}
