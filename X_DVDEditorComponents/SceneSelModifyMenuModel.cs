/*
 * Holds the choices for changing a scene-selection menu. Three link-handling options act as one
 * choice, starting with existing links kept. Two plain flags, IsAnySelectedItem and IsAnyMarker,
 * sit beside them. Each setter raises PropertyChanged so bound controls stay in step with the
 * model.
 */
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    internal class SceneSelModifyMenuModel : SceneSelCommonModel
    {
        /// <summary>
        /// Starts true while the other two options start false, so a new model has exactly one link
        /// option chosen.
        /// </summary>
        private bool _keepExistingLinks = true;

        /// <summary>
        /// All arguments go straight to SceneSelCommonModel; this class adds no setup of its own.
        /// </summary>
        public SceneSelModifyMenuModel(bool isMenuPartofSceneSelection, MTime defaultOptimalInterval, double frameRate)
            :base (isMenuPartofSceneSelection, defaultOptimalInterval, frameRate)
        {
        }

        public bool KeepExistingLinks
        {
            get { return _keepExistingLinks; }
            // Setting any option clears the other two and notifies all three, so radio-style
            // bindings stay in step. Assigning false changes only this option and leaves the
            // others as they are.
            set 
			{
				_keepExistingLinks = value; 
				if (value)
				{
					_removeOldLinksAndCreateNew = false;
					_removeLinksAndLinkManual = false;
				}

				OnPropertyChanged("KeepExistingLinks");
				OnPropertyChanged("RemoveOldLinksAndCreateNew");
				OnPropertyChanged("RemoveLinksAndLinkManual");
			}
        }

        private bool _removeOldLinksAndCreateNew;
        /// <summary>
        /// Works like KeepExistingLinks: true clears the other two options and all three names are
        /// notified.
        /// </summary>
        public bool RemoveOldLinksAndCreateNew
        {
            get { return _removeOldLinksAndCreateNew; }
            set 
			{
				_removeOldLinksAndCreateNew = value;
				// Assigning false is not blocked, so clearing the one chosen option leaves all
				// three false.
				if (value)
				{
					_keepExistingLinks = false;
					_removeLinksAndLinkManual = false;
				}

				OnPropertyChanged("KeepExistingLinks");
				OnPropertyChanged("RemoveOldLinksAndCreateNew");
				OnPropertyChanged("RemoveLinksAndLinkManual");
			}
        }

        private bool _removeLinksAndLinkManual;
        public bool RemoveLinksAndLinkManual
        {
            get { return _removeLinksAndLinkManual; }
            set 
			{
				_removeLinksAndLinkManual = value;
				if (value)
				{
					_keepExistingLinks = false; 
					_removeOldLinksAndCreateNew = false;
				}

				OnPropertyChanged("KeepExistingLinks");
				OnPropertyChanged("RemoveOldLinksAndCreateNew");
				OnPropertyChanged("RemoveLinksAndLinkManual");
			}
        }

        private bool _isAnySelectedItem;
        public bool IsAnySelectedItem 
        {
            get { return _isAnySelectedItem; }
            // No equality check here, so PropertyChanged fires on every assignment, even an
            // unchanged value.
            set
            {
                _isAnySelectedItem = value; 
                OnPropertyChanged("IsAnySelectedItem");
            }
        }

        private bool _isAnyMarker;
        public bool IsAnyMarker 
        {
            get { return _isAnyMarker; }
            set
            {
                _isAnyMarker = value; 
                OnPropertyChanged("IsAnyMarker");
            } 
        }
    }
}
