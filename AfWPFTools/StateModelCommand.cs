/*
 * Adds a bool State and an int IntState to ModelCommand, each raising PropertyChanged when it
 * changes. The two are independent, and each constructor seeds only one of them. Once a
 * RemoteModelCommand has resolved to this command, a State change or a CanExecuteChanged also
 * raises State on the remote commands.
 */
using System.ComponentModel;

#nullable enable

namespace Braveren.AppFramework.WPF {
    public partial class StateModelCommand : ModelCommand, System.ComponentModel.INotifyPropertyChanged {
        private bool _bState;
        private int _iState;

        public StateModelCommand(ModelCommandExecute Execute, ModelCommandCanExecute CanExecute, bool bInitialState)
                : base(Execute, CanExecute) {
            _bState = bInitialState;
        }

        protected StateModelCommand() { }

        public StateModelCommand(ModelCommandExecute Execute, ModelCommandCanExecute CanExecute, int iInitialState)
                : base(Execute, CanExecute) {
            _iState = iInitialState;
        }

        public virtual event PropertyChangedEventHandler? PropertyChanged;

        public virtual bool State {
            get {
                return _bState;
            }
            set {
                // Only State reaches remote commands, not IntState. The refresh notifies every
                // live remote command, not only those pointing here.
                if (_bState != value) {
                    _bState = value;
                    OnPropertyChanged("State");

                    if (WasUsedAsRemoteCommandTarget) {
                        RemoteModelCommand.RefreshRemoteStates();
                    }
                }
            }
        }

        public virtual int IntState {
            get {
                return _iState;
            }
            set {
                if (_iState != value) {
                    _iState = value;
                    OnPropertyChanged("IntState");
                }
            }
        }

        protected void OnPropertyChanged(string Propertyname) {
            var pc = PropertyChanged;

            if (pc != null) {
                pc(this, new PropertyChangedEventArgs(Propertyname));
            }
        }

        public override void OnCanExecuteChanged() {
            // Base raises CanExecuteChanged and refreshes remote CanExecute values; this override
            // adds a State refresh on all live remote commands.
            base.OnCanExecuteChanged();

            if (WasUsedAsRemoteCommandTarget) {
                RemoteModelCommand.RefreshRemoteStates();
            }
        }

    }
}
