/*
 * Connects the model to its SmartControl and moves keyboard focus across the zones listed in the
 * FocusedZone enum. Initialize binds the control to the model, adds key bindings and the drop,
 * double-click, key and focus handlers, and sets localized tooltips; Shutdown removes them. Tab,
 * Loaded, drops and focus arriving from child controls all go through SelectZone, which records
 * _currentFocusedZone. Zones inside the control get logical focus directly, and the three toolbar
 * zones are passed out through ToolBarFocusRequired for a subscriber to focus.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Smart.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Microsoft.Win32;
using System.Linq;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    public class SmartView : View
    {
        #region Private Flds
        protected SmartControl _userControl;
        /// <summary>
        /// Holds the enum's zero value until the first SelectZone call, and after that the last
        /// zone it selected; SelectNextZone counts on from it.
        /// </summary>
        private FocusedZone _currentFocusedZone;
        #endregion

        /// <summary>
        /// Each SelectZone call raises it with false for Preview, Editor and Export, then with true
        /// for one of them when a toolbar zone is chosen.
        /// </summary>
        public event EventHandler<ToolBarFocusRequiredEventArgs> ToolBarFocusRequired;

        /// <summary>
        /// Default ctor
        /// </summary>
        public SmartView()
        {
            _userControl = new SmartControl();            
        }

        public SmartModel SmartModel
        {
            get
            {
                return this.Model as SmartModel;
            }
        }

        public override FrameworkElement UIElement 
        {
            get { return _userControl; }
        }

        public override string ViewName
        {
            get { return "SmartView"; }
        }

        public override void Initialize(MVCInfo info)
        {
            // Model must be a SmartModel, because the command bindings below read its commands
            // through SmartModel without a null check.
            _userControl.DataContext = Model;

            base.Initialize(info);            

            _userControl.Loaded += new RoutedEventHandler(OnSmartControlLoaded);

            //subscribe on all mouse down from TabSelectionControl 
            //that means that one of the selector controls should be focused at least 
            _userControl.AddHandler(TabSelectionControl.TabSelectionControlGotFocusEvent, new RoutedEventHandler(OnTabSelectionControlGotFocus));


            // Delete is bound on the whole media selector, while Ctrl+A is bound on each box
            // separately, so the select-all command that runs belongs to the box holding focus.
            _userControl.mediaSelectorControl.InputBindings.Add(new InputBinding(SmartModel.DeleteMediaCommand, 
                new KeyGesture(System.Windows.Input.Key.Delete)));
            _userControl.mediaSelectorControl.mediaBox.InputBindings.Add(new InputBinding(SmartModel.SelectAllMediaCommand,
                new KeyGesture(System.Windows.Input.Key.A, ModifierKeys.Control)));
            _userControl.mediaSelectorControl.audioBox.InputBindings.Add(new InputBinding(SmartModel.SelectAllAudioCommand,
                new KeyGesture(System.Windows.Input.Key.A, ModifierKeys.Control)));
            // A drop into either box moves the focus zone to the media selector.
            _userControl.mediaSelectorControl.mediaBox.DropManager.Dropped += new DroppedEventHandler(OnDropManager_Dropped);
            _userControl.mediaSelectorControl.audioBox.DropManager.Dropped += new DroppedEventHandler(OnDropManager_Dropped);
            _userControl.mediaSelectorControl.MediaSourceDoubleClicked += new RoutedEventHandler(OnMediaSourceDoubleClick);

            _userControl.KeyDown += new KeyEventHandler(OnKeyDown);

            
            _userControl.mediaSelectorControl.audioBox.ToolTipCaption = Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.AudioBox.ToolTipCaption"); ;
            _userControl.mediaSelectorControl.audioBox.ToolTipContent = Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.AudioBox.ToolTipContent");

            // A model of neither kind leaves the media box tooltip unchanged; a model of both
            // kinds gets the slide text.
            if (Model is ISlideSmartModel)
            {
                _userControl.mediaSelectorControl.mediaBox.ToolTipCaption = Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Slide.MediaBox.ToolTipCaption"); ;
                _userControl.mediaSelectorControl.mediaBox.ToolTipContent = Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Slide.MediaBox.ToolTipContent");
            }
            else if(Model is IMovieSmartModel)
            {
                _userControl.mediaSelectorControl.mediaBox.ToolTipCaption = Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Movie.MediaBox.ToolTipCaption"); ;
                _userControl.mediaSelectorControl.mediaBox.ToolTipContent = Braveren.LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Movie.MediaBox.ToolTipContent");
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();

            // The handlers are removed with new delegate instances; delegate equality compares
            // target and method, so these match the ones added in Initialize.
            _userControl.KeyDown -= new KeyEventHandler(OnKeyDown);
            _userControl.mediaSelectorControl.MediaSourceDoubleClicked -= new RoutedEventHandler(OnMediaSourceDoubleClick);
            _userControl.mediaSelectorControl.mediaBox.DropManager.Dropped -= new DroppedEventHandler(OnDropManager_Dropped);
            _userControl.mediaSelectorControl.audioBox.DropManager.Dropped -= new DroppedEventHandler(OnDropManager_Dropped);
            _userControl.Loaded -= new RoutedEventHandler(OnSmartControlLoaded);
            _userControl.RemoveHandler(TabSelectionControl.TabSelectionControlGotFocusEvent, new RoutedEventHandler(OnTabSelectionControlGotFocus));

            _userControl.InputBindings.Clear();
            _userControl.CommandBindings.Clear();

            _userControl.DataContext = null;
        }

        public void ReturnFocusToSmartControl()
        {
            // Puts focus on the control, then moves one zone forward from the recorded one, the
            // same step Tab takes.
            System.Windows.Input.Keyboard.Focus(_userControl);
            SelectNextZone();
        }

        public void FocusSmartControlZone(FocusedZone focusedZone)
        {
            System.Windows.Input.Keyboard.Focus(_userControl);
            SelectZone(focusedZone);
        }

        #region Handlers

        private void OnDropManager_Dropped(object sender, DropEventArgs e)
        {
            SelectZone(FocusedZone.MediaSelector);
        }

        private void OnMediaSourceDoubleClick(object sender, RoutedEventArgs e)
        {
            MediaSourceDoubleClickedEventArgs eArgs = e as MediaSourceDoubleClickedEventArgs;

            // Only the derived event args say which selector was clicked, so plain routed args are
            // ignored. TryToEditMediaSource gets true for audio and false for media.
            if (eArgs == null) return;
            
            if (eArgs.SelectorType == MediaSelectorType.Media)
            { 
                SmartModel.TryToEditMediaSource(false);
            }
            else if(eArgs.SelectorType == MediaSelectorType.Audio)
            {
                SmartModel.TryToEditMediaSource(true);
            }
        }

        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Modifiers are not checked, so Shift+Tab also moves forward. Marking the key handled
            // stops WPF's own Tab navigation.
            if (e.Key == System.Windows.Input.Key.Tab)
            {
                SelectNextZone();
                e.Handled = true;
            }

            if (e.Key == System.Windows.Input.Key.Up ||
                e.Key == System.Windows.Input.Key.Down ||
                e.Key == System.Windows.Input.Key.Left ||
                e.Key == System.Windows.Input.Key.Right)
            {
                // Handlers further up the tree that skip handled events no longer see arrow keys.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when the user control is loaded. Selects first zone e.g. media selector when we load the control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSmartControlLoaded(object sender, RoutedEventArgs e)
        {
            // Enum.GetValues sorts by numeric value, so this is the lowest zone; zone 0 passes
            // SelectZone's guard even when it is already current.
            SelectZone((FocusedZone)Enum.GetValues(typeof(FocusedZone)).GetValue(0));      
        }

        /// <summary>
        /// Static, so one lock is shared by every SmartView. Monitor locks are re-entrant on the
        /// same thread, which lets OnTabSelectionControlGotFocus call SelectZone while holding it.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Selects next zone. if we are at the end selects first zone.
        /// </summary>
        private void SelectNextZone()
        {
            // Zone values are treated as consecutive integers from 0. Example: with 7 zones and
            // current zone 6, temp is 7, which is past 6, so the result wraps to the first zone.
            int zonesCount = Enum.GetValues(typeof(FocusedZone)).Length;
            FocusedZone firstZone = (FocusedZone)Enum.GetValues(typeof(FocusedZone)).GetValue(0);
            FocusedZone lastZone = (FocusedZone)Enum.GetValues(typeof(FocusedZone)).GetValue(zonesCount - 1);

            FocusedZone resZone = firstZone; //by default - the whole list

            int temp = (int)_currentFocusedZone + 1;
            if (temp <= zonesCount - 1)
            {
                resZone = (FocusedZone)temp;
            }
            else
            {
                resZone = firstZone;
            }

            // When no transformation is possible, any of the three toolbar button zones is
            // replaced by ThemeSettings.
            if (!SmartModel.IsTransformationPossible)
            {
                if (resZone == FocusedZone.PreviewButton
                    || resZone == FocusedZone.EditButton
                    || resZone == FocusedZone.ExportButton)
                {
                    resZone = FocusedZone.ThemeSettings;
                }
            }

            SelectZone(resZone);
        }

        /// <summary>
        /// Selects zone. Set 'Focus' and 'Focused' flags
        /// For zone Tool Bar buttons sends the Request event
        /// Uses _lock protection
        /// </summary>
        /// <param name="focusedZone">Passed focused zone</param>
        private void SelectZone(FocusedZone focusedZone)
        {
            lock (_lock)
            {
                // Selecting the current zone again does nothing, except for zone 0, which is
                // always handled again.
                if (_currentFocusedZone == focusedZone && (int)focusedZone != 0) return;

                // All three toolbar requests are cleared first, so at most one is left focused
                // after the switch.
                FireToolBarFocusRequired(OutAction.Preview, false);
                FireToolBarFocusRequired(OutAction.Editor, false);
                FireToolBarFocusRequired(OutAction.Export, false);

                switch (focusedZone)
                {
                    case FocusedZone.MediaSelector:
                        // Keyboard focus moves into the media box only when coming from a zone
                        // other than 0; coming from zone 0, including the start state, only
                        // logical focus is set.
                        if ((int)_currentFocusedZone != 0)
                        {
                            Keyboard.Focus(_userControl.mediaSelectorControl.mediaBox);
                        }
                        System.Windows.Input.FocusManager.SetFocusedElement(System.Windows.Input.FocusManager.GetFocusScope(_userControl), _userControl.mediaSelectorControl);
                        break;
                    case FocusedZone.PreviewButton: FireToolBarFocusRequired(OutAction.Preview, true); break;
                    case FocusedZone.EditButton: FireToolBarFocusRequired(OutAction.Editor, true); break;
                    case FocusedZone.ExportButton: FireToolBarFocusRequired(OutAction.Export, true); break;
                    case FocusedZone.ThemeSettings:
                        System.Windows.Input.FocusManager.SetFocusedElement(System.Windows.Input.FocusManager.GetFocusScope(_userControl), _userControl.settingsControl);
                        break;
                    case FocusedZone.VideoSettings:
                        System.Windows.Input.FocusManager.SetFocusedElement(System.Windows.Input.FocusManager.GetFocusScope(_userControl),
                            _userControl.videoSettingsButton);
                        break;
                    case FocusedZone.ClearButton:
                        System.Windows.Input.FocusManager.SetFocusedElement(System.Windows.Input.FocusManager.GetFocusScope(_userControl),
                            _userControl.clearButton);
                        break;
                }

                // Zones the switch does not handle are recorded too, so they still clear the
                // toolbar requests and become the base for the next Tab.
                _currentFocusedZone = focusedZone;
            }
        }

        private void FireToolBarFocusRequired(OutAction outAction, bool isFocusRequired)
        {
            if (ToolBarFocusRequired != null)
            {
                ToolBarFocusRequired(this, new ToolBarFocusRequiredEventArgs(outAction, isFocusRequired));
            }
        }
        
        #endregion

        #region OnTabSelectionControlGotFocus

        private void OnTabSelectionControlGotFocus(object sender, RoutedEventArgs e)
        {
            lock (_lock)
            {
                // Maps the type of the child that raised the event to its zone; a theme selector
                // leaves the zone unchanged, and other sources are ignored.
                if(e.OriginalSource is ThemeSelectorControl)
                {
                }
                else if(e.OriginalSource is MediaSelectorControl)
                {
                    SelectZone(FocusedZone.MediaSelector);
                }
                else if (e.OriginalSource is SettingsControl)
                {
                    SelectZone(FocusedZone.ThemeSettings);
                }
                else if (e.OriginalSource is VideoSettingsButton)
                {
                    SelectZone(FocusedZone.VideoSettings);
                }
                else if (e.OriginalSource is ClearProjectButton)
                {
                    SelectZone(FocusedZone.ClearButton);
                }
            }
        }

        #endregion
    }
}
