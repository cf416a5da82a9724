/*
 * Transport model for the trim editor, which drives a left and a right nested player. Subscribers
 * to OnStartPlayback can veto toggling playback. The PlaybackDisplayMode setter does nothing until
 * SetNestedPlayers has supplied both players. Once they are set, it publishes a mode-change
 * message per player job, stores the value in the base, pushes it to both players and raises the
 * property change. Shutdown drops both player references.
 */
using System;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.EventAggregator;
using Braveren.TaltaNia;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEvents;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary> Model containing the timeline transport values. </summary>
    internal class TrimEditorTransportModel : TransportModel, ITrimEditorTransportModel
    {
        /// <summary>
        /// With several subscribers, invoking the delegate returns only the last handler's result.
        /// </summary>
        public event Func<bool> OnStartPlayback;
        public void SetNestedPlayers(IPlayer leftPlayer, IPlayer rightPlayer)
        {
            _leftPlayer = leftPlayer;
            _rightPlayer = rightPlayer;
        }

        public override bool Shutdown()
        {
            _leftPlayer = null;
            _rightPlayer = null;
            return base.Shutdown();
        }

        protected override void ExecuteTogglePlay(object parameter)
        {
            // if there are subscribers, they take decision
            bool cancelPlayback = false;
            // With no subscribers, playback always toggles.
            if (OnStartPlayback != null)
                cancelPlayback = !OnStartPlayback();

            if (cancelPlayback)
                return;

            base.ExecuteTogglePlay(parameter);
        }

        private IPlayer _leftPlayer = null;
        private IPlayer _rightPlayer = null;

        public override PlaybackDisplayMode PlaybackDisplayMode
        {
            get
            {
                return base.PlaybackDisplayMode;
            }
            set
            {
                // Until both players are set, the assignment is ignored entirely: no message, no
                // stored value and no change notification.
                if (_leftPlayer == null || _rightPlayer == null)
                    return;

                // needed for the player view to know that it has to refill the buffer
                var ea = EventAggregator.GetInstance();
                if (ea != null)
                {
                    // One message is published for each player's job ID, so each player view
                    // learns of the change.
                    ea.GetEvent<OnPlayerModeChanged>().Publish(new OnPlayerModeChangedArgs(value, _leftPlayer.JobID));
                    ea.GetEvent<OnPlayerModeChanged>().Publish(new OnPlayerModeChangedArgs(value, _rightPlayer.JobID));
                }

                // The getter returns the base value, so it is assigned here as well.
                base.PlaybackDisplayMode = value;
                // Both nested players receive the same mode as the base.
                _leftPlayer.Playback_DisplayMode = value;
                _rightPlayer.Playback_DisplayMode = value;
                OnPropertyChanged("PlaybackDisplayMode");
            }
        }

    }
}
