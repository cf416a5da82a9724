/*
 * A transport control that tracks jog mode. When the jog speed changes, it tells the player in its
 * TransportModel data context to play toward the player's End or Start at that speed, and it
 * raises PropertyChanged for bindings when jog mode toggles.
 */
using System.Windows.Controls;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Interaction logic for TransportView_Controls.xaml
    /// </summary>
    public partial class TransportView_Controls_UserControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isJogging = false;
        private double _jogPlaySpeed;
        /// <summary>
        /// Player state recorded when jogging begins; it stays Stop until then.
        /// </summary>
        private PlayerStates _playerState = PlayerStates.Stop;

        public TransportView_Controls_UserControl()
        {
            InitializeComponent();
        }

        public bool IsJogging
        {
            get { return _isJogging; }
            // Setting the same value does nothing. On entering jog mode the player's current state
            // is recorded, or Stop if there is no model or player. ShuttleStartingSpeed is
            // announced as well because it derives from that recorded state.
            set
            {
                if (value != _isJogging)
                {
                    _isJogging = value;
                    if (_isJogging)
                    {
                        TransportModel model = this.DataContext as TransportModel;
                        _playerState = model != null && model.Player != null ? model.Player.State : PlayerStates.Stop;
                    }

                    OnPropertyChanged("IsJogging");
                    OnPropertyChanged("ShuttleStartingSpeed");
                }
            }
        }

        public double ShuttleStartingSpeed
        {
            get
            {
                // Returns 1 if the recorded state has the Playing flag, otherwise 0. Leaving jog
                // mode keeps the last recorded state.
                return (_playerState & PlayerStates.Playing) != 0 ? 1 : 0;
            }
        }

        public double JogPlaySpeed
        {
            get { return _jogPlaySpeed; }
            // Each new distinct speed restarts play from the current position. A positive speed
            // targets End, while zero or negative targets Start. Example: 0.5 plays toward End,
            // and -2 plays toward Start with speed -2. With no model or player, only the field
            // changes.
            set
            {
                if (_jogPlaySpeed != value)
                {
                    _jogPlaySpeed = value;

                    //Start a play command whenever their is in new value
                    TransportModel model = this.DataContext as TransportModel;
                    if (model != null && model.Player != null)
                    {
                        model.Player.Play(model.Player.Position,
                            _jogPlaySpeed > 0 ? model.Player.End : model.Player.Start,
                            _jogPlaySpeed, false);
                    }
                }
            }
		}

        public TransportView_Controls View
        {
            get;
            set;
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
