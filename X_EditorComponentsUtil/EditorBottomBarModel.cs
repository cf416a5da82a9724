/*
 * Backs the bottom bar of an editor by holding the caption, a flag set that chooses which buttons
 * exist, and the commands those buttons bind to, raising property notifications for the view.
 * Initialize must run after Elements is set, because it builds the Ok, Cancel and Info commands
 * only for the flags present and passes Ok and Cancel through to the owning editor model. The Info
 * command toggles a shared info window and tracks whether it is open in its State, which is reset
 * when that window closes. Caption changes are also pushed to CaptionChanged subscribers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.AggregatorEvents;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public sealed class EditorBottomBarModel : Model, IEditorBottomBarModel
    {
        #region Fields

        /// <summary>
        /// The editor that Ok and Cancel close; it is assigned by Initialize and both command
        /// handlers need it.
        /// </summary>
        private IEditorModel _ownerModel;
        private IPanZoomModel _panZoomModel;
        /// <summary>
        /// Copied from the owner in Initialize; ShowInfoPanel falls back to it when LibraryModel is
        /// not set.
        /// </summary>
        private IModel       _contextNavigationModel;

        private string  _caption = "";
        /// <summary>
        /// Flag set tested by IsExist. Initialize reads it once, so changing it later neither adds
        /// nor removes commands.
        /// </summary>
        private EditorBottomBarElements _elements;

        private StateModelCommand       _okCommand;
        private StateModelCommand       _cancelCommand;
        private StateModelCommand       _infoCommand;
        private StateModelCommand       _rotateLeftCommand;
        private StateModelCommand       _rotateRightCommand;
        private StateModelCommand       _fullScreenCommand;
        private StateModelCommand       _splitCommand;
        private StateModelCommand       _splitVertical2WindowsCommand;
        private StateModelCommand       _splitHorizontal2WindowsCommand;

        /// <summary>
        /// Preferred source for the info window; it is set from outside and raises no property
        /// notification.
        /// </summary>
        private IRichLibraryModel       _libraryModel;

        #endregion Fields

        #region  Methods

        public void Initialize( IEditorModel ownerModel )
        {
            // The field is assigned before the null check, so a null argument still overwrites any
            // earlier owner before the exception is thrown.
            _ownerModel = ownerModel;
            if( _ownerModel == null ) throw new ArgumentNullException("ownerModel","ownerModel cannot be null for initialize method");

            // Each command is created only when its flag is in Elements, and a missing flag leaves
            // the property null. The rotate, full screen and split commands are not created here
            // and stay null unless they are assigned from outside.
            if( IsExist( EditorBottomBarElements.Cancel ) )
                CancelCommand = new StateModelCommand(new ModelCommandExecute(CancelCommandExecute), null);

            if( IsExist( EditorBottomBarElements.Ok ) )
                OkCommand = new StateModelCommand(new ModelCommandExecute(OkCommandExecute), null);

            if( IsExist( EditorBottomBarElements.Info ) )
                InfoCommand = new StateModelCommand(new ModelCommandExecute(InfoCommandExecute), null);

            ContextNavigationModel = ownerModel.ContextNavigationModel;
        }

        /// <summary>
        /// True only when every bit of element is set in Elements; with Elements = Ok | Cancel,
        /// IsExist(Ok) is true and IsExist(Info) is false.
        /// </summary>
        private bool IsExist(EditorBottomBarElements element)
        {
            return (Elements & element) == element;
        }

        private void OkCommandExecute(object parameter)
        {
            // Subscribers receive the current caption before the owner saves and closes, so they
            // see its final value even if it was never reassigned.
            OnCaptionChanged();
            _ownerModel.SaveAndClose( false );
        }

        private void CancelCommandExecute(object parameter)
        {
            _ownerModel.CancelAndClose();
        }

        #endregion Methdos

        #region Properties

        public string Description
        {
            get { return "EditorBottomBarModel"; }
        }

        public IPanZoomModel PanZoomModel
        {
            get { return _panZoomModel; }
            set
            {
                // Notifies only when a different instance is assigned, whereas the Elements,
                // Caption and command setters below notify on every assignment, including the same
                // value.
                if( _panZoomModel != value )
                {
                    _panZoomModel = value;
                    OnPropertyChanged("PanZoomModel");
                }
            }
        }

        public IModel ContextNavigationModel
        {
            get { return _contextNavigationModel; }
            set
            {
                if( _contextNavigationModel != value )
                {
                    _contextNavigationModel = value;
                    OnPropertyChanged("ContextNavigationModel");
                }
            }
        }

        public EditorBottomBarElements Elements
        {
            get { return _elements;}
            set
            {
                _elements = value;
                OnPropertyChanged("Elements");
            }
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                OnPropertyChanged("Caption");
                // Each assignment raises both PropertyChanged and CaptionChanged, even when the
                // text is unchanged.
                OnCaptionChanged();
            }
        }

        public StateModelCommand OkCommand
        {
            get { return _okCommand;}
            set
            {
                _okCommand = value;
                OnPropertyChanged("OkCommand");
            }
        }

        public StateModelCommand CancelCommand
        {
            get { return _cancelCommand;}
            set
            {
                _cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }

        public StateModelCommand InfoCommand
        {
            get { return _infoCommand;}
            set
            {
                _infoCommand = value;
                OnPropertyChanged("InfoCommand");
            }
        }

        public StateModelCommand RotateLeftCommand
        {
            get { return _rotateLeftCommand;}
            set
            {
                _rotateLeftCommand = value;
                OnPropertyChanged("RotateLeftCommand");
            }
        }

        public StateModelCommand RotateRightCommand
        {
            get { return _rotateRightCommand;}
            set
            {
                _rotateRightCommand = value;
                OnPropertyChanged("RotateRightCommand");
            }
        }
        public StateModelCommand FullScreenCommand
        {
            get { return _fullScreenCommand; }
            set
            {
                _fullScreenCommand = value;
                OnPropertyChanged("FullScreenCommand");
            }
        }
        public StateModelCommand SplitCommand
        {
            get { return _splitCommand; }
            set
            {
                _splitCommand = value;
                OnPropertyChanged("SplitCommand");
            }
        }
        public StateModelCommand SplitVertical2WindowsCommand
        {
            get { return _splitVertical2WindowsCommand; }
            set
            {
                _splitVertical2WindowsCommand = value;
                OnPropertyChanged("SplitVertical2WindowsCommand");
            }
        }
        public StateModelCommand SplitHorizontal2WindowsCommand
        {
            get { return _splitHorizontal2WindowsCommand; }
            set
            {
                _splitHorizontal2WindowsCommand = value;
                OnPropertyChanged("SplitHorizontal2WindowsCommand");
            }
        }

        public IRichLibraryModel LibraryModel
        {
            get { return _libraryModel; }
            set { _libraryModel = value; }
        }

        #endregion Properties

        #region CaptionChanged Event

        public event Action<String> CaptionChanged;

        private void OnCaptionChanged()
        {
            // Copying the delegate to a local means a handler removed between the null test and
            // the call cannot turn the invocation into a call on null.
            var CaptionChanged = this.CaptionChanged;
            if (CaptionChanged != null)
                CaptionChanged(Caption);
        }

        #endregion

        #region Deal with Info command

        /// <summary>
        /// Uses the command's State as the open flag: false shows the window and sets it to true,
        /// and true hides the window and sets it to false.
        /// </summary>
        private void InfoCommandExecute(object parameter)
        {
            if (!InfoCommand.State)
            {
                ShowInfoPanel(parameter);
                InfoCommand.State = true;
            }
            else
            {
                HideInfoPanel();
                InfoCommand.State = false;
            }
        }

        private void ShowInfoPanel(object parameter)
        {
            // Uses the inner model of LibraryModel when that is set, otherwise the context
            // navigation model; with neither, nothing is shown, yet the caller still sets State to
            // true.
            IRichLibraryModel rlm = _libraryModel;
            IModel libraryModel = null;
            if (rlm != null)
                libraryModel = rlm.LibraryModel;
            else
                libraryModel = ContextNavigationModel;
            if (libraryModel != null)
            {
                InfoPlayerWindow.EnsureVisible(libraryModel, InfoPlayerMode.Info);
                InfoPlayerWindow infoPlayerWindow = InfoPlayerWindow.EnsureVisible(libraryModel, InfoPlayerMode.Info);
                if (infoPlayerWindow != null)
                {
                    // Removing before adding keeps this model from attaching its Closing handler
                    // twice when repeated shows return the same window.
                    infoPlayerWindow.Closing -= OnInfoPanelWindowClosing;
                    infoPlayerWindow.Closing += OnInfoPanelWindowClosing;

                    // Only a UIElement parameter is used to find an owner window; any other
                    // parameter leaves Owner as it was.
                    if (parameter is UIElement)
                    {
                        Window window = VisualTree.FindAssignableParent((parameter as UIElement), typeof(Window)) as Window;
                        if (window != null)
                        {
                            infoPlayerWindow.Owner = window;
                        }
                    }
                }
            }
        }
        private void HideInfoPanel() {
            InfoPlayerWindow.HideWindow();
        }
        /// <summary>
        /// When the window is closed directly, State is reset so that the next Info click shows the
        /// window again instead of calling HideInfoPanel.
        /// </summary>
        private void OnInfoPanelWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            InfoCommand.State = false;
        }
        #endregion 
    }
}
