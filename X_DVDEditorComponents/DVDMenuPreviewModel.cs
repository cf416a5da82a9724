using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// The preview model for the DVD, tied to the DVDMenuPreviewView.
    /// </summary>
    public class DVDMenuPreviewModel : GenericPreviewModel
    {

        #region Constructor

        /// <summary>
        /// Creates an instance of the DVD Menu Preview Model.
        /// </summary>
        /// <param name="menuOverlayModel">The menu overlay that contains the movie</param>

        public DVDMenuPreviewModel(IMenuOverlayModel menuOverlayModel) : base()
        {
            // The overlay model is fixed at construction; no setter exists, so the preview shows
            // the same overlay for its whole lifetime.
            _menuOverlayModel = menuOverlayModel;
            
            // Menu previews turn off double-click on the player, show a still image during
            // playback and disable mark-in/out editing.
            M_Player.EnableDoubleClick = false;
            M_Player.PlaybackDisplayMode = PlaybackDisplayMode.DisplayImage;
            EnableMarkInOut = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Menu Overlay Model that the preview is displaying.
        /// </summary>
        public IMenuOverlayModel MenuOverlayModel
        {
            get
            {
                return _menuOverlayModel;
            }
        }

        /// <summary>
        /// Determines whether or not the Menu List is Empty.
        /// </summary>
        public bool IsMenuListEmpty
        {
            get
            {
                return _isMenuListEmpty;
            }
            set
            {
                // The event is raised only on a real change, so rebinding the same value does not
                // trigger refreshes.
                if (_isMenuListEmpty != value)
                {
                    _isMenuListEmpty = value;
                    OnPropertyChanged("IsMenuListEmpty");
                }
            }
        }

        /// <summary>
        /// The Color of the Menu.
        /// </summary>
        public System.Windows.Media.Brush MenuColor
        {
            get
            {
                return _menuColor;
            }
            set
            {
                // Brushes are compared by reference, so an equal but separate brush instance still
                // raises the change event.
                if (_menuColor != value)
                {
                    _menuColor = value;
                    OnPropertyChanged("MenuColor");
                }
            }
        }

        /// <summary>
        /// Command to switch to Edit Mode
        /// </summary>
        public ModelCommand EditMenuCommand
        {
            get
            {
                return _editMenuCommand;
            }
            set
            {
                _editMenuCommand = value;
                
                // Unlike the other properties, the event fires even when the same command is
                // assigned again; the new command then updates its can-execute state.
                OnPropertyChanged("EditMenuCommand");

                // Setting null is allowed and skips the can-execute notification; Shutdown relies
                // on this.
                if (_editMenuCommand != null)
                    _editMenuCommand.OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// Command to preview in the Simulator. 
        /// </summary>
        public ModelCommand ShowSimulatorCommand
        {
            get
            {
                return _showSimulatorCommand;
            }
            set
            {
                _showSimulatorCommand = value;

                OnPropertyChanged("ShowSimulatorCommand");

                if (_showSimulatorCommand != null)
                    _showSimulatorCommand.OnCanExecuteChanged();
            }
        }

        #endregion

        #region Public Methods

        public override bool Shutdown()
        {
            // Clearing both commands through their setters sends change notifications, so bound
            // controls let go of the commands before the base shutdown runs.
            EditMenuCommand = null;
            ShowSimulatorCommand = null;
            return base.Shutdown();
        }

        #endregion

        #region Variables
        private IMenuOverlayModel _menuOverlayModel;
        private bool _isMenuListEmpty;
        private Brush _menuColor;
        private ModelCommand _editMenuCommand;
        private ModelCommand _showSimulatorCommand;
        #endregion Variables
    }
}
