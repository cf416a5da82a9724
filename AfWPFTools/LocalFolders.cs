/*
 * Builds the roots of the folder tree, one per fixed drive that is ready when the object is
 * constructed, and keeps a flat list of the full paths of selected folders. Every Folder forwards
 * its PropertyChanged here, where the list is updated and SelectedFolders is announced.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;


namespace Braveren.AppFramework.WPF
{
    public class LocalFolders : INotifyPropertyChanged
    {
        private List<Folder> _roots;
        private ObservableCollection<string> _selectedFolders;

        public event PropertyChangedEventHandler PropertyChanged;

        public LocalFolders()
        {
            _roots = new List<Folder>();
            _selectedFolders = new ObservableCollection<string>();
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                // Removable, network and not-ready drives are skipped; drives are read only once,
                // here.
                if (d.DriveType == DriveType.Fixed && d.IsReady)
                {
                    Folder f = new Folder(d, this);
                    _roots.Add(f);
                    f.PropertyChanged += new PropertyChangedEventHandler(OnFolderPropertyChanged);
                }
            }
        }

        public void OnFolderPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Folder f = sender as Folder;
            if (args.PropertyName == "IsSelected")
            {
                // Each true notification adds the path, so a repeated true adds it a second time;
                // a false removes one matching entry, or nothing if none is present.
                if (f.IsSelected)
                    _selectedFolders.Add(f.FullName);
                else
                    _selectedFolders.Remove(f.FullName);
            }

            // Raised after any property change of any folder, not only IsSelected.
            NotifyPropertyChanged("SelectedFolders");
        }

        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public ObservableCollection<string> SelectedFolders
        {
            get { return _selectedFolders; }
        }


        public List<Folder> RootFolders
        {
            get { return _roots;  }
        }
    }
}
