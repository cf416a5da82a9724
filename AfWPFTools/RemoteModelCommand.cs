/*
 * Stands in for a command found by name through CommandRegistry, looking the target up again on
 * every Execute, CanExecute and State access, so the name can be set before the target exists.
 * Each instance is recorded in a static dictionary from name to weak references. This lets the
 * static Refresh methods reach all live instances without keeping them alive, and the finalizer
 * takes the entry out again. Resolving a target marks it, so its later CanExecute and State
 * changes come back here as events. A State set before any name is buffered and applied on the
 * first lookup that finds a StateModelCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;

#nullable enable

namespace Braveren.AppFramework.WPF {
    using ICommand = System.Windows.Input.ICommand;
    public class RemoteModelCommand : ModelCommand, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Pending State value and whether one is waiting; GetRemoteCommand applies and clears it.
        /// </summary>
        private bool _bDelayedStateSet;
        private bool _bDelayedState;

        private string _remoteCommandName;
        /// <summary>
        /// This instance's entry in AllRemoteCommands. The same object is added and removed each
        /// time, so List.Remove finds it by reference.
        /// </summary>
        private System.WeakReference _weakReference;

        public virtual event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Keyed by remote command name; lists stay in the dictionary when emptied. Every access
        /// after the static constructor happens under a lock on the dictionary.
        /// </summary>
        static Dictionary<string, List<System.WeakReference>> AllRemoteCommands;

        public override event EventHandler? CanExecuteChanged;

        static RemoteModelCommand() {
            AllRemoteCommands = new Dictionary<string, List<WeakReference>>();
        }

        /// <summary>
        /// Registers under the empty name until RemoteCommandName is set.
        /// </summary>
        public RemoteModelCommand() {
            _weakReference = new WeakReference(this, false);
            _weakReference.Target = this;

            _remoteCommandName = "";
            lock (AllRemoteCommands) {
                List<WeakReference>? ListOfWeakReferences;
                if (AllRemoteCommands.TryGetValue(_remoteCommandName, out ListOfWeakReferences)) {
                    ListOfWeakReferences!.Add(_weakReference);
                } else {
                    ListOfWeakReferences = new List<WeakReference> { _weakReference };
                    AllRemoteCommands.Add(_remoteCommandName, ListOfWeakReferences);  // Remote command List created
                }
            }

            _bDelayedStateSet = false;
        }

        /// <summary>
        /// Takes this instance's entry out of the list for its current name, so
        /// IsRemoteCommandExists stops counting it.
        /// </summary>
        ~RemoteModelCommand() {
            lock (AllRemoteCommands) {
                List<WeakReference>? ListOfWeakReferences;

                if (AllRemoteCommands.TryGetValue(RemoteCommandName, out ListOfWeakReferences)) {
                    ListOfWeakReferences!.Remove(_weakReference);
                }
            }
        }

        /// <summary>
        /// Stored on the ViewCommand registered for the name, not on this instance, so remote
        /// commands sharing a name share it. With no ViewCommand, the getter returns null and the
        /// setter drops the value but still raises PropertyChanged.
        /// </summary>
        public object? CommandParameter {
            get {
                ViewCommand? vc = CommandRegistry.FindViewCommandToFire(RemoteCommandName);
                if (vc != null) {
                    return vc.Parameter;
                }
                return null;
            }
            set {
                ViewCommand? vc = CommandRegistry.FindViewCommandToFire(RemoteCommandName);
                if (vc != null) {
                    vc.Parameter = value;
                }
                OnPropertyChanged("CommandParameter");
            }
        }

        public bool State {
            // False whenever the target is missing or isn't a StateModelCommand; reading it can
            // also apply a buffered value through GetRemoteCommand.
            get {
                ICommand? ic = GetRemoteCommand();
                if (ic is StateModelCommand) {
                    return (ic as StateModelCommand)!.State;
                }

                return false;
            }
            set {
                // With no name yet, the value is buffered. For example, State = true before a name
                // is set leaves _bDelayedState true; the first lookup that finds a
                // StateModelCommand whose State is false then sets it to true and raises State.
                if (String.IsNullOrEmpty(RemoteCommandName)) {
                    _bDelayedStateSet = true;
                    _bDelayedState = value;
                    return;
                }

                StateModelCommand? smc = GetRemoteCommand() as StateModelCommand;

                // Only a real change is written and announced.
                if (smc != null && smc.State != value) {
                    smc.State = value;
                    OnPropertyChanged("State");
                }
            }
        }

        public string RemoteCommandName {
            get {
                return _remoteCommandName;
            }
            // Moves the weak reference from the old name's list to the new one inside one lock,
            // creating the list the first time a name is used.
            set {
                if (_remoteCommandName != value) {
                    lock (AllRemoteCommands) {
                        List<WeakReference>? ListOfWeakReferences;
                        if (AllRemoteCommands.TryGetValue(_remoteCommandName, out ListOfWeakReferences)) {
                            ListOfWeakReferences!.Remove(_weakReference);
                        }

                        _remoteCommandName = value;

                        if (AllRemoteCommands.TryGetValue(_remoteCommandName, out ListOfWeakReferences)) {
                            ListOfWeakReferences!.Add(_weakReference);
                        } else {
                            AllRemoteCommands[_remoteCommandName] = new List<WeakReference>() { _weakReference };
                        }
                    }

                    OnPropertyChanged("RemoteCommandName");
                }
            }
        }

        protected void OnPropertyChanged(string Propertyname) {
            var pc = PropertyChanged;

            if (pc != null) {
                pc(this, new PropertyChangedEventArgs(Propertyname));
            }
        }

        /// <summary>
        /// Checks the target's CanExecute itself, so a call with an unavailable or unresolved
        /// target does nothing.
        /// </summary>
        public override void Execute(object? Parameter) {
            ICommand? ic = GetRemoteCommand();

            if (ic != null && ic.CanExecute(Parameter)) {
                ic.Execute(Parameter);
            }
        }

        public override bool CanExecute(object? Parameter) {
            ICommand? ic = GetRemoteCommand();

            if (ic == null) {
                return false;
            }

            return ic.CanExecute(Parameter);
        }

        /// <summary>
        /// Raises only this instance's event; base isn't called, so no further remote refresh
        /// starts from here.
        /// </summary>
        public override void OnCanExecuteChanged() {
            var ce = CanExecuteChanged;

            if (ce != null) {
                ce(this, new EventArgs());
            }
        }

        /// <summary>
        /// Marks a found ModelCommand so that its CanExecute changes and, for a StateModelCommand,
        /// its State changes fan out to remote commands. Then it applies a buffered State once and
        /// clears the pending flag.
        /// </summary>
        private ICommand? GetRemoteCommand() {
            ICommand? ic = CommandRegistry.FindCommandToFire(RemoteCommandName);

            if (ic is ModelCommand) {
                (ic as ModelCommand)!.WasUsedAsRemoteCommandTarget = true;
            }

            if (ic is StateModelCommand && _bDelayedStateSet) {
                _bDelayedStateSet = false;

                if ((ic as StateModelCommand)!.State != _bDelayedState) {
                    (ic as StateModelCommand)!.State = _bDelayedState;
                    OnPropertyChanged("State");
                }
            }

            return ic;
        }

        /// <summary>
        /// Notifies every live instance whatever its name; entries whose object was collected are
        /// skipped by IsAlive and the null check.
        /// </summary>
        public static void RefreshRemoteCanExecutes() {
            lock (AllRemoteCommands) {
                foreach (var wrl in AllRemoteCommands.Values) {
                    foreach (WeakReference weakReference in wrl) {
                        if (weakReference.IsAlive) {
                            RemoteModelCommand? rmc = weakReference.Target as RemoteModelCommand;
                            if (rmc != null) {
                                rmc.OnCanExecuteChanged();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts list entries, including ones whose finalizer hasn't run yet, so true means an
        /// entry under this name is still recorded.
        /// </summary>
        public static bool IsRemoteCommandExists(string remoteCommandName) {
            lock (AllRemoteCommands) {
                List<WeakReference>? ListOfWeakReferences;
                if (AllRemoteCommands.TryGetValue(remoteCommandName, out ListOfWeakReferences)) {
                    return ListOfWeakReferences!.Count > 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves each live instance's target and notifies only those pointing at modelCommand.
        /// Each resolution also marks that target and may apply a buffered State.
        /// </summary>
        public static void RefreshRemoteCanExecutes(ModelCommand modelCommand) {
            lock (AllRemoteCommands) {
                foreach (var wrl in AllRemoteCommands.Values) {
                    foreach (WeakReference weakReference in wrl) {
                        if (weakReference.IsAlive) {
                            RemoteModelCommand? rmc = weakReference.Target as RemoteModelCommand;
                            if (rmc != null && rmc.GetRemoteCommand() == modelCommand) {
                                rmc.OnCanExecuteChanged();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Limited to instances registered under this exact name.
        /// </summary>
        public static void RefreshRemoteCommandParameter(string remoteCommandName) {
            lock (AllRemoteCommands) {
                List<WeakReference>? ListOfWeakReferences;
                if (AllRemoteCommands.TryGetValue(remoteCommandName, out ListOfWeakReferences)) {
                    foreach (WeakReference weakReference in ListOfWeakReferences!) {
                        if (weakReference.IsAlive) {
                            RemoteModelCommand? rmc = weakReference.Target as RemoteModelCommand;
                            if (rmc != null) {
                                rmc.OnPropertyChanged("CommandParameter");
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Raises State on every live instance, whatever its target.
        /// </summary>
        public static void RefreshRemoteStates() {
            lock (AllRemoteCommands) {
                foreach (var wrl in AllRemoteCommands.Values) {
                    foreach (WeakReference weakReference in wrl) {
                        if (weakReference.IsAlive) {
                            RemoteModelCommand? rmc = weakReference.Target as RemoteModelCommand;
                            if (rmc != null) {
                                rmc.OnPropertyChanged("State");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same filter as RefreshRemoteCanExecutes(ModelCommand), applied to State.
        /// </summary>
        public static void RefreshRemoteStates(ModelCommand modelCommand) {
            lock (AllRemoteCommands) {
                foreach (var wrl in AllRemoteCommands.Values) {
                    foreach (WeakReference weakReference in wrl) {
                        if (weakReference.IsAlive) {
                            RemoteModelCommand? rmc = weakReference.Target as RemoteModelCommand;
                            if (rmc != null && rmc.GetRemoteCommand() == modelCommand) {
                                rmc.OnPropertyChanged("State");
                            }
                        }
                    }
                }
            }
        }
    }
}
