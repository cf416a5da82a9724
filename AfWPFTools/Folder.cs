/*
 * Models a directory tree for selection, one node per directory, reading child directories from
 * disk only when SubFolders is first read. Each child created there is subscribed to the shared
 * LocalFolders owner's OnFolderPropertyChanged, so the owner hears selection changes anywhere
 * below a root once the parent's children have been loaded. SelectedSubFolders looks only at
 * children already loaded.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;


namespace Braveren.AppFramework.WPF
{
    public class Folder : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private DirectoryInfo _dirInfo;
        private bool _isSelected;
        private List<Folder> _subFolders;
        /// <summary>
        /// The same owner is handed to every child, so all nodes of one tree report to one handler.
        /// </summary>
        private LocalFolders _owner;


        // public interface

        public List<Folder> SubFolders
        {
            get
            {
                // The first read enumerates the disk and caches the list; later reads return that
                // same list, so directories created afterwards never appear. Exceptions from
                // GetDirectories, such as access denied, reach the caller.
                if (_subFolders == null)
                {
                    _subFolders = new List<Folder>();
                    foreach (DirectoryInfo i in _dirInfo.GetDirectories())
                    {
                        Folder f = new Folder(i, _owner);
                        _subFolders.Add(f);
                        f.PropertyChanged += new PropertyChangedEventHandler(_owner.OnFolderPropertyChanged);
                    }
                }
                return _subFolders;
            }
        }

        public List<Folder> SelectedSubFolders
        {
            get
            {
                // Returns null rather than an empty list when SubFolders has never been read, and
                // does not trigger that disk read itself.
                if (_subFolders == null)
                    return null;

                List<Folder> selected = new List<Folder>();
                foreach (Folder f in _subFolders)
                {
                    if (f.IsSelected)
                        selected.Add(f);
                }
                return selected;
            }
        }


        // constructors

        public Folder(DriveInfo d, LocalFolders owner)
        {
            _owner = owner;
            _dirInfo = d.RootDirectory;
        }

        public Folder(DirectoryInfo di, LocalFolders owner)
        {
            _owner = owner;
            _dirInfo = di;
        }

        public string Name
        {
            get { return _dirInfo.Name; }
        }

        public string FullName
        {
            get { return _dirInfo.FullName;  }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notifies on every set, even when the value does not change.
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
    }
}
