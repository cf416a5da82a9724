/*
 * A timer-driven player for a time range with no media behind it. Setters for Start, End and
 * Position keep Start <= Position <= End. The player moves from None to Stop once Start, End,
 * Position and FrameLength are all assigned, and drops back to None otherwise. Play starts a
 * System.Threading.Timer; each tick computes the next frame position under _PlayLock and hands it
 * to the dispatcher thread, which sets Position. Most IPlayer members return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Drawing;
using System.ComponentModel;
using Braveren.TaltaNia;

namespace MediaEditor
{
	class PanAndZoomPlayer : DispatcherObject, Braveren.TaltaNia.IPlayer, INotifyPropertyChanged
	{
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propname)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propname));
        }

        /// <summary>
        /// Used with Dispatcher.BeginInvoke so timer ticks set Position on the dispatcher thread.
        /// </summary>
        private delegate void SyncPlayDelegate(MTime newPlayPos);

        private MTime _Start = MTime.Unassigned;
        public MTime Start
        {
            get { return _Start; }
            set
            {
                _Start = value;
                OnPropertyChanged("Start");
                // Unassigning Start returns here, before the range checks and CheckAllReady.
                if (_Start.IsUnassigned)
                    return;

                // Assigning End here re-enters the End setter. For example, Start = 5 with End = 3
                // sets End to 5; inside that call Start is not greater than End, so the recursion
                // stops.
                if (_End.IsAssigned && _End < _Start)
                    End = _Start;
                if (_Position.IsAssigned && _Start > _Position)
                    Position = _Start;
                CheckAllReady();
            }
        }

        private MTime _End = MTime.Unassigned;
        public MTime End
        {
            get { return _End; }
            set
            {
                _End = value;
                OnPropertyChanged("End");
                if (_End.IsUnassigned)
                    return;

                // Mirrors the Start setter: a Start after the new End is pulled back to End.
                if (_Start.IsAssigned && _Start > _End)
                    Start = _End;
                if (_Position.IsAssigned && _End < _Position)
                    Position = _End;
                CheckAllReady();
            }
        }

        private MTime _Position = MTime.Unassigned;
        public MTime Position
        {
            get { return _Position; }
            set
            {
                _Position = value;
                // The value is passed to Align with the frame length before clamping.
                if (FrameLength.IsAssigned)
                    _Position.Align((double)FrameLength);

                if (_Position.IsAssigned)
                {
                    // Clamping writes the field directly, so an out-of-range position becomes End
                    // or Start without re-entering this setter.
                    if (_End.IsAssigned && _End < _Position)
                        _Position = _End;
                    if (_Start.IsAssigned && _Start > _Position)
                        _Position = _Start;
                }
                OnPropertyChanged("Position");
                CheckAllReady();
            }
        }

        /// <summary>
        /// Frame length is both the step per tick and the base of the timer period in Play.
        /// </summary>
        private MTime _FrameLength = (MTime)0.04;
        public MTime FrameLength
        {
            get { return _FrameLength; }
            set
            {
                _FrameLength = value;
                CheckAllReady();
            }
        }

        private void CheckAllReady()
        { //  Start && End && Position && FrameLength
            // Losing any of the four values pauses playback first, so State passes through Pause
            // before reaching None.
            bool allAssigned = _Start.IsAssigned && _End.IsAssigned && _Position.IsAssigned && _FrameLength.IsAssigned;
            if (allAssigned && _State == PlayerStates.None)
            {
                State = PlayerStates.Stop;
            }
            else if (!allAssigned && _State != PlayerStates.None)
            {
                Pause();
                State = PlayerStates.None;
            }
        }

        private PlayerStates _State = PlayerStates.None;
        public PlayerStates State
        {
            get { return _State; }
            private set
            {
                // Notification is raised only on an actual change of state.
                if (_State != value)
                {
                    _State = value;
                    OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Play range, loop flag and signed speed used by PlayTick; _shuttleState records the state
        /// before a non-unit-speed play. _PlayLock guards the timer and these fields.
        /// </summary>
        private MTime _playStart = MTime.Unassigned;
        private MTime _playEnd = MTime.Unassigned;
        private double _playspeed = 0d;
        private bool _playloop = false;
        private PlayerStates _shuttleState = PlayerStates.None;
        private System.Threading.Timer _PlayTimer = null;
        private readonly object _PlayLock = new object();

        // Start  End  Position  FrameLength  Prepare/PrepareNoLD  Step/StepBack  Pause  Play/ShuttlePlay  Close
        public bool Pause()
        {
            // Play and PlayTick call Pause while already holding this lock; C# locks are
            // re-entrant on the same thread, so this does not block.
            lock (_PlayLock)
            {
                if (_PlayTimer != null)
                {
                    _PlayTimer.Dispose();
                    _PlayTimer = null;
                }
                _playspeed = 0d;
                State = PlayerStates.Pause;
            }
            return true;
        }

        public bool Play()
        {
            // Plays from the current position to End at normal speed without looping.
            return Play(_Position, _End, 1d, false);
        }

        public bool Play(MTime from, MTime to, double speed, bool Loop)
        {
            // A speed of 0 resumes normal forward play to End if a shuttle started from PlayFwd;
            // otherwise it pauses and returns false.
            if(speed==0d)
            {
                if (_shuttleState == PlayerStates.PlayFwd)
                {
                    speed = 1d;
                    to = _End;
                    _shuttleState = PlayerStates.None;
                }
                else
                {
                    Pause();
                    _shuttleState = PlayerStates.None;
                    return false;
                }
            }
            lock (_PlayLock)
            {
                // The state before the first non-unit speed is remembered, so a later speed-0 call
                // can tell whether to resume playback.
                if (speed != 1d && _shuttleState == PlayerStates.None)
                    _shuttleState = State;
                // The running timer is disposed before a new one is created, so ticks come from at
                // most one timer created here.
                Pause();

                _playStart = from;
                if (from.IsAssigned)
                    Position = from;
                _playEnd = to;
                _playloop = Loop;
                _playspeed = speed;
                // Due time 0 fires the first tick at once. The period is FrameLength.Seconds *
                // 1000 / |speed| ms: a 0.04 s frame at speed 2 ticks every 20 ms. Math.Min keeps
                // it within int range.
                _PlayTimer = new System.Threading.Timer(PlayTick, this, 0, (int)Math.Min(int.MaxValue, (_FrameLength.Seconds * 1000) / Math.Abs(speed)));
                // State is PlayFwd for negative speeds as well.
                State = PlayerStates.PlayFwd;
            }
            return true;
        }

        /// <summary>
        /// bAudio is ignored; pausing first keeps the timer from moving the position after the
        /// seek.
        /// </summary>
        public bool Seek(MTime pos, bool bAudio)
        {
            Pause();
            Position = pos;
            return true;
        }

        public bool Seek(MTime pos, bool bAudio, int id, bool bFirst)
        {
            return Seek(pos, bAudio);
        }

        private void SyncPlay(MTime newPlayPos)
        {
            this.Position = newPlayPos;
        }
        
        /// <summary>
        /// Runs on a thread-pool thread. Example: Position 1.00, frame 0.04, positive speed gives
        /// 1.04. Past _playEnd without looping, play pauses and jumps to Start, or to _playEnd when
        /// Start is unassigned. With looping it jumps to _playStart. For negative speed, _playEnd
        /// is the lower bound where play pauses.
        /// </summary>
        private void PlayTick(Object state)
        {
            lock (_PlayLock)
            {
                int sign = Math.Sign(_playspeed);
                MTime newPlayPos = _Position + (_FrameLength * (MTime)sign);
                if (newPlayPos > _playEnd && sign > 0)
                {
                    if (_playloop == false)
                    {
                        Pause();
                        newPlayPos = _Start.IsAssigned ? _Start : _playEnd;
                    }
                    else
                        newPlayPos = _playStart;
                }
                if (newPlayPos < _playEnd && sign < 0)
                {
                    Pause();
                    newPlayPos = _playEnd;
                }

                // The position is applied asynchronously on the dispatcher thread, where the
                // Position setter aligns and clamps it again.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SyncPlayDelegate(SyncPlay), newPlayPos);
            }
        }

        public int JobID
        {
            // Returns a fixed value.
            get { return int.MaxValue; }
        }

        #region IPlayer Members

        public OutputSettings OutputSettings { get; set; }

        /// <summary>
        /// Peak data is not provided; the setter of PeakCount discards its value.
        /// </summary>
        public Dictionary<int, float[]> PeakList
        {
            get { return null; }
        }

        public float[] Peaks
        {
            get { return null; }
        }
        public int PeakCount
        {
            set { }
        }

        public PlaybackQuality Playback_Quality { get; set; }

        public PlaybackDisplayMode Playback_DisplayMode { get; set; }

        public HashSet<PlaybackDisplayMode> Playback_AllowedDisplayMode { get; set; }

        public IPlayee Playee
        {
            get { return null; }
        }

        public eSeekMonitor SeekMonitor { get; set; }

        public eSimulateMode SimulateMode { get; set; }

        public bool ForceCPUDisplay { get; set; }

        public RTDisplayQuality? ForceDisplayQuality { get; set; }

        public bool ForceRescaleForPreview { get; set; }
		
        public MTime FakeOverhang { get; set; }

        
        /// <summary>
        /// Volume always reads 1 and Mute false; assigned values are discarded.
        /// </summary>
        public float Volume
        {
            get { return 1f; }
            set  {}
        }
        public bool Mute
        {
            get { return false; }
            set {}
        }

        public bool Close()
        {
            return true;
        }

        /// <summary>
        /// RT interfaces, operator properties and slice info are not supported; these return
        /// default or null.
        /// </summary>
        public T GetRTInterface<T>() where T : IRTInterface
        {
            return default(T);
        }

        public T OpenRTInterface<T>(ID id, bool bAync) where T : IRTInterface
        {
            return default(T);
        }

        public bool CloseRTInterface(IRTInterface interFace)
        {
            return true;
        }

        public IOperatorProperty EditModal(ID id, OperatorId EffID, IntPtr hMainWnd)
        {
            return null;
        }

        public IOperatorProperty CreateParametersFromContent(ID id, OperatorId EffID, uint inTpye, IntPtr hMainWnd, PlayerProgressCallback callback)
        {
            return null;
        }

        public SliceInfo[] GetSliceInfo(MTime Start, MTime End)
        {
            return null;
        }

        public bool RemoteControl(eRCCmd RCCmd)
        {
            return false;
        }

        public bool RemoteMouseEvent(eRCMEvent RCMEvent, Point mousePosition, Point inlayDimension)
        {
            return false;
        }

        /// <summary>
        /// Refresh, Resume, SetPlayee, SetSolo, SetEdit and Suspend do nothing and return true.
        /// </summary>
        public bool Refresh(bool forceRecompile)
        {
            return true;
        }

        public bool Resume()
        {
            return true;
        }

        public bool SetPlayee(IPlayee playee)
        {
            return true;
        }

        public bool SetPlayee(IPlayee playee, MTime FirstSeekPos)
        {
            return true;
        }

        public bool SetPlayee(IPlayee playee, bool NoCompile)
        {
            return true;
        }

        public bool SetPlayee(IPlayee playee, MTime FirstSeekPos, bool NoCompile)
        {
            return true;
        }

        public bool SetSolo(ID VideoNode, ID AudioNode, SoloContextMode ContextMode, bool doRefresh)
        {
            return true;
        }

        public bool SetEdit(ID EditNode)
        {
            return true;
        }

        public bool Suspend()
        {
            return true;
        }

        public bool Suspend(bool Close)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Asynchronous RT interface opening is not supported: it returns null, default or false.
        /// </summary>
        public IAsyncResult BeginOpenRTInterface<T>(ID id, AsyncCallback callback, object state, bool bAync) where T : IRTInterface
        {
            return null;
        }

        public T EndOpenRTInterface<T>(IAsyncResult asyncResult) where T : IRTInterface
        {
            return default(T);
        }

        public bool CancelOpenRTInterface(IAsyncResult asyncResult)
        {
            return false;
        }


        public bool CleanupRenderFiles()
        {
            return false;
        }


        /// <summary>
        /// Reports no render files cleaned up and no 3D content.
        /// </summary>
        public bool Has3DContent()
        {
            return false;
        }
    }
}
