/*
 * Toggle button with a drop-down menu that switches the preview between compositing everything and
 * one remembered solo mode. PreviewCompositingMode is the single point of change: its setter
 * updates the button state and the arrow visibility, then runs CompositeCommand. A button click
 * flips between All and the mode kept in _SelectedSoloMode. The menu items only replace that
 * remembered mode, and apply it at once while the button state is 1.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public partial class EditorPreviewModeCombo : UserControl, INotifyPropertyChanged
    {
        #region Fields

        private ModelCommand _CompositeCommand;
        /// <summary>
        /// Solo mode chosen from the menu, restored when the button leaves the All state.
        /// </summary>
        private SoloContextMode _SelectedSoloMode;
        /// <summary>
        /// Starts at All, which matches the button state 0 set in the constructor.
        /// </summary>
        private SoloContextMode _PreviewCompositingMode = SoloContextMode.All;
        #endregion

        #region interface INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propname));
            }
        }

        #endregion

        #region Constructor

        public EditorPreviewModeCombo()
        {
            InitializeComponent();
            // State 0 stands for All, so the button agrees with the initial
            // _PreviewCompositingMode.
            btn.State = 0;
        }

        #endregion

        #region Properties

        public ModelCommand CompositeCommand
        {
            get { return _CompositeCommand; }
            set
            {
                if (_CompositeCommand != null)
                {
                    _CompositeCommand = null;
                }
                _CompositeCommand = value;
            }
        }

        public SoloContextMode PreviewCompositingMode
        {
            get { return _PreviewCompositingMode; }
            set
            {
                // Setting the same mode again does nothing, so the command is not run a second
                // time.
                if (_PreviewCompositingMode != value)
                {
                    _PreviewCompositingMode = value;
                    btn.State = (_PreviewCompositingMode == SoloContextMode.All) ? 0 : 1;
                    arrow.Visibility = (_PreviewCompositingMode == SoloContextMode.All) ?
                        Visibility.Hidden : Visibility.Visible;

                    // The command is handed the new mode and runs only if it accepts it; with no
                    // command set, only the visuals change.
                    if ((_CompositeCommand != null) && _CompositeCommand.CanExecute(_PreviewCompositingMode))
                        _CompositeCommand.Execute(_PreviewCompositingMode);
                }
            }
        }

        #endregion

        #region Main Control Events

        private void btn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Case 0 applies the remembered solo mode. Case 1 first stores the current mode and
            // then returns to All, so the next case-0 click restores it.
            switch (btn.State)
            {
                case 0:
                    PreviewCompositingMode = _SelectedSoloMode;
                    break;
                case 1:
                    _SelectedSoloMode = PreviewCompositingMode;
                    PreviewCompositingMode = SoloContextMode.All;
                    break;
                default:
                    break;
            }
        }

        #endregion
        #region Dropdown Control Events

        /// <summary>
        /// The four menu handlers differ only in the mode they store.
        /// </summary>
        private void SoloComposite_Click(object sender, RoutedEventArgs e)
        {
            _SelectedSoloMode = SoloContextMode.SourceAndBackground;
            // change preview composite state directly, if is should be enabled in
            // the moment.
            if (btn.State == 1)
                PreviewCompositingMode = _SelectedSoloMode;
        }

        private void Solo_Click(object sender, RoutedEventArgs e)
        {
            _SelectedSoloMode = SoloContextMode.Solo;
            // change preview composite state directly, if is should be enabled in
            // the moment.
            if (btn.State == 1)
                PreviewCompositingMode = _SelectedSoloMode;
        }

        private void TrackComposite_Click(object sender, RoutedEventArgs e)
        {
            _SelectedSoloMode = SoloContextMode.TrackAndBackground;
            // change preview composite state directly, if is should be enabled in
            // the moment.
            if (btn.State == 1)
                PreviewCompositingMode = _SelectedSoloMode;
        }

        private void Track_Click(object sender, RoutedEventArgs e)
        {
            _SelectedSoloMode = SoloContextMode.Track;
            // change preview composite state directly, if is should be enabled in
            // the moment.
            if (btn.State == 1)
                PreviewCompositingMode = _SelectedSoloMode;
        }
        #endregion
        #region Button and Menu Events

        private void arrow_Click(object sender, RoutedEventArgs e)
        {
            // Opening the menu raises cm_Opened, which refreshes the check marks.
            cm.IsOpen = !cm.IsOpen;
        }

        /// <summary>
        /// Updates the ContextMenu for the preview modes when it opens
        /// </summary>
        private void cm_Opened(object sender, RoutedEventArgs e)
        {
            // At most one item is checked, and none while the mode is All.
            SoloComposite.IsChecked = (PreviewCompositingMode == SoloContextMode.SourceAndBackground);
            Solo.IsChecked = (PreviewCompositingMode == SoloContextMode.Solo);
            Track.IsChecked = (PreviewCompositingMode == SoloContextMode.Track);
            TrackComposite.IsChecked = (PreviewCompositingMode == SoloContextMode.TrackAndBackground);

            // Anchors the menu below the toggle button rather than below the arrow that opened it.
            cm.PlacementTarget = btn;
            cm.Placement = PlacementMode.Bottom;
        }

        #endregion
    }
}
