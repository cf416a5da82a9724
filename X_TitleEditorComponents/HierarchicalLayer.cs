using System.Collections.ObjectModel;
using System.ComponentModel;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// A layer of the title as the layer list shows it: the titler object (Id), its name and type,
    /// and its child layers when it is a group.
    /// </summary>
    public class HierarchicalLayer : INotifyPropertyChanged
    {
        private string _name;
        private bool _isVisible = true;

        public HierarchicalLayer(int id, string name, TitlerObjectTypes type, HierarchicalLayer parent)
        {
            Id = id;
            _name = name;
            Type = type;
            Parent = parent;
            Children = new ObservableCollection<HierarchicalLayer>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; private set; }

        public TitlerObjectTypes Type { get; private set; }

        /// <summary>
        /// The group the layer is in; null for a top level layer.
        /// </summary>
        public HierarchicalLayer Parent { get; private set; }

        public ObservableCollection<HierarchicalLayer> Children { get; private set; }

        public bool IsGroup
        {
            get { return Type == TitlerObjectTypes.Group; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged("Name");
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// What a drag of the layer carries: its name, or its id when it has none.
        /// </summary>
        public string Label
        {
            get { return string.IsNullOrEmpty(_name) ? Id.ToString() : _name; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// True when the layer is this one or lies inside it.
        /// </summary>
        public bool Contains(HierarchicalLayer layer)
        {
            for (HierarchicalLayer l = layer; l != null; l = l.Parent)
            {
                if (l == this)
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return Label;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
