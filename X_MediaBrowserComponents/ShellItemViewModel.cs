/*
 * View model for one item in the file explorer. It exposes the wrapped shell item's path and a
 * missing-content flag, which changes only when UpdateIsMissingContent asks a relink model about
 * that path.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF.Shell;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Represents the item to display in the (file) explorer.
    /// </summary>
    public class ShellItemViewModel : INotifyPropertyChanged
    {
        private readonly ShellItem _shellItem;
        private bool _isMissingContent;

        internal ShellItemViewModel(ShellItem shellItem)
        {
            _shellItem = shellItem;
        }

        public string Path
        {
            get { return _shellItem.Path; } 
        }

        public bool IsMissingContent 
        {
            get { return _isMissingContent; } 
        }

        internal void UpdateIsMissingContent(RelinkMissingMediaModel model)
        {
            // The flag is recomputed and PropertyChanged is raised on each call, even when the
            // value has not changed.
            _isMissingContent = model.IsMissingMedia(Path);
            OnPropertyChanged("IsMissingContent");
        }

        #region  INotifyPropertyChanged Members

        private void OnPropertyChanged(string name)
        {
            // Copying the event to a local before the null check means that if a handler is
            // removed between the check and the call, the call does not hit null.
            var tmp = PropertyChanged;
            if (tmp != null)
                tmp(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
