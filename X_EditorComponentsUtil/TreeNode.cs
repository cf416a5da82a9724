using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// A node of a TreeBuilder tree: its name is the last segment of FullPath, Count counts the
    /// references to the node itself and TotalCount those to the node and everything below it.
    /// A node added to Children gets this node as Parent.
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        public const char PathSeparator = '/';

        public event PropertyChangedEventHandler PropertyChanged;

        private string _name;
        private string _fullPath;
        private string _displayName;
        private int _count;
        private int _totalCount;
        private ObservableCollection<TreeNode> _children;

        public TreeNode()
        {
            Children = new ObservableCollection<TreeNode>();
            _children.CollectionChanged += OnChildrenChanged;
        }

        public TreeNode(string name)
            : this()
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        /// <summary>
        /// Setting the path also names the node after its last segment.
        /// </summary>
        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                _fullPath = value;
                Name = value == null ? null : value.Substring(value.LastIndexOf(PathSeparator) + 1);
                RaisePropertyChanged("FullPath");
            }
        }

        public string DisplayName
        {
            get { return _displayName ?? _name; }
            set { _displayName = value; RaisePropertyChanged("DisplayName"); }
        }

        public int Level { get; set; }

        public int Count
        {
            get { return _count; }
            set { _count = value; RaisePropertyChanged("Count"); }
        }

        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; RaisePropertyChanged("TotalCount"); }
        }

        public TreeNode Parent { get; private set; }

        public ObservableCollection<TreeNode> Children
        {
            get { return _children; }
            set { _children = value; RaisePropertyChanged("Children"); }
        }

        /// <summary>
        /// Takes over the other node's names, counts and level, and a list of its children.
        /// </summary>
        public void CopyFrom(TreeNode other)
        {
            _name = other._name;
            _fullPath = other._fullPath;
            _displayName = other._displayName;
            Level = other.Level;
            _count = other._count;
            _totalCount = other._totalCount;
            Children = new ObservableCollection<TreeNode>(other.Children);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (TreeNode child in e.NewItems)
                    child.Parent = this;
        }
    }
}
