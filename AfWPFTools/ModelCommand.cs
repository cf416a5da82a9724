/*
 * Wraps an execute delegate and an optional can-execute predicate as a WPF ICommand for model
 * operations. Once a RemoteModelCommand has resolved to this command, the flag below is set, and
 * each CanExecuteChanged raised here also reaches the remote commands pointing at it.
 */
using System;
using System.Windows.Input;

#nullable enable

namespace Braveren.AppFramework.WPF {
    using ICommand = System.Windows.Input.ICommand;
    public partial class ModelCommand : ICommand {
        private ModelCommandExecute _Execute;
        private ModelCommandCanExecute _CanExecute;

        /// <summary>
        /// Set by RemoteModelCommand.GetRemoteCommand; nothing in this class clears it.
        /// </summary>
        internal bool WasUsedAsRemoteCommandTarget = false;

        public virtual event EventHandler CanExecuteChanged;

        protected ModelCommand() { }

        public ModelCommand(ModelCommandExecute Execute, ModelCommandCanExecute CanExecute) {
            _Execute = Execute;
            _CanExecute = CanExecute;
        }

        public string ExecuteName {
            get {
                // Returns the literal text "null" when no execute delegate is set.
                if (_Execute == null || _Execute.Method == null) {
                    return "null";
                } else {
                    return _Execute.Method.Name;
                }
            }
        }

        // Goes to Model. Perform operation.
        public virtual void Execute(object? Parameter) {
            // The predicate is checked again here, so a caller that skips CanExecute still can't
            // run a disallowed operation.
            if (_CanExecute != null && !_CanExecute(Parameter)) {
                return;
            }

            if (_Execute != null) {
                _Execute(Parameter);
            }
        }

        // Goes to Model. Return whether operation is meaningful.
        public virtual bool CanExecute(object? Parameter) {
            // With no predicate, the command counts as executable exactly when an execute delegate
            // exists.
            if (_CanExecute != null) {
                return _CanExecute(Parameter);
            } else {
                return _Execute != null;
            }
        }

        // Goes to View. Update GUI (if you want to react to model change)
        public virtual void OnCanExecuteChanged() {
            var ce = CanExecuteChanged;

            if (ce != null) {
                ce(this, new EventArgs());
            }

            if (WasUsedAsRemoteCommandTarget) {
                RemoteModelCommand.RefreshRemoteCanExecutes(this);
            }
        }
    }
}
