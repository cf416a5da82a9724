/*
 * Holds the editable state behind a keyboard shortcut settings panel. It copies the published
 * commands of the registry's user settings into CommandsList, lets the user pick a command,
 * capture a key combination from key events, see which listed commands already use it, and add,
 * remove or reset gestures on those copies. Edits stay on the copies until ApplyChanges writes
 * each copy's gestures back onto the source commands, calls CommandRegistry.Update, saves the
 * settings and rebuilds everything through Reset. CancelChanges only rebuilds from the source. The
 * constructor's Reset runs with no source, so the list stays empty until UpdateFromSettings reads
 * the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.Collections.ObjectModel;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Desktop.Control_Panel {
    class KeyboardControlPanelModel : Model, IKeyboardControlPanelModel, IApplyCancel {
        /// <summary>
        /// If a handler is attached and returns false, ApplyChanges stops before touching any
        /// source command; with several handlers only the last one's return value counts.
        /// </summary>
        public event Func<bool> OnApplyChanges;
        public event Func<bool> OnCancelChanges;

        public KeyboardControlPanelModel() {
            _modifyNewGestureCommand = new ModelCommand(new ModelCommandExecute(ExecuteModifyNewGesture), new ModelCommandCanExecute(CanExecuteModifyNewGesture));
            _assignGestureCommand = new ModelCommand(new ModelCommandExecute(ExecuteAssignGesture), new ModelCommandCanExecute(CanExecuteAssignGesture));
            _removeSelectedGestureCommand = new ModelCommand(new ModelCommandExecute(ExecuteRemoveSelectedGesture), new ModelCommandCanExecute(CanExecuteRemoveSelectedGesture));
            _resetSelectedCommandCommand = new ModelCommand(new ModelCommandExecute(ExecuteResetSelectedCommand), new ModelCommandCanExecute(CanExecuteResetSelectedCommand));
            _resetAllCommandsCommand = new ModelCommand(new ModelCommandExecute(ExecuteResetAllCommands), new ModelCommandCanExecute(CanExecuteResetAllCommands));
            Reset();
        }

        public bool HasChanges {
            get { return _hasChanges; }
            set {
                if (_hasChanges != value) {
                    _hasChanges = value;
                    OnPropertyChanged("HasChanges");
                }
            }
        } private bool _hasChanges;

        /// <summary>
        /// The registry list that CommandsList was copied from; ApplyChanges writes into it and
        /// Reset copies from it again.
        /// </summary>
        IList<ViewCommand> _commandsSource;

        /// <summary>
        /// Working copies, one per distinct Area and DisplayName pair among the published commands;
        /// every edit in the panel lands here first.
        /// </summary>
        public ObservableCollection<ViewCommand> CommandsList { get; set; }

        public ViewCommand SelectedCommand {
            get { return _selectedCommand; }
            set {
                if (_selectedCommand != value) {
                    _selectedCommand = value;
                    OnPropertyChanged("SelectedCommand");
                    OnSelectedCommandChanged();
                }
            }
        } private ViewCommand _selectedCommand;

        public bool SelectedCommandHasGestures {
            // False both when no gesture list is set and when it is empty.
            get { return (_selectedCommandGestures != null) && (_selectedCommandGestures.Count > 0); }
        }

        public IList<ContextGesture> SelectedCommandGestures {
            get { return _selectedCommandGestures; }
            set {
                // There is no equality check, so every assignment raises both notifications; an
                // empty or null list leaves SelectedGesture as it was.
                _selectedCommandGestures = value;
                OnPropertyChanged("SelectedCommandGestures");
                OnPropertyChanged("SelectedCommandHasGestures");
                if ((_selectedCommandGestures != null) && (_selectedCommandGestures.Count > 0)) {
                    SelectedGesture = _selectedCommandGestures[0];
                }
            }
        } private IList<ContextGesture> _selectedCommandGestures;

        public ContextGesture SelectedGesture {
            get { return _selectedGesture; }
            set {
                if (_selectedGesture != value) {
                    _selectedGesture = value;
                    OnPropertyChanged("SelectedGesture");
                    _removeSelectedGestureCommand.OnCanExecuteChanged();
                }
            }
        } private ContextGesture _selectedGesture;

        public bool IsNewGestureEmpty {
            // True for a null gesture or for one with neither a key nor a modifier.
            get { return (NewGesture == null) || ((NewGesture.Key == Key.None) && (NewGesture.Modifiers == ModifierKeys.None)); }
        }

        public ContextGesture NewGesture {
            get { return _newGesture; }
            set {
                if (_newGesture != value) {
                    _newGesture = value;
                    OnPropertyChanged("NewGesture");
                    // Conflicts are recomputed on every new capture; when there are none,
                    // SelectedConflictingCommand keeps its previous value.
                    ConflictingCommands = GetConflictingCommands(value);
                    if (ConflictingCommands.Count > 0) {
                        SelectedConflictingCommand = ConflictingCommands[0];
                    }
                    // Assign depends on IsNewGestureEmpty, so its enabled state must be queried
                    // again.
                    _assignGestureCommand.OnCanExecuteChanged();
                }
            }
        } private ContextGesture _newGesture;

        public bool HasConflictingCommands {
            get { return (_conflictingCommands != null) && (_conflictingCommands.Count > 0); }
        }

        public IList<ViewCommand> ConflictingCommands {
            get { return _conflictingCommands; }
            set {
                _conflictingCommands = value;
                OnPropertyChanged("ConflictingCommands");
                OnPropertyChanged("HasConflictingCommands");
            }
        } private IList<ViewCommand> _conflictingCommands;

        public ViewCommand SelectedConflictingCommand {
            get { return _selectedConflictingCommand; }
            set {
                if (_selectedConflictingCommand != value) {
                    _selectedConflictingCommand = value;
                    OnPropertyChanged("SelectedConflictingCommand");
                }
            }
        } private ViewCommand _selectedConflictingCommand;

        #region Internals

        /// <summary>
        /// A new collection is created on each call, so the "CommandsList" notification at the end
        /// is what makes bindings pick it up. Unpublished commands are skipped and a null source
        /// gives an empty list. When two published commands share Area and DisplayName, only the
        /// first gets a copy and keeps its gestures. Each gesture is copied field by field into a
        /// new ContextGesture, so editing a copy never changes the source until ApplyChanges.
        /// </summary>
        void SetCommandsSource(IList<ViewCommand> commandsSource) {
            CommandsList = new ObservableCollection<ViewCommand>();
            _commandsSource = commandsSource;
            if (_commandsSource != null) {
                foreach (var cmd in commandsSource) {
                    if (cmd.IsPublished) {
                        // check if this command is already on a list. Such condition
                        // usually happens on registring new commands with the existing context
                        var command = CommandsList
                            .Where(x => (x.Area == cmd.Area) &&
                                        (x.DisplayName == cmd.DisplayName))
                            .FirstOrDefault();

                        if (command == null) {
                            // create new command and register view command with it
                            var newCommand = new ViewCommand() {
                                Name = cmd.Name,
                                DisplayName = cmd.DisplayName,
                                Area = cmd.Area,
                                Description = cmd.Description,
                            };

                            foreach (var gesture in cmd.ContextGestures) {
                                var newGesture = new ContextGesture() {
                                    Context = gesture.Context,
                                    Key = gesture.Key,
                                    Modifiers = gesture.Modifiers,
                                    ProcessRepeat = gesture.ProcessRepeat,
                                };
                                newCommand.ContextGestures.Add(newGesture);
                            }

                            CommandsList.Add(newCommand);
                        }
                    }
                }
            }
            OnPropertyChanged("CommandsList");
        }

        /// <summary>
        /// Also called after edits, because assign, remove and reset change the selected command's
        /// gesture collection in place and the displayed list and command states must be rebuilt
        /// from it.
        /// </summary>
        void OnSelectedCommandChanged() {
            // update gestures
            UpdateSelectedCommandGestures();
            // update commands
            _assignGestureCommand.OnCanExecuteChanged();
            _modifyNewGestureCommand.OnCanExecuteChanged();
            _resetSelectedCommandCommand.OnCanExecuteChanged();
            _resetAllCommandsCommand.OnCanExecuteChanged();
        }

        /// <summary>
        /// Keeps one gesture per key and modifier pair, the first one met, and ignores the context.
        /// Example: Ctrl+S in context A, Ctrl+S in context B and F5 give the list Ctrl+S (A), F5. A
        /// null command gives an empty list.
        /// </summary>
        IList<ContextGesture> GetCommandDistinctGestures(ViewCommand command) {
            IList<ContextGesture> gestures = new List<ContextGesture>();

            if (command != null) {
                foreach (ContextGesture gesture in command.ContextGestures) {
                    if (gestures.Count(x => (x.Key == gesture.Key) && (x.Modifiers == gesture.Modifiers)) == 0) {
                        gestures.Add(gesture);
                    }
                }
            }

            return gestures;
        }

        void UpdateSelectedCommandGestures() {
            SelectedCommandGestures = GetCommandDistinctGestures(_selectedCommand);
        }

        /// <summary>
        /// Any command in CommandsList with at least one gesture of the same key and modifiers
        /// counts, in whatever context, including the selected command itself; the break adds each
        /// command at most once. A null gesture gives an empty list.
        /// </summary>
        IList<ViewCommand> GetConflictingCommands(ContextGesture gesture) {
            IList<ViewCommand> commands = new List<ViewCommand>();
            if (gesture == null) {
                return commands;
            }

            foreach (var viewCommand in CommandsList) {
                foreach (var ctxGesture in viewCommand.ContextGestures) {
                    if ((ctxGesture.Key == gesture.Key) &&
                        (ctxGesture.Modifiers == gesture.Modifiers)) {
                        commands.Add(viewCommand);
                        break;
                    }
                }
            }
            return commands;
        }

        #endregion
        #region ModifyNewGestureCommand

        public ICommand ModifyNewGestureCommand {
            get { return _modifyNewGestureCommand; }
        }

        readonly ModelCommand _modifyNewGestureCommand;
        /// <summary>
        /// Does nothing unless the parameter casts to an EventCommandParameter carrying
        /// KeyEventArgs. The event is marked handled before any early return, so the pressed keys
        /// do not reach other handlers while they are being captured.
        /// </summary>
        void ExecuteModifyNewGesture(object parameter) {
            EventCommandParameter<object, KeyEventArgs> eventParameter = EventCommandParameter<object, KeyEventArgs>.Cast(parameter);
            if (eventParameter != null) {
                KeyEventArgs eventArgs = eventParameter.EventArgs;
                eventArgs.Handled = true;

                // avoid empty events caused by usual OS key delay
                if (eventArgs.IsRepeat) {
                    return;
                }

                // compile modifiers
                ModifierKeys modifier = ModifierKeys.None;
                // Modifiers come from the live state of both the left and right keys, so either
                // side of Alt, Ctrl or Shift counts.
                if (((eventArgs.KeyboardDevice.GetKeyStates(Key.LeftAlt) & KeyStates.Down) == KeyStates.Down) ||
                    ((eventArgs.KeyboardDevice.GetKeyStates(Key.RightAlt) & KeyStates.Down) == KeyStates.Down)) {
                    modifier |= ModifierKeys.Alt;
                }

                if (((eventArgs.KeyboardDevice.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down) ||
                    ((eventArgs.KeyboardDevice.GetKeyStates(Key.RightCtrl) & KeyStates.Down) == KeyStates.Down)) {
                    modifier |= ModifierKeys.Control;
                }

                if (((eventArgs.KeyboardDevice.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down) ||
                    ((eventArgs.KeyboardDevice.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)) {
                    modifier |= ModifierKeys.Shift;
                }

                // get actual key
                var key = (eventArgs.Key == Key.System) ? eventArgs.SystemKey : eventArgs.Key;

                // A press of Alt or Ctrl alone leaves the previous capture in place; Delete is
                // also rejected here, so it can never become a gesture key.
                if ((key == Key.LeftAlt) ||
                    (key == Key.RightAlt) ||
                    (key == Key.LeftCtrl) ||
                    (key == Key.RightCtrl) ||
                    (key == Key.Delete)) {
                    return;
                }

                // The context stays null here; ExecuteAssignGesture sets it to an empty string
                // when the gesture is stored.
                NewGesture = new ContextGesture(null, key, modifier);
            }
        }

        bool CanExecuteModifyNewGesture(object parameter) {
            return SelectedCommand != null;
        }

        #endregion
        #region AssignGestureCommand

        public ICommand AssignGestureCommand {
            get { return _assignGestureCommand; }
        }

        readonly ModelCommand _assignGestureCommand;
        /// <summary>
        /// Inserting at index 0 makes the new gesture the first one GetCommandDistinctGestures
        /// sees, so after the refresh it is shown and selected even when an older gesture with the
        /// same keys remains. The instance itself is stored, and NewGesture is then replaced with a
        /// fresh object, which also clears the capture and its conflict list.
        /// </summary>
        void ExecuteAssignGesture(object parameter) {
            NewGesture.Context = "";
            SelectedCommand.ContextGestures.Insert(0, NewGesture);
            // We need to clean up all internal lists and sift parameters
            OnSelectedCommandChanged();
            NewGesture = new ContextGesture();
            // Update Changes
            HasChanges = true;
        }

        bool CanExecuteAssignGesture(object parameter) {
            return (SelectedCommand != null) && !IsNewGestureEmpty;
        }

        #endregion
        #region RemoveSelectedGestureCommand

        public ICommand RemoveSelectedGestureCommand {
            get { return _removeSelectedGestureCommand; }
        }

        readonly ModelCommand _removeSelectedGestureCommand;
        /// <summary>
        /// Removes every gesture of the selected command with the selected key and modifiers, in
        /// whatever context, because the displayed list shows only one entry per pair. Matches are
        /// collected first since the collection cannot be changed while foreach enumerates it.
        /// Nothing is refreshed and HasChanges is untouched when nothing matched.
        /// </summary>
        void ExecuteRemoveSelectedGesture(object parameter) {
            IList<ContextGesture> removeGestures = new List<ContextGesture>();

            foreach (ContextGesture gesture in SelectedCommand.ContextGestures) {
                if ((gesture.Key == SelectedGesture.Key) && (gesture.Modifiers == SelectedGesture.Modifiers)) {
                    removeGestures.Add(gesture);
                }
            }

            foreach (ContextGesture gesture in removeGestures) {
                SelectedCommand.ContextGestures.Remove(gesture);
            }

            if (removeGestures.Count > 0) {
                OnSelectedCommandChanged();
                HasChanges = true;
            }
        }

        bool CanExecuteRemoveSelectedGesture(object parameter) {
            return (SelectedCommand != null) && (SelectedGesture != null);
        }

        #endregion
        #region ResetSelectedCommandCommand

        public ICommand ResetSelectedCommandCommand {
            get { return _resetSelectedCommandCommand; }
        }

        readonly ModelCommand _resetSelectedCommandCommand;
        /// <summary>
        /// HasChanges is set only when the registry reports that it changed something, but the
        /// gesture list and command states are refreshed either way.
        /// </summary>
        void ExecuteResetSelectedCommand(object parameter) {
            if (CommandRegistry.ResetCommandGestures(SelectedCommand)) {
                HasChanges = true;
            }
            OnSelectedCommandChanged();
        }

        bool CanExecuteResetSelectedCommand(object parameter) {
            // Enabled only while the registry reports that the selected command's gestures differ
            // from its defaults.
            return ((SelectedCommand != null) && (!CommandRegistry.IsCommandHasDefaultGestures(SelectedCommand)));
        }

        #endregion
        #region ResetAllCommandsCommand

        public ICommand ResetAllCommandsCommand {
            get { return _resetAllCommandsCommand; }
        }

        readonly ModelCommand _resetAllCommandsCommand;
        /// <summary>
        /// Resets each working copy and sets HasChanges if any reset reported a change; the refresh
        /// also runs when nothing is selected.
        /// </summary>
        void ExecuteResetAllCommands(object parameter) {
            foreach (ViewCommand command in CommandsList) {
                if (CommandRegistry.ResetCommandGestures(command)) {
                    HasChanges = true;
                }
            }

            OnSelectedCommandChanged();
        }

        /// <summary>
        /// Asks the registry about every command on each CanExecute query and enables the action as
        /// soon as one differs from its defaults.
        /// </summary>
        bool CanExecuteResetAllCommands(object parameter) {
            foreach (ViewCommand command in CommandsList) {
                if (!CommandRegistry.IsCommandHasDefaultGestures(command)) {
                    return true;
                }
            }
            return false;
        }

        #endregion
        #region public InspectorModel's facility members

        public void UpdateFromSettings() {
            ReadSettings();
        }

        /// <summary>
        /// A list stored under "ControlPanel" with this type's full name replaces
        /// CommandRegistry.UserSettings only when one is found; otherwise the current registry list
        /// is copied. Without a settings service nothing changes.
        /// </summary>
        void ReadSettings() {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null) {
                var viewCommands = settings.ReadObjectBin<ViewCommandList>("ControlPanel", GetType().FullName, null);
                if (viewCommands != null) {
                    CommandRegistry.UserSettings = viewCommands;
                }

                SetCommandsSource(CommandRegistry.UserSettings);
            }
        }

        /// <summary>
        /// False when no settings service is available, otherwise whatever the write returns.
        /// </summary>
        bool WriteSettings() {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings == null) {
                return false;
            }

            return settings.WriteObjectBin("ControlPanel", GetType().FullName, CommandRegistry.UserSettings);
        }

        /// <summary>
        /// The list is rebuilt first so selections never point at stale copies; assigning
        /// NewGesture then recomputes conflicts against the new list. It copies the current source
        /// again and does not read the settings again.
        /// </summary>
        void Reset() {
            SetCommandsSource(_commandsSource);
            SelectedCommand = null;
            SelectedCommandGestures = new List<ContextGesture>();
            SelectedGesture = null;
            ConflictingCommands = new List<ViewCommand>();
            SelectedConflictingCommand = null;
            NewGesture = new ContextGesture();
            HasChanges = false;
        }

        /// <summary>
        /// The result reflects only the settings write; Reset runs whether or not the write
        /// succeeded.
        /// </summary>
        public bool ApplyChanges() {
            if ((OnApplyChanges != null) && (!OnApplyChanges())) {
                return false;
            }

            // set new original commands
            foreach (var cmd in _commandsSource) {
                if (cmd.IsPublished) {
                    var viewCommands = CommandsList
                        .Where(x => (x.Area == cmd.Area) &&
                                    (x.DisplayName == cmd.DisplayName));

                    // Relies on CommandsList having been built from this same source, so each
                    // published command has a copy with its Area and DisplayName; source commands
                    // sharing that pair all receive the gestures of one copy. The gesture objects
                    // themselves are moved, not copied, and the next Reset makes fresh copies of
                    // them.
                    var command = viewCommands.First();
                    cmd.ContextGestures.Clear();
                    foreach (var gesture in command.ContextGestures) {
                        cmd.ContextGestures.Add(gesture);
                    }
                }
            }

            // update registry commands
            CommandRegistry.Update();
            
            // save new commands as user settings and reload
            var result = WriteSettings();

            Reset();

            return result;
        }

        public bool CancelChanges() {
            Reset();

            // Always succeeds; edits are dropped by copying the source again.
            return true;
        }
        #endregion
    }
}
