/*
 * Drives the transport controls of a media editor against an attached IPlayer: play, pause, J-K-L
 * and slow shuttle speeds, frame stepping, jumps between marks and clip bounds, seeking, looping,
 * fast forward and rewind, DVD remote keys, and mark in/out editing. SetPlayer attaches a player,
 * clears the marks and subscribes to its PropertyChanged. OnPlayerPropertyChanged then mirrors the
 * player's position, start, end and state back into this model's own change notifications. Before
 * playback starts, the commands raise PlayValidation and GetStartEnd so subscribers can cancel
 * playback or rewrite the play range and loop flag. Positions are snapped to a frame length taken
 * from VideoFormat, the player's source or its output frequency. Shuttle counters and a pending
 * jump target are shared between the commands and the player's state notifications.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.EventAggregator;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEvents;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs;
using Braveren.TaltaNia;
using Braveren.NGStudio.ElromexTools;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    //
    //	Low level transport
    //
    public class TransportModel : Model, ITransportModel
    {
        /// <summary>
        /// When false, ExecuteStep turns steps into single mark or clip-boundary jumps, and
        /// IsMarkInOutEnabled reports false.
        /// </summary>
        private bool _isPlayable = true;
        /// <summary>
        /// Last frame-aligned target handed to Player.Seek by Seek, exposed through
        /// WantSeekPosition.
        /// </summary>
        private MTime _wantSeekPosition = MTime.Unassigned;
        /// <summary>
        /// Target of a jump requested while the player was playing. The State branch of
        /// OnPlayerPropertyChanged seeks to it once the Playing bit clears, then resets it to
        /// Unassigned.
        /// </summary>
        private MTime _jumpPos = MTime.Unassigned;
        /// <summary>
        /// While unassigned, Range_Start reads the player's start and the player's Start
        /// notifications are forwarded as Range_Start and Duration changes.
        /// </summary>
        private MTime _rangeStart = MTime.Unassigned;
        /// <summary>
        /// While unassigned, Range_End reads the player's end, or 1.0 when there is no player, and
        /// the player's End notifications are forwarded.
        /// </summary>
        private MTime _rangeEnd = MTime.Unassigned;
        /// <summary>
        /// The MarkIn and MarkOut setters keep MarkIn no later than MarkOut whenever both are
        /// assigned. SetPlayer resets both to Unassigned.
        /// </summary>
        private MTime _markIn = MTime.Unassigned;
        private MTime _markOut = MTime.Unassigned;
        private bool _isTrimMode = false;
        private bool _isEnabled = true;

        /// <summary>
        /// Obtained in the constructor. It carries the inlay mouse subscription and the
        /// OnPlayerModeChanged publications from the PlaybackDisplayMode setter.
        /// </summary>
        private IEventAggregator _eventAggregator;

        public string Description { get { return "Transport Editor Model"; } }

        /// <summary>
        /// The setter raises its notifications even when the value is unchanged. IsMarkInOutEnabled
        /// is raised as well because it is computed from IsPlayable.
        /// </summary>
        public bool IsPlayable
        {
            get
            {
                return _isPlayable;
            }
            set
            {
                _isPlayable = value;
                OnPropertyChanged("IsPlayable");
                OnPropertyChanged("IsMarkInOutEnabled");
            }
        }

        /// <summary>
        /// When true, the forward shuttle commands toggle normal play and the reverse shuttle
        /// commands call TogglePlayReverse, instead of changing shuttle speed.
        /// </summary>
        public bool IsTrimMode
        {
            get
            {
                return _isTrimMode;
            }

            set
            {
                _isTrimMode = value;
                OnPropertyChanged("IsTrimMode");
            }
        }

        /// <summary>
        /// Called by SetPlayer and when the player reports IsAssetLoaded. It writes _position
        /// directly, so no seek is sent to the player. It then refreshes the properties that depend
        /// on the loaded asset.
        /// </summary>
        private void OnAssetLoadedOrPlayerLoaded()
        {
            // update player and range_start and range_end after the asset is loaded
            if (null != Player)
            {
                _position = Player.Start;
            }
            else
            {
                _position = (MTime)0.0;
            }

            OnPropertyChanged("FrameLength");
            OnPropertyChanged("FrameRate");
            OnPropertyChanged("Duration");
            OnPropertyChanged("Position");
        }

        /// <summary>
        /// The previous player's handler is removed before the field is replaced, so the old player
        /// no longer calls into this model. Marks are cleared, the position is refreshed and
        /// playability is set, and only then is the new player's handler attached.
        /// </summary>
        public void SetPlayer(IPlayer player, bool isp, MTime initialPos)
        {
            if (null != Player)
                ((INotifyPropertyChanged)Player).PropertyChanged -= OnPlayerPropertyChanged;
            Player = player;
            if (this.AllowedDisplayModes != null)
            {
                // The player receives its own HashSet copy of AllowedDisplayModes. Later changes
                // to AllowedDisplayModes are not pushed to a player that is already attached.
                Player.Playback_AllowedDisplayMode = new HashSet<PlaybackDisplayMode>(this.AllowedDisplayModes);
                // HACK - Try setting the current mode again now that more modes are supported
                Player.Playback_DisplayMode = Player.Playback_DisplayMode;
                // Notify XAML that the enabled state has been updated.
                OnPropertyChanged("PlaybackDisplayMode");
            }

            // MarkIn is cleared first, so the MarkOut setter sees no assigned MarkIn to clamp
            // against when MarkOut is cleared next.
            MarkIn = MTime.Unassigned;
            MarkOut = MTime.Unassigned;

            // Any attaching to PinEngine events and setting values from the Player can now happen in this method
            OnAssetLoadedOrPlayerLoaded();

            // Set after OnAssetLoadedOrPlayerLoaded, so the IsMarkInOutEnabled notification
            // reflects the new player.
            IsPlayable = isp;
            // we will have  a valid initial position now that we have the player
            _position = initialPos.IsAssigned ? initialPos : player.Position;
            // The position field was just written to the caller's initialPos or, when that is
            // unassigned, the player's current position. It bypasses the Position setter, so no
            // seek is issued during attachment.
            OnPropertyChanged("Position");

            // The subscription is made inside a using scope that is disposed as soon as the
            // handler is added.
            using (var mess = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Add Player.PropertyChanged handler"))
            {
                ((INotifyPropertyChanged)Player).PropertyChanged += OnPlayerPropertyChanged;
            }

            // DVDMode is true only for an IDVDPlayer. It gates forwarding of inlay mouse events in
            // OnInlayMouseEvent.
            DVDMode = player is IDVDPlayer;
            // Has3DContent is also re-queried whenever the player reports a JobID change.
            Has3DContent = player.Has3DContent();
        }

        /// <summary>
        /// Passing Unassigned makes SetPlayer take the starting position from the player itself.
        /// </summary>
        public void SetPlayer(IPlayer player, bool isp)
        {
            SetPlayer(player, isp, MTime.Unassigned);
        }

        /// <summary>
        /// Pauses first and then validates. A failed validation returns with the player left
        /// paused. The loop flag starts as true, but a GetStartEnd subscriber may change it or the
        /// range before playback at 1.0. LoopState calls this with MarkIn and MarkOut.
        /// </summary>
        public void SetLoop(MTime from, MTime to)
        {
            if (null == Player)
                return;
            Player.Pause();

            bool isPlayingValid = true;
            OnPlayValidation(ref isPlayingValid); // optional validation before OnGetStartEnd
            if (!isPlayingValid)
                return;

            bool isLoop = true;
            OnGetStartEnd(ref from, ref to, ref isLoop);
            Player.Play(from, to, 1.0, isLoop);
        }

        #region Constructor
        /// <summary>
        /// Normal shuttle step, from -4 to 4, with 0 meaning idle. The value is passed to
        /// Player.Play as the rate, so 2 plays at double speed.
        /// </summary>
        private int _currentJKLSpeed;
        /// <summary>
        /// Slow shuttle step, from -3 to 3. SetCurrentJKLSpeed parks it at 4 or -4 while normal
        /// shuttle runs, so the next slow press lands on 3 or -3.
        /// </summary>
        private int _currentSlowJKLSpeed;


        /// <summary>
        /// Commands are built first. Only the pause and the four shuttle commands get CanExecute
        /// predicates; the rest are always executable. The constructor then subscribes to inlay
        /// mouse events, enables mark in/out and reads the runtime's default viewing mode.
        /// </summary>
        public TransportModel()
        {
            //
            // base wraped
            //
            _playCmd = new ModelCommand(ExecuteTogglePlay);
            _returnToZeroCmd = new ModelCommand(ExecuteRTZ);
            _loopCmd = new ModelCommand(ExecuteLoop);
            _seekCmd = new ModelCommand(ExecuteSeek);
            _stepCmd = new ModelCommand(ExecuteStep);
            _jumpCmd = new ModelCommand(ExecuteJump);
            _skipToEndCmd = new ModelCommand(ExecuteSTE);
            _fastForwardCmd = new ModelCommand(ExecuteFastForward);
            _rewindCmd = new ModelCommand(ExecuteRewind);
            _stopplayCmd = new ModelCommand(ExecuteStopPlay);

            _dvdMenuCmd = new ModelCommand(ExecuteDVDMenu);
            _dvdReturnCmd = new ModelCommand(ExecuteDVDReturn);
            _dvdEnterCmd = new ModelCommand(ExecuteDVDEnter);
            _dvdLeftCmd = new ModelCommand(ExecuteDVDLeft);
            _dvdRightCmd = new ModelCommand(ExecuteDVDRight);
            _dvdUpCmd = new ModelCommand(ExecuteDVDUp);
            _dvdDownCmd = new ModelCommand(ExecuteDVDDown);
            _dvdChaptersCmd = new ModelCommand(ExecuteDVDChapters);

            _setMarkInCommand = new ModelCommand(ExecuteSetMarkInCommand);
            _setMarkOutCommand = new ModelCommand(ExecuteSetMarkOutCommand);
            _resetMarkInOutCommand = new ModelCommand(ExecuteResetMarkInOutCommand);
            _resetMarkInCommand = new ModelCommand(ExecuteResetMarkInCommand);
            _resetMarkOutCommand = new ModelCommand(ExecuteResetMarkOutCommand);

            _pauseCommand = new ModelCommand(ExecutePauseCommand, CanExecutePauseCommand);
            _playReverseCommand = new ModelCommand(ExecutePlayReverseCommand, CanExecutePlayReverseCommand);
            _playForwardCommand = new ModelCommand(ExecutePlayForwardCommand, CanExecutePlayForwardCommand);
            _playSlowReverseCommand = new ModelCommand(ExecutePlaySlowReverseCommand, CanExecutePlaySlowReverseCommand);
            _playSlowForwardCommand = new ModelCommand(ExecutePlaySlowForwardCommand, CanExecutePlaySlowForwardCommand);
            _setPlaybackDisplayModeCommand = new ModelCommand(ExecuteSetPlaybackModeCommand);

            //
            // Eventaggregator
            //
            _eventAggregator = EventAggregator.GetInstance();
            RemoteInlayMouseEvent remoteInlayMouseEvent = _eventAggregator.GetEvent<RemoteInlayMouseEvent>();
            // PublisherThread delivers OnInlayMouseEvent on whatever thread publishes the event.
            remoteInlayMouseEvent.Subscribe(OnInlayMouseEvent, ThreadOption.PublisherThread, false);

            // _enableMarkInOut starts false, so this assignment changes it and raises
            // IsMarkInOutEnabled.
            EnableMarkInOut = true;

            UpdateDefaulPlaybackMode();
        }


        /// <summary>
        /// Detaching here keeps the player from invoking OnPlayerPropertyChanged on a model that
        /// has been shut down.
        /// </summary>
        public override bool Shutdown()
        {
            if (null != Player)
                ((INotifyPropertyChanged)Player).PropertyChanged -= OnPlayerPropertyChanged;
            return base.Shutdown();
        }


        /// <summary>
        /// The end starts as Player.End and may be replaced by a GetStartEnd subscriber. An
        /// unassigned end is never reached, while an infinite end always counts as reached. The
        /// tolerance is two output frames: at 25 Hz, 2 × 0.04 gives 0.08, so with an end of 10 any
        /// position from 9.92 on counts as the end. Without an output frequency, the tolerance is
        /// one FrameLength.
        /// </summary>
        public bool IsPlayerAtEndPos
        {
            get
            {
                MTime start = MTime.Unassigned;
                MTime end = Player.End;
                bool isLoopDummy = false;
                OnGetStartEnd(ref start, ref end, ref isLoopDummy);

                if (!end.IsAssigned)
                    return false;
                if (end.IsInfinity)
                    return true;

                if (null != Player.OutputSettings && Player.OutputSettings.OutputFrequency > 0)
                {
                    if (Player.Position >= end - (MTime)(2 * (1.0 / Player.OutputSettings.OutputFrequency)))
                        return true;
                }
                else if (Player.Position >= (end - FrameLength))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Mirrors IsPlayerAtEndPos, but always uses Player.Start with no GetStartEnd override, and
        /// it returns false when there is no player. At 50 Hz, any position within 0.04 after Start
        /// counts as the start.
        /// </summary>
        public bool IsPlayerAtStartPos
        {
            get
            {
                if (null == Player || !Player.Start.IsAssigned)
                    return false;

                if (Player.Start.IsInfinity)
                    return true;

                if (Player.OutputSettings.OutputFrequency > 0)
                {
                    if (Player.Position <= (Player.Start + (MTime)(2 * (1.0 / Player.OutputSettings.OutputFrequency))))
                        return true;
                }
                else if (Player.Position <= (Player.Start + FrameLength))
                    return true;

                return false;
            }


        }

        #endregion
        #region Commands
        private ModelCommand _playCmd;
        private ModelCommand _stopplayCmd;
        private ModelCommand _returnToZeroCmd;
        private ModelCommand _skipToEndCmd;
        private ModelCommand _fastForwardCmd;
        private ModelCommand _rewindCmd;
        private ModelCommand _loopCmd;
        private ModelCommand _seekCmd;

        private ModelCommand _dvdMenuCmd;
        private ModelCommand _dvdReturnCmd;
        private ModelCommand _dvdEnterCmd;
        private ModelCommand _dvdLeftCmd;
        private ModelCommand _dvdRightCmd;
        private ModelCommand _dvdUpCmd;
        private ModelCommand _dvdDownCmd;

        private ModelCommand _stepCmd;
        private ModelCommand _jumpCmd;
        private ModelCommand _dvdChaptersCmd;

        private bool _enableMarkInOut;
        private ModelCommand _setMarkInCommand;
        private ModelCommand _setMarkOutCommand;
        private ModelCommand _resetMarkInOutCommand;
        private ModelCommand _resetMarkInCommand;
        private ModelCommand _resetMarkOutCommand;

        public ICommand PlayCommand { get { return _playCmd; } }
        /// <summary>
        /// The keyboard-focused element is captured first and refocused at the end, so running the
        /// command leaves focus where it was. While playing, the command pauses. Otherwise it
        /// validates, lets GetStartEnd set the range and loop flag, rewinds to Start when already
        /// at the end, and plays at speed 1.
        /// </summary>
        protected virtual void ExecuteTogglePlay(object parameter)
        {
            DependencyObject focusedControl = Keyboard.FocusedElement as DependencyObject;

            if (null != Player)
            {
                // Player.State is a bit set, and only the Playing bit decides between pausing and
                // starting.
                if (0 != ((int)Player.State & (int)PlayerStates.Playing))
                    Player.Pause();
                else
                {
                    MTime from = MTime.Unassigned;
                    MTime to = Player.End;

                    bool isPlayingValid = true;
                    OnPlayValidation(ref isPlayingValid); // optional validation before OnGetStartEnd
                    if (!isPlayingValid)
                        return;

                    bool isLoop = false;
                    OnGetStartEnd(ref from, ref to, ref isLoop); // a subscriber may set isLoop

                    // Without this restart, play pressed at the end would begin at the end of the
                    // range.
                    if (IsPlayerAtEndPos)
                    {
                        from = Player.Start;
                        Player.Position = Player.Start;
                    }

                    // Both counters become 1, so a following forward shuttle press while playing
                    // moves from 1 to 2.
                    _currentJKLSpeed = _currentSlowJKLSpeed = 1;
                    Player.Play(from, to, _currentJKLSpeed, isLoop);
                }
            }



            // The focus saved at the start is restored even when no player is attached.
            Keyboard.Focus(focusedControl as IInputElement);

        }

        // differs from ExecuteTogglePlay in the direction to which it goes
        private void TogglePlayReverse()
        {
            // Unlike the forward toggle, this raises no PlayValidation and always plays from the
            // current position to no set end, at -1. GetStartEnd is consulted only for its loop
            // flag.
            if (null != Player)
            {
                if (0 != ((int)Player.State & (int)PlayerStates.Playing))
                    Player.Pause();
                else
                {
                    MTime from = MTime.Unassigned;
                    MTime to = MTime.Unassigned;

                    // this is here only to find out if the Player is looping or not.
                    // Dont really need from and to
                    bool isLoop = false;
                    OnGetStartEnd(ref from, ref to, ref isLoop);

                    // Both counters become -1, so a following reverse shuttle press while playing
                    // moves from -1 to -2.
                    _currentJKLSpeed = _currentSlowJKLSpeed = -1;
                    Player.Play(MTime.Unassigned, MTime.Unassigned, _currentJKLSpeed, isLoop);
                }
            }
        }


        public ICommand StopPlayCommand { get { return _stopplayCmd; } }
        /// <summary>
        /// The indicator states and shuttle counters are cleared even when no player is attached.
        /// </summary>
        private void ExecuteStopPlay(object parameter)
        {
            if (null != Player)
                Player.Pause();
            FastForwardState = 0;
            RewindState = 0;
            ResetCurrentJKLSpeed();
        }

        public ICommand RTZCommand { get { return _returnToZeroCmd; } }
        /// <summary>
        /// Pauses, then seeks through SeekToPos to Player.Start, so the target is frame-aligned and
        /// recorded in WantSeekPosition.
        /// </summary>
        private void ExecuteRTZ(object parameter)
        {
            if (null != Player)
            {
                Player.Pause();
                MTime from = Player.Start;
                MTime to = Player.End;
                bool isLoopDummy = false;
                OnGetStartEnd(ref from, ref to, ref isLoopDummy);
                SeekToPos(Player.Start);
            }

            ResetCurrentJKLSpeed();
        }

        public ICommand STECommand { get { return _skipToEndCmd; } }
        /// <summary>
        /// Same sequence as return-to-zero, but the seek targets Player.End.
        /// </summary>
        private void ExecuteSTE(object parameter)
        {
            if (null != Player)
            {
                Player.Pause();
                MTime from = Player.Start;
                MTime to = Player.End;
                bool isLoopDummy = false;
                OnGetStartEnd(ref from, ref to, ref isLoopDummy);
                SeekToPos(Player.End);
            }
            ResetCurrentJKLSpeed();
        }

        public ICommand FastForwardCommand { get { return _fastForwardCmd; } }
        /// <summary>
        /// Plays forward at a fixed 5x from the current position without looping. The shuttle
        /// counters are reset, so a following forward shuttle press finds the player playing, moves
        /// from 0 to 1 and drops back to normal speed.
        /// </summary>
        private void ExecuteFastForward(object parameter)
        {
            if (null != Player)
            {
                Player.Play(MTime.Unassigned, MTime.Unassigned, 5.0, false);
                FastForwardState = 1;
            }
            ResetCurrentJKLSpeed();
        }


        public ICommand RewindCommand { get { return _rewindCmd; } }
        /// <summary>
        /// Same as fast forward but at -5x, and it lights RewindState. The state stays at 1 until
        /// the stop command clears it.
        /// </summary>
        private void ExecuteRewind(object parameter)
        {
            // Normally Rewind means that we play backwards.
            // Hitting normal Play puts us back to playing forward.
            if (null != Player)
            {
                Player.Play(MTime.Unassigned, MTime.Unassigned, -5.0, false);
                RewindState = 1; // 1 means that the relay is on.
            }
            ResetCurrentJKLSpeed();
        }

        public ICommand LoopCommand { get { return _loopCmd; } }
        /// <summary>
        /// Only the state is flipped here. The LoopState setter pauses the player, or starts
        /// looping between MarkIn and MarkOut.
        /// </summary>
        private void ExecuteLoop(object parameter)
        {
            // Normally, we just want to toggle looping on or off 
            if (LoopState == 0)
                LoopState = 1;
            else
                LoopState = 0;

        }

        //
        // position setting
        //

        public ICommand SeekCommand { get { return _seekCmd; } }

        /// <summary>
        /// Accepts a string, int or double. Any other type, including null, is ignored. The value
        /// goes through the Position setter, which frame-aligns it and skips the seek when the
        /// aligned value is unchanged.
        /// </summary>
        private void ExecuteSeek(object parameter)
        {
            if (null == Player) return;
            double newPosition = 0.0;
            if (parameter is string)
            {
                newPosition = System.Convert.ToDouble(parameter as string);
            }
            else if (parameter is int || parameter is double)
            {
                newPosition = System.Convert.ToDouble(parameter);
            }
            else return;

            Position = new MTime(newPosition);
        }
        #endregion

        #region DVD Controls

        //
        // DVD Controls
        //
        public ICommand DVDMenuCommand { get { return _dvdMenuCmd; } }
        /// <summary>
        /// Each DVD command sends a single eRCCmd key through Player.RemoteControl.
        /// </summary>
        private void ExecuteDVDMenu(object parameter)
        {
            Player.RemoteControl(eRCCmd.RCC_MainMenu);
        }
        public ICommand DVDReturnCommand { get { return _dvdReturnCmd; } }
        private void ExecuteDVDReturn(object parameter)
        {
            Player.RemoteControl(eRCCmd.RCC_Back);
        }
        public ICommand DVDEnterCommand { get { return _dvdEnterCmd; } }
        private void ExecuteDVDEnter(object parameter)
        {
            Player.RemoteControl(eRCCmd.RCC_OK);
        }
        public ICommand DVDLeftCommand { get { return _dvdLeftCmd; } }
        private void ExecuteDVDLeft(object parameter)
        {
            Player.RemoteControl(eRCCmd.RCC_Left);
        }
        public ICommand DVDRightCommand { get { return _dvdRightCmd; } }
        private void ExecuteDVDRight(object parameter)
        {
            Player.RemoteControl(eRCCmd.RCC_Right);
        }
        public ICommand DVDUpCommand { get { return _dvdUpCmd; } }
        private void ExecuteDVDUp(object parameter)
        {
            Player.RemoteControl(eRCCmd.RCC_Up);
        }
        public ICommand DVDDownCommand { get { return _dvdDownCmd; } }
        private void ExecuteDVDDown(object parameter)
        {
            Player.RemoteControl(eRCCmd.RCC_Down);
        }

        #endregion

        /// <summary>
        /// One output frame before Player.End: at 25 Hz with an end of 10, this gives 9.96. Without
        /// an output frequency it is Player.End itself, and without a player it is 0.
        /// </summary>
        public MTime LastFramePos
        {
            get
            {
                MTime lastFrame = new MTime(0.0);
                if (null != Player)
                {
                    double frequency = (double)Player.OutputSettings.OutputFrequency;
                    if (frequency > 0.0)
                    {
                        double frameLengthInSeconds = 1.0 / frequency;
                        lastFrame = Player.End - (MTime)frameLengthInSeconds;
                    }
                    else
                        lastFrame = Player.End;
                }
                return lastFrame;
            }
        }


        /// <summary>
        /// The setter notifies on every assignment, including repeats of the same value.
        /// </summary>
        public MTime WantSeekPosition
        {
            get { return _wantSeekPosition; }
            set
            {
                _wantSeekPosition = value;
                OnPropertyChanged("WantSeekPosition");
            }
        }

        /// <summary>
        /// "OnSeek" is raised before the player is asked to seek. With a known frame length the
        /// target is snapped through MTime.Align; with a zero frame length it passes through
        /// unchanged. IsAudioScrubbing, the seek id and the first-seek flag are forwarded
        /// untouched.
        /// </summary>
        public void Seek(MTime newPos, Int32 seekId, bool bFirstSeek)
        {
            OnPropertyChanged("OnSeek");

            MTime alignedNewPos = (FrameLength > (MTime)0.0) ? newPos.Align((double)FrameLength) : newPos;

            Player.Seek(alignedNewPos, IsAudioScrubbing, seekId, bFirstSeek);
            WantSeekPosition = alignedNewPos;
        }

        /// <summary>
        /// Every internal seek uses id 0 and is not flagged as a first seek.
        /// </summary>
        private void SeekToPos(MTime newPos)
        {
            Seek(newPos, 0, false);
        }

        #region StepCommand
        public ICommand StepCommand { get { return _stepCmd; } }
        /// <summary>
        /// The step count is parsed from a string, int or double; other types leave it at 0. When
        /// playable, the player is paused and moved by steps × FrameLength: 3 steps at 0.04 from
        /// 5.00 reach 5.12. The result is clamped to Range_Start and Range_End. Without a frame
        /// length, each step counts as 1.0.
        /// </summary>
        protected virtual void ExecuteStep(object parameter)
        {
            if (null == Player) return;

            Int32 steps = 0;
            if (parameter is string)
            {
                steps = Convert.ToInt32(parameter as string);
            }
            else if (parameter is int || parameter is double)
            {
                steps = Convert.ToInt32(parameter);
            }

            if (IsPlayable)
            {
                if (null != Player)
                {
                    Player.Pause();

                    MTime from = Player.Start;
                    MTime to = Player.End;
                    bool isLoopDummy = false;
                    OnGetStartEnd(ref from, ref to, ref isLoopDummy);

                    MTime newPosition;

                    // The frame-based step applies only when a positive frame length is known.
                    // Otherwise each step adds a whole 1.0 to the position.
                    if (FrameLength > (MTime)0.0)
                    {
                        MTime step = new MTime((double)steps * FrameLength.Seconds);
                        newPosition = Player.Position + step;
                    }
                    else
                        newPosition = Player.Position + new MTime((double)steps);

                    // restrict StepCommand only within the range start and range end
                    if (newPosition < Range_Start)
                        newPosition = Range_Start;
                    else if (newPosition > Range_End)
                        newPosition = Range_End;

                    SeekToPos(newPosition);

                    // With ResumeOnSeek set, playback restarts after every step, even if the
                    // player was paused before the step.
                    if (ResumeOnSeek)
                    {
                        Player.Play();
                    }
                }
            }
            else
            {
                // Only the sign is kept, so a step of 5 becomes jump 1, which goes to the next
                // mark. A step of 0 does nothing.
                if (steps > 0)
                    steps = 1;
                else if (steps < 0)
                    steps = -1;

                if (steps != 0)
                    ExecuteJump(steps);
            }

        }
        #endregion

        /// <summary>
        /// When set, it sees the parsed jump first. Returning true consumes the jump before any
        /// default handling, even with no player attached.
        /// </summary>
        public ExecuteJumpDelegate OnExecuteJump { protected get; set; }
        public ICommand JumpCommand { get { return _jumpCmd; } }
        /// <summary>
        /// Jumps ±1 and ±2 move to the previous or next mark, or else to the clip bound. Jumps ±3
        /// go straight to MarkIn or MarkOut, and ±4 to Player.Start or Player.End. Any other value
        /// does nothing. Convert.ToInt32 rounds a double to the nearest integer, with halves going
        /// to even, so 2.5 becomes 2.
        /// </summary>
        public virtual void ExecuteJump(object parameter)
        {
            Int32 jump = 0;
            MTime newPosition = MTime.Unassigned;

            if (parameter is string)
            {
                jump = Convert.ToInt32(parameter);
            }
            else if (parameter is int || parameter is double)
            {
                jump = Convert.ToInt32(parameter);
            }

            if (OnExecuteJump != null)
            {
                if (OnExecuteJump(jump) == true)
                    return;
            }

            if (null == Player)
                return;

            switch (jump)
            {
                case 1:
                case -1:
                    {
                        if (null == Player)
                            break;

                        // The one-frame margin lets a repeated backward press skip a mark the
                        // playhead already sits on. With MarkIn 2, MarkOut 6, a frame of 0.04 and
                        // position 6.02, 6.04 is not below 6.02, while 2.04 is, so the target is
                        // MarkIn.
                        if (jump < 0)
                        {
                            if ((MarkOut + FrameLength) < Position)
                                newPosition = MarkOut;
                            else if ((MarkIn + FrameLength) < Position)
                                newPosition = MarkIn;
                            else
                                newPosition = Player.Start;
                        }
                        else
                        {
                            // Forward, the same margin applies in the other direction: from
                            // position 1 with MarkIn 2, 1.96 is greater than 1, so the target is
                            // MarkIn.
                            if ((MarkIn - FrameLength) > Position)
                                newPosition = MarkIn;
                            else if ((MarkOut - FrameLength) > Position)
                                newPosition = MarkOut;
                            else
                                newPosition = Player.End;
                        }

                        // A jump while playing only pauses and stores the target. The seek happens
                        // when the player's State notification shows that playing has stopped.
                        if (0 != ((int)Player.State & (int)PlayerStates.Playing))
                        {
                            PausePlayer();
                            _jumpPos = newPosition;
                        }
                        else
                            SeekToPos(newPosition);
                        break;
                    }
                // Handled exactly like ±1.
                case 2:
                case -2:
                    {
                        if (null == Player)
                            break;

                        if (jump < 0)
                        {
                            if ((MarkOut + FrameLength) < Position)
                                newPosition = MarkOut;
                            else if ((MarkIn + FrameLength) < Position)
                                newPosition = MarkIn;
                            else
                                newPosition = Player.Start;
                        }
                        else
                        {
                            if ((MarkIn - FrameLength) > Position)
                                newPosition = MarkIn;
                            else if ((MarkOut - FrameLength) > Position)
                                newPosition = MarkOut;
                            else
                                newPosition = Player.End;
                        }

                        if (0 != ((int)Player.State & (int)PlayerStates.Playing))
                        {
                            PausePlayer();
                            _jumpPos = newPosition;
                        }
                        else
                            SeekToPos(newPosition);
                        break;
                    }
                // Ignores the current position and picks the mark by direction alone.
                case -3:
                case 3:
                    {
                        if (null == Player)
                            break;

                        if (jump < 0)
                            newPosition = MarkIn;
                        else
                            newPosition = MarkOut;

                        if (0 != ((int)Player.State & (int)PlayerStates.Playing))
                        {
                            PausePlayer();
                            _jumpPos = newPosition;
                        }
                        else
                            SeekToPos(newPosition);
                        break;
                    }
                // jump to the beginning/end of the clip
                case -4:
                // Goes to the clip's own bounds, ignoring the marks and any range.
                case 4:
                    {
                        if (null != Player)
                        {
                            if (jump < 0)
                                newPosition = Player.Start;
                            else
                                newPosition = Player.End;
                        }

                        if (null != Player)
                        {
                            if (0 != ((int)Player.State & (int)PlayerStates.Playing))
                            {
                                PausePlayer();
                                _jumpPos = newPosition;
                            }
                            else
                                SeekToPos(newPosition);
                        }

                        break;
                    }
            }
        }

        #region chapters
        public ICommand DVDChaptersCommand { get { return _dvdChaptersCmd; } }
        /// <summary>
        /// A parameter of 1 sends next, -1 sends previous, and every other value is ignored.
        /// Convert.ToInt32 turns a null parameter into 0.
        /// </summary>
        public void ExecuteDVDChapters(object parameter)
        {
            if (null == Player)
                return;
            int newChap = Convert.ToInt32(parameter);
            if (newChap == 1)
                Player.RemoteControl(eRCCmd.RCC_Next);
            if (newChap == -1)
                Player.RemoteControl(eRCCmd.RCC_Prev);
        }
       
        #endregion

        /// <summary>
        /// Pauses, then raises GetStartEnd with the clip bounds, so subscribers are notified on
        /// each pause triggered by a jump.
        /// </summary>
        private void PausePlayer()
        {
            if (null != Player)
            {
                Player.Pause();

                MTime from = Player.Start;
                MTime to = Player.End;
                bool isLoopDummy = false;
                OnGetStartEnd(ref from, ref to, ref isLoopDummy);
            }
        }

        /// <summary>
        /// Called from the constructor and from the Player setter. When no IRuntime is registered,
        /// the current default is left unchanged.
        /// </summary>
        private void UpdateDefaulPlaybackMode()
        {
            IRuntime runtime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;
            if (null != runtime)
                DefaultPlaybackMode = runtime.DefaultViewingMode;
        }

        #region MarkInMarkOut Commands
        /// <summary>
        /// Both the explicit enable flag and IsPlayable must be true. All mark commands return
        /// early otherwise.
        /// </summary>
        public bool IsMarkInOutEnabled { get { return _enableMarkInOut && IsPlayable; } }

        /// <summary>
        /// Write-only. The notification is raised only when the value actually changes.
        /// </summary>
        public bool EnableMarkInOut
        {
            set
            {
                if (_enableMarkInOut != value)
                {
                    _enableMarkInOut = value;
                    OnPropertyChanged("IsMarkInOutEnabled");
                }
            }
        }

        public ICommand SetMarkInCommand { get { return _setMarkInCommand; } }
        /// <summary>
        /// The new MarkIn is capped one frame before Player.End. MarkOut is pushed first to keep at
        /// least one frame after it, so the MarkIn setter's clamp cannot pull MarkIn back. With an
        /// end of 10, a frame of 0.04 and position 10, MarkIn becomes 9.96, and a MarkOut of 9.98
        /// is raised to 10.
        /// </summary>
        private void ExecuteSetMarkInCommand(object parameter)
        {
            if (!IsMarkInOutEnabled || null == Player)
                return;

            MTime newPosition = (MTime)Math.Min((double)Position, (double)(Player.End - FrameLength));
            if (MarkOut < newPosition + FrameLength)
                MarkOut = newPosition + FrameLength;

            MarkIn = newPosition;
            OnPropertyChanged("SetMarkIn");
        }

        public ICommand SetMarkOutCommand { get { return _setMarkOutCommand; } }
        /// <summary>
        /// The new MarkOut is held at least one frame after Player.Start, and MarkIn is lowered
        /// first to keep one frame before it. With a start of 0 and position 0, MarkOut becomes
        /// 0.04 and any MarkIn above 0 becomes 0.
        /// </summary>
        private void ExecuteSetMarkOutCommand(object parameter)
        {
            if (!IsMarkInOutEnabled || null == Player)
                return;

            MTime newPosition = (MTime)Math.Max((double)Position, (double)(Player.Start + FrameLength));
            if (MarkIn > newPosition - FrameLength)
                MarkIn = newPosition - FrameLength;
            MarkOut = newPosition;
            OnPropertyChanged("SetMarkOut");
        }

        public ICommand ResetMarkInOutCommand { get { return _resetMarkInOutCommand; } }
        /// <summary>
        /// Restores both marks to the clip bounds, MarkIn first, and raises a single "SetMarkInOut"
        /// notification.
        /// </summary>
        private void ExecuteResetMarkInOutCommand(object parameter)
        {
            if (!IsMarkInOutEnabled || null == Player)
                return;

            MarkIn = Player.Start;
            MarkOut = Player.End;
            OnPropertyChanged("SetMarkInOut");
        }

        public ICommand ResetMarkInCommand { get { return _resetMarkInCommand; } }
        /// <summary>
        /// Moves only MarkIn back to Player.Start. MarkOut keeps its value.
        /// </summary>
        private void ExecuteResetMarkInCommand(object parameter)
        {
            if (!IsMarkInOutEnabled || null == Player)
                return;

            MarkIn = Player.Start;
            OnPropertyChanged("SetMarkIn");
        }

        public ICommand ResetMarkOutCommand { get { return _resetMarkOutCommand; } }
        /// <summary>
        /// Moves only MarkOut to Player.End. MarkIn keeps its value.
        /// </summary>
        private void ExecuteResetMarkOutCommand(object parameter)
        {
            if (!IsMarkInOutEnabled || null == Player)
                return;

            MarkOut = Player.End;
            OnPropertyChanged("SetMarkOut");
        }

        #endregion

        /// <summary>
        /// Zeroes both counters. Stop, pause, fast forward, rewind and return-to-zero call it, and
        /// so do the shuttle methods when the player is not playing.
        /// </summary>
        private void ResetCurrentJKLSpeed()
        {
            _currentJKLSpeed = _currentSlowJKLSpeed = 0;
        }

        /// <summary>
        /// Counters are zeroed first when the player is not playing. Forward presses add 1 inside
        /// -2 to 1 and add 2 elsewhere, capped at 4. From 0 the sequence is 1, 2, 4. From -4 it is
        /// -2, -1, 0 (which pauses), then 1. Reverse presses mirror this: 0 gives -1, -2, -4.
        /// </summary>
        private void SetCurrentJKLSpeed(bool direction)
        {
            if (null != Player)
            {
                if ((0 == ((int)Player.State & (int)PlayerStates.Playing)))
                    ResetCurrentJKLSpeed();

                double oldSpeed = _currentJKLSpeed;
                int newSpeed = _currentJKLSpeed;

                if (direction)
                {
                    //this is a little difficult to make nice, since playing backwards row from -1 to 1, and reduce to never reach +-4.
                    if (newSpeed >= -2 && newSpeed <= 1)
                        newSpeed++;
                    else
                        newSpeed += 2;

                    if (newSpeed > 4)
                        newSpeed = 4;
                }
                else
                {
                    if (newSpeed <= 2 && newSpeed >= -1)
                        newSpeed--;
                    else
                        newSpeed -= 2;

                    if (newSpeed < -4)
                        newSpeed = -4;
                }

                // At the cap the speed does not change, so a further press sends nothing to the
                // player.
                if (oldSpeed != newSpeed)
                {
                    if (newSpeed == 0)
                        Player.Pause();
                    else
                        Player.Play(MTime.Unassigned, MTime.Unassigned, newSpeed, false);
                    _currentJKLSpeed = newSpeed;
                    // The slow counter is parked at ±4 so that the first slow press after normal
                    // shuttle clamps to ±3.
                    if (_currentJKLSpeed > 0)
                        _currentSlowJKLSpeed = 4;
                    else if (_currentJKLSpeed < 0)
                        _currentSlowJKLSpeed = -4;
                    else
                        _currentSlowJKLSpeed = 0;
                }
            }
        }

        public ICommand PlayReverseCommand { get { return _playReverseCommand; } }
        private ModelCommand _playReverseCommand;
        /// <summary>
        /// In trim mode this toggles reverse play. Otherwise it steps the normal shuttle one notch
        /// backward.
        /// </summary>
        private void ExecutePlayReverseCommand(object parameter)
        {
            if (IsTrimMode)
            {
                TogglePlayReverse();
                return;
            }

            SetCurrentJKLSpeed(false);
        }

        /// <summary>
        /// The command is available when no IPixieHandler is registered, or when the handler
        /// reports TrimShuttling enabled. The other shuttle and pause predicates use the same test.
        /// </summary>
        private bool CanExecutePlayReverseCommand(object parameter)
        {
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
            return (null == pixieHandler || pixieHandler.IsFeatureEnabled(PixieFeatureenum.TrimShuttling));
        }

        public ICommand PlayForwardCommand { get { return _playForwardCommand; } }
        private ModelCommand _playForwardCommand;
        /// <summary>
        /// In trim mode this is the ordinary play toggle. Otherwise it steps the normal shuttle one
        /// notch forward.
        /// </summary>
        private void ExecutePlayForwardCommand(object parameter)
        {
            if (IsTrimMode)
            {
                ExecuteTogglePlay(parameter);
                return;
            }

            SetCurrentJKLSpeed(true);
        }

        private bool CanExecutePlayForwardCommand(object parameter)
        {
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
            return (null == pixieHandler || pixieHandler.IsFeatureEnabled(PixieFeatureenum.TrimShuttling));
        }

        public ICommand PauseCommand { get { return _pauseCommand; } }
        private ModelCommand _pauseCommand;
        /// <summary>
        /// Pauses and zeroes both shuttle counters. Nothing happens without a player.
        /// </summary>
        private void ExecutePauseCommand(object parameter)
        {
            if (null != Player)
            {
                Player.Pause();
                ResetCurrentJKLSpeed();
            }
        }
        private bool CanExecutePauseCommand(object parameter)
        {
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
            return (null == pixieHandler || pixieHandler.IsFeatureEnabled(PixieFeatureenum.TrimShuttling));
        }

        /// <summary>
        /// Steps the slow counter by one, clamped to -3 through 3, where 0 pauses. The normal
        /// counter is zeroed, so a following normal forward press while playing starts again at 1.
        /// From the parked value 4, both forward and reverse presses land on 3, giving 0.5x
        /// forward.
        /// </summary>
        private void SetCurrentSlowJKLSpeed(bool direction)
        {
            if (null != Player)
            {
                if ((0 == ((int)Player.State & (int)PlayerStates.Playing)))
                    ResetCurrentJKLSpeed();

                int oldSpeed = _currentSlowJKLSpeed;
                int newSpeed = _currentSlowJKLSpeed;

                if (direction)
                {
                    newSpeed += 1;

                    if (newSpeed > 3)
                        newSpeed = 3;
                }
                else
                {
                    newSpeed -= 1;

                    if (newSpeed < -3)
                        newSpeed = -3;
                }

                if (oldSpeed != newSpeed)
                {
                    if (newSpeed == 0)
                        Player.Pause();
                    else
                    {
                        int absSpeed = (newSpeed < 0) ? -newSpeed : newSpeed;
                        // A magnitude of 1 gives 0.1, 2 gives 0.25 and 3 gives 0.5, with the
                        // counter's sign as the direction, so -2 plays at -0.25.
                        double multiplier = (absSpeed > 2) ? .5 : (absSpeed == 1) ? .1 : .25;
                        Player.Play(MTime.Unassigned, MTime.Unassigned, ((newSpeed < 0) ? -multiplier : multiplier), false);
                    }
                    _currentSlowJKLSpeed = newSpeed;
                    _currentJKLSpeed = 0;
                }
            }
        }

        public ICommand PlaySlowReverseCommand { get { return _playSlowReverseCommand; } }
        private ModelCommand _playSlowReverseCommand;
        private void ExecutePlaySlowReverseCommand(object parameter)
        {
            // In trim mode this is the reverse toggle, the same as the normal reverse shuttle
            // command.
            if (IsTrimMode)
            {
                TogglePlayReverse();
                return;
            }

            SetCurrentSlowJKLSpeed(false);
        }

        private bool CanExecutePlaySlowReverseCommand(object parameter)
        {
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
            return (null == pixieHandler || pixieHandler.IsFeatureEnabled(PixieFeatureenum.TrimShuttling));
        }

        public ICommand PlaySlowForwardCommand { get { return _playSlowForwardCommand; } }
        private ModelCommand _playSlowForwardCommand;
        private void ExecutePlaySlowForwardCommand(object parameter)
        {
            // In trim mode this is the ordinary play toggle, the same as the normal forward
            // shuttle command.
            if (IsTrimMode)
            {
                ExecuteTogglePlay(parameter);
                return;
            }

            SetCurrentSlowJKLSpeed(true);
        }
        private bool CanExecutePlaySlowForwardCommand(object parameter)
        {
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
            return (null == pixieHandler || pixieHandler.IsFeatureEnabled(PixieFeatureenum.TrimShuttling));
        }

        #region Video Format
        private VideoFormat _videoFormat;
        /// <summary>
        /// Changing the format raises FrameLength and FrameRate, because FrameLength prefers this
        /// format's frame length.
        /// </summary>
        public VideoFormat VideoFormat
        {
            get { return _videoFormat; }
            set
            {
                _videoFormat = value;
                OnPropertyChanged("FrameLength");
                OnPropertyChanged("FrameRate");
            }

        }
        #endregion


        /// <summary>
        /// The frame length is taken from the first source that has one: VideoFormat, when its
        /// value is assigned, finite and non-zero; then the playee's video source info at time 0,
        /// when assigned and finite; then one over the output frequency, so 25 Hz gives 0.04.
        /// Otherwise it is 0, which callers treat as unknown and use to skip alignment.
        /// </summary>
        public MTime FrameLength
        {
            get
            {
                if (VideoFormat.FrameLength.IsAssigned && !VideoFormat.FrameLength.IsInfinity && VideoFormat.FrameLength.Seconds != 0)
                {
                    return VideoFormat.FrameLength;
                }
                else if (null != Player && null != Player.Playee)
                {
                    VideoSourceInfo vidInfo;
                    Player.Playee.GetVideoSourceInfo((MTime)0, out vidInfo);

                    if (vidInfo.VideoFormat.FrameLength.IsAssigned && !vidInfo.VideoFormat.FrameLength.IsInfinity)
                        return vidInfo.VideoFormat.FrameLength;

                    // use output frequency if available
                    if (Player.OutputSettings.OutputFrequency > 0)
                        return new MTime(1.0 / Player.OutputSettings.OutputFrequency);
                }

                return new MTime(0.0);
            }
        }


        /// <summary>
        /// The inverse of FrameLength, so 0.04 gives 25. A zero or negative frame length yields 0.
        /// </summary>
        public double FrameRate
        {
            get
            {
                if (FrameLength.Seconds > 0)
                    return 1.0 / FrameLength.Seconds;
                else
                    return 0.0;
            }
        }


        /// <summary>
        /// Translates the player's notifications into this model's property changes and side
        /// effects. An exception thrown in any branch is caught and discarded here.
        /// </summary>
        void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "Position":
                        // The player's position is copied into the field, not through the Position
                        // setter, so mirroring the player does not send a seek back to it.
                        _position = (sender as IPlayer).Position;
                        OnPropertyChanged("Position");
                        OnPropertyChanged("IsPlayerAtEndPos");
                        break;
                    case "End":
                        OnPropertyChanged("IsPlayerAtEndPos");
                        // Range_End and Duration follow the player's end only while no explicit
                        // range end is set.
                        if (MTime.Unassigned == _rangeEnd)
                        {
                            OnPropertyChanged("Range_End");
                            OnPropertyChanged("Duration");
                        }
                        break;
                    case "Start":
                        if (MTime.Unassigned == _rangeStart)
                        {
                            OnPropertyChanged("Range_Start");
                            OnPropertyChanged("Duration");
                        }
                        break;
                    // When the Playing bit clears, the loop indicator is reset unless the Range
                    // bit is still set, and a jump deferred by ExecuteJump is carried out.
                    case "State":
                        // if playing has finished/paused/stopped/whatever, go back to looping off state
                        if (0 == ((int)(sender as IPlayer).State & (int)PlayerStates.Playing))
                        {
                            if (0 == ((int)(sender as IPlayer).State & (int)PlayerStates.Range))   // don't reset whilst looping
                                LoopState = 0;

                            // The deferred target is cleared after use, so a later state change
                            // does not repeat the seek.
                            if (_jumpPos.IsAssigned)  // use the flag to call this as little as possible
                            {
                                SeekToPos(_jumpPos);
                                _jumpPos = MTime.Unassigned;
                            }
                        }
                        break;
                    case "Peaks":
                        OnPropertyChanged("Peaks");
                        break;
                    case "PeaksFA":
                        OnPropertyChanged("PeaksFA");
                        break;
                    // The output frequency feeds the LastFramePos and FrameLength fallbacks, so
                    // all three are refreshed together.
                    case "OutputSettings":
                        OnPropertyChanged("LastFramePos");
                        OnPropertyChanged("FrameLength");
                        OnPropertyChanged("FrameRate");
                        break;
                    case "IsAssetLoaded":
                        OnAssetLoadedOrPlayerLoaded();
                        break;
                    // A new job id may carry different content, so the 3D flag is re-queried from
                    // the player.
                    case "JobID":
                        Has3DContent = Player.Has3DContent();
                        break;
                    default:
                        break;
                }
            }
            catch { }
        }

        private bool _has3DContent;
        /// <summary>
        /// Notifies only when the value changes. It is written by SetPlayer and on JobID
        /// notifications.
        /// </summary>
        public bool Has3DContent
        {
            get { return _has3DContent; }
            set
            {
                if (_has3DContent != value)
                {
                    _has3DContent = value;
                    OnPropertyChanged("Has3DContent");
                }
            }
        }

        /// <summary>
        /// With no player and no explicit start, this returns Unassigned. Setting a value notifies
        /// Range_Start and Duration only when the value differs.
        /// </summary>
        public MTime Range_Start
        {
            get
            {
                // get the start time of the player if Range_Start is not set yet
                if (MTime.Unassigned == _rangeStart && null != Player)
                    return Player.Start;
                return _rangeStart;
            }
            set
            {
                if (_rangeStart != value)
                {
                    _rangeStart = value;
                    OnPropertyChanged("Range_Start");
                    OnPropertyChanged("Duration");
                }
            }
        }

        /// <summary>
        /// Unlike Range_Start, this falls back to 1.0 when there is neither an explicit end nor a
        /// player.
        /// </summary>
        public MTime Range_End
        {
            get
            {
                if (MTime.Unassigned == _rangeEnd && null == Player)
                    return new MTime(1.0);

                if (MTime.Unassigned == _rangeEnd && null != Player)
                    return Player.End;

                return _rangeEnd;
            }
            set
            {
                if (_rangeEnd != value)
                {
                    _rangeEnd = value;
                    OnPropertyChanged("Range_End");
                    OnPropertyChanged("Duration");
                }
            }
        }

        private MTime _position;
        /// <summary>
        /// The setter snaps the value to the frame length before comparing. Two raw values that
        /// land on the same frame therefore issue only one seek. Without a player the assignment is
        /// dropped entirely.
        /// </summary>
        public MTime Position
        {
            get
            {
                return _position;
            }
            set
            {
                MTime newPos = FrameLength > (MTime)0.0 ? value.Align((double)FrameLength) : value;

                if (null == Player || _position == newPos)
                    return;

                _position = newPos;
                SeekToPos(_position);
                OnPropertyChanged("Position");
            }
        }

        private IPlayer _player = null;
        public IPlayer SliceInfoChanged { get { return Player; } }
        /// <summary>
        /// The setter only stores the player and raises notifications. It neither detaches nor
        /// attaches the PropertyChanged handler, which SetPlayer and Shutdown manage.
        /// </summary>
        public IPlayer Player
        {
            get
            {
                return _player;
            }
            set
            {
                _player = value;
                OnPropertyChanged("Player");
                OnPropertyChanged("Range_Start");
                OnPropertyChanged("Range_End");
                OnPropertyChanged("PlaybackDisplayMode");

                UpdateDefaulPlaybackMode();
            }
        }

        /// <summary>
        /// Forwarded only in DVD mode and only when the event's JobID matches this player's. Events
        /// meant for other players are ignored.
        /// </summary>
        private void OnInlayMouseEvent(RemoteInlayMouseEventArgs args)
        {
            if (!DVDMode || null == Player || null == args)
                return;


            if (args.JobID != Player.JobID)
                return;

            Player.RemoteMouseEvent(args.RCMEvent, args.MousePosition, args.InlayDimension);
        }

        private int _loopState = 0;
        /// <summary>
        /// Setting 0 pauses the player. Any other value starts a loop from MarkIn to MarkOut
        /// through SetLoop. The value is stored and notified afterwards, and assigning the current
        /// value does nothing.
        /// </summary>
        public int LoopState
        {
            get { return _loopState; }
            set
            {
                if (_loopState == value)
                    return;

                if (0 == value && null != Player) //turning off loop
                    Player.Pause();
                else //turning on loop
                    SetLoop(MarkIn, MarkOut);
                _loopState = value;
                OnPropertyChanged("LoopState");
            }
        }

        private int _rewindState = 0;
        /// <summary>
        /// Indicator only: fast forward sets FastForwardState and rewind sets RewindState to 1, and
        /// the stop command sets both back to 0. Neither is read by playback logic here.
        /// </summary>
        public int RewindState
        {
            get
            {
                return _rewindState;
            }
            set
            {

                if (_rewindState != value)
                {
                    _rewindState = value;
                    OnPropertyChanged("RewindState");
                }
            }
        }

        private int _fastforwardState = 0;
        public int FastForwardState
        {
            get
            {
                return _fastforwardState;
            }
            set
            {
                if (_fastforwardState != value)
                {
                    _fastforwardState = value;
                    OnPropertyChanged("FastForwardState");
                }
            }
        }

        private bool _resumeOnSeek = false;
        /// <summary>
        /// Read by ExecuteStep to restart playback after each frame step.
        /// </summary>
        public bool ResumeOnSeek
        {
            get
            {
                return _resumeOnSeek;
            }
            set
            {
                _resumeOnSeek = value;
                OnPropertyChanged("ResumeOnSeek");
            }

        }

        private bool _dvdMode = false;
        /// <summary>
        /// Only this class or a subclass can set it. SetPlayer does so according to the player
        /// type.
        /// </summary>
        public bool DVDMode
        {
            get
            {
                return _dvdMode;
            }
            protected set
            {
                _dvdMode = value;
                OnPropertyChanged("DVDMode");
            }
        }

        private bool _isScrubbing = false;
        /// <summary>
        /// The mark span is used when both marks are assigned: MarkIn 2 and MarkOut 6 give 4.
        /// Otherwise the range span is used. When Range_Start is unassigned, the player's span is
        /// used, and the result is 0 with no player.
        /// </summary>
        public MTime Duration
        {
            get
            {
                MTime duration = new MTime(0);
                if (MarkIn.IsAssigned && MarkOut.IsAssigned)
                    duration = MarkOut - MarkIn;
                else
                {
                    if (Range_Start.IsAssigned && Range_End.IsAssigned)
                        duration = Range_End - Range_Start;
                    else
                    {
                        if (null != Player)
                            duration = Player.End - Player.Start;
                    }

                }
                return duration;
            }
        }

        /// <summary>
        /// An assigned value later than an assigned MarkOut is clamped to MarkOut: with MarkOut 5,
        /// setting 7 stores 5. Notifications fire even when nothing changed.
        /// </summary>
        public MTime MarkIn
        {
            get
            {
                return _markIn;
            }

            set
            {
                // If we're passed unassigned, just use that
                if (value.IsUnassigned)
                    _markIn = value;
                // If MarkOut has been assigned, make sure MarkIn isn't set after it
                else if (!_markOut.IsUnassigned && value > _markOut)
                    _markIn = _markOut;
                // We're good to go
                else
                    _markIn = value;

                OnPropertyChanged("MarkIn");
                OnPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// An assigned value earlier than an assigned MarkIn is raised to MarkIn. Unassigned is
        /// always accepted.
        /// </summary>
        public MTime MarkOut
        {
            get
            {
                return _markOut;
            }

            set
            {
                // If we're passed unassigned, just use that
                if (value.IsUnassigned)
                    _markOut = value;
                // If MarkIn has been assigned, make sure MarkOut isn't set before it
                else if (!_markIn.IsUnassigned && value < _markIn)
                    _markOut = _markIn;
                // We're good to go
                else
                    _markOut = value;
                OnPropertyChanged("MarkOut");
                OnPropertyChanged("Duration");
            }
        }

        public bool IsScrubbing
        {
            get
            {
                return _isScrubbing;
            }

            set
            {
                _isScrubbing = value;
                OnPropertyChanged("IsScrubbing");
            }
        }

        private bool _isAudioScrubbing;
        /// <summary>
        /// Passed to Player.Seek on every seek. The notification fires only on change.
        /// </summary>
        public bool IsAudioScrubbing
        {
            get
            {
                return _isAudioScrubbing;
            }
            set
            {
                if (_isAudioScrubbing == value)
                    return;
                _isAudioScrubbing = value;
                OnPropertyChanged("IsAudioScrubbing");
            }
        }

        /// <summary>
        /// The notification fires only when the value changes.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }

        }




        /// <summary>
        /// Both events take ref parameters. Subscribers rewrite the caller's start, end, loop flag
        /// or validity in place.
        /// </summary>
        public event TransPortGetStartEndEventHandler GetStartEnd;
        public event PlayValidationCallback PlayValidation;

        /// <summary>
        /// Returns whether any subscriber was called. With no subscribers, the caller's values stay
        /// as they were.
        /// </summary>
        bool OnGetStartEnd(ref MTime start, ref MTime end, ref bool isLoop)
        {
            if (GetStartEnd != null)
            {
                GetStartEnd(ref start, ref end, ref isLoop);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The flag starts true at every call site. With several subscribers, each sees the value
        /// left by the previous one, so any of them can cancel playback.
        /// </summary>
        void OnPlayValidation(ref bool isPlayingValid)
        {
            if (PlayValidation != null)
                PlayValidation(ref isPlayingValid);
        }

        #region playback display mode

        /// <summary>
        /// Read only by SetPlayer, which copies it into the player being attached.
        /// </summary>
        private IEnumerable<PlaybackDisplayMode> _allowedDisplayModes;
        public IEnumerable<PlaybackDisplayMode> AllowedDisplayModes
        {
            get
            {
                return this._allowedDisplayModes;
            }
            set
            {
                this._allowedDisplayModes = value;
                OnPropertyChanged("AllowedDisplayModes");
            }
        }

        /// <summary>
        /// Reads the mode from the player, or PS_Default when none is attached. The setter does
        /// nothing without a player or when the mode is unchanged. Otherwise it publishes
        /// OnPlayerModeChanged with the player's JobID before applying the mode.
        /// </summary>
        public virtual PlaybackDisplayMode PlaybackDisplayMode
        {
            get
            {
                if (Player != null)
                {
                    return Player.Playback_DisplayMode;
                }
                return PlaybackDisplayMode.PS_Default;
            }

            set
            {
                if (Player != null && this.PlaybackDisplayMode != value)
                {
                    this._eventAggregator.GetEvent<OnPlayerModeChanged>().Publish(new OnPlayerModeChangedArgs(value, Player.JobID));
                    Player.Playback_DisplayMode = value;
                    OnPropertyChanged("PlaybackDisplayMode");
                }
            }
        }

        private PlaybackDisplayMode _defaultPlaybackMode;
        /// <summary>
        /// Filled from the runtime's DefaultViewingMode by UpdateDefaulPlaybackMode. The
        /// notification fires only on change.
        /// </summary>
        public PlaybackDisplayMode DefaultPlaybackMode
        {
            get
            {
                return _defaultPlaybackMode;
            }
            set
            {
                if (_defaultPlaybackMode != value)
                {
                    _defaultPlaybackMode = value;
                    OnPropertyChanged("DefaultPlaybackMode");
                }
            }
        }
        #endregion

        private ModelCommand _setPlaybackDisplayModeCommand;
        public virtual ICommand SetPlaybackDisplayModeCommand { get { return _setPlaybackDisplayModeCommand; } }
        /// <summary>
        /// A null parameter is ignored. Any other value is unboxed to PlaybackDisplayMode, so a
        /// parameter of another type throws InvalidCastException.
        /// </summary>
        private void ExecuteSetPlaybackModeCommand(object param)
        {
            if (param != null)
            {
                this.PlaybackDisplayMode = (PlaybackDisplayMode)param;
            }
        }

        /// <summary>
        /// Looks up IRuntime on every read. Returns false when no runtime is registered.
        /// </summary>
        public bool Is3DVisionHardwarePresent
        {
            get
            {
                IRuntime runtime = PublicInterface.Get<IRuntime>();
                return runtime != null && runtime.StereoHardware == RTStereoHardware.StereoAvailable;
            }
        }
    }
}
