/*
 * Drives a title editor's player inlay and turns mouse, keyboard, clipboard and drag-and-drop
 * input into title commands that are run through CommandSequence. The constructor creates the
 * inlay model, mirrors its playback properties through InlayChanged and wires every ModelCommand
 * to its execute and can-execute methods. Opening is asynchronous: a public OpenPlayer queues the
 * private overload on the dispatcher, which loads the asset and calls ReconnetPlayer, whose
 * callback OpenRTInterfaceDone stores the titler and raises PlayerStatusChanged. Titler
 * notifications arrive in OnTitleChangedUIThread, which refreshes TopLevelLayers, SelectedLayers
 * and can-execute states and switches Mode between selection, handle and text modes. Mode,
 * SelectedLayers, TopLevelLayers and _lastNormPoint are shared by input routing, commands and
 * notification handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Shapes;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Abstract model behind the title inlay; the concrete type must be created through a subclass,
	/// and the constructor below runs for every one of them.
	/// </summary>
	public abstract class IMGPlayerModel : BaseTitleEditorModel, IIMGPlayerModel, IModeManger, IResolutionSettings
	{
	/***********************************************************************************/
	/**************************************** MODEL ****************************************/
	/***********************************************************************************/
	#region MODEL

	private const int _max_layers_allowed = 8;
	/// <summary>
	/// Number of layers that were selected at the last layer cut or copy; both paste paths pass it
	/// to CheckMaxLayerLimit. Text cut and copy leave it unchanged, so it can still describe an
	/// earlier layer copy.
	/// </summary>
	private int _inClipboardLayersCount;

	#region Base

	private bool _isMonitoringDisabled;

	public bool IsMonitoringDisabled
	{
		get { return _isMonitoringDisabled; }
		set
		{
			_isMonitoringDisabled = value;
			OnPropertyChanged("IsMonitoringDisabled");
		}
	}

	private IAttributesPanelModel _attributesPanelModel;

	public IAttributesPanelModel AttributesPanelModel
	{
		get { return _attributesPanelModel; }
		set
		{
			_attributesPanelModel = value;
			OnPropertyChanged("AttributesPanelModel");
		}
	}

	#endregion

	#region INLAY

		#region Player Controls
		//Position
		public MTime Position
		{
			get { return _position; }
			// Written by InlayChanged whenever the inlay reports Position, so this mirrors the
			// inlay's playhead; each set raises PropertyChanged, even when the value has not
			// changed.
			internal set
			{
				_position = value;
				OnPropertyChanged("Position");
			}
		}

		//Range
		public MTime StartPos
		{
			get { return _startPos; }
			// Mirrors the inlay's StartPos through InlayChanged; each set raises PropertyChanged.
			internal set
			{
				_startPos = value;
				OnPropertyChanged("StartPos");
			}
		}

		public MTime EndPos
		{
			get { return _endPos; }
			// Mirrors the inlay's EndPos through InlayChanged; each set raises PropertyChanged.
			internal set
			{
				_endPos = value;
				OnPropertyChanged("EndPos");
			}
		}
		
		//Duration property
		public void SetDuration(MTime NewDuration)
		{
            // Does nothing until an asset is loaded and the inlay has a player, so a duration set
            // before loading is lost.
            if (M_Inlay != null && M_Inlay.IsAssetLoaded && M_Inlay.Player != null)
            {
                // The end is measured from the player's current start: with Start at 10 s and
                // NewDuration 5 s, End, the inlay's EndPos and the transport's mark-out all become
                // 15 s, while the mark-in is set to 10 s.
                MTime VaribleOut = M_Inlay.Player.Start + NewDuration;
                M_Inlay.Player.End = VaribleOut;
                M_Inlay.EndPos = VaribleOut;
                UpdateMarkInOutOnTransportModel(M_Inlay.Player.Start, VaribleOut);
            }  
		}

        //Player object
        private IPlayer _iPlayer;

        /// <summary>
        /// Setting this pushes the new player onto TransportModel; assigning null has no effect
        /// there because UpdatePlayerOnTransportModel needs a non-null player.
        /// </summary>
        private IPlayer Player
        {
            get { return _iPlayer; }
            set
            {
                _iPlayer = value;
                UpdatePlayerOnTransportModel();
            }
        }

        /// <summary>
        /// These three backing fields stay at MTime.Zero until the inlay reports its first value.
        /// </summary>
        private MTime _position = MTime.Zero;
        private MTime _startPos = MTime.Zero;
	    private MTime _endPos = MTime.Zero;

        /// <summary>
        /// Both Suspend and Resume are no-ops while no player is open.
        /// </summary>
        public void Suspend()
        {
            if (Player != null)
                Player.Suspend();
        }

        public void Resume()
        {
            if (Player != null)
                Player.Resume();
        }

        //Playing state
        private bool _IsPlaying;

        /// <summary>
        /// Only InlayChanged writes this; the setter acts only on a real change, so a repeated
        /// value raises no event.
        /// </summary>
        public bool IsPlaying
        {
            get { return _IsPlaying; }
            private set
            {
                if (value != _IsPlaying)
                {
                    _IsPlaying = value;
                    // When playback stops and the transport reports its player at the end
                    // position, the transport's player is put back to its start, so the next play
                    // does not begin at the end.
                    if (!_IsPlaying && TransportModel != null && TransportModel.IsPlayerAtEndPos)
                        TransportModel.Player.Position = TransportModel.Player.Start;
                    // Raised after the rewind, so listeners see the rewound position when they
                    // react to the stopped state.
                    OnPropertyChanged("IsPlaying");
                }
            }
        }

        /// <summary>
        /// Both range bounds are passed as MTime.Unassigned and looping is off.
        /// </summary>
        public void Play(double Speed)
        {
            if (Player != null)
                Player.Play(MTime.Unassigned, MTime.Unassigned, Speed, false);
        }

        /// <summary>
        /// Forwards an explicit range, speed and loop flag unchanged; does nothing without a
        /// player.
        /// </summary>
        public void Play(MTime From, MTime To, double Speed, bool Loop)
        {
            if (Player != null)
                Player.Play(From, To, Speed, Loop);
        }

        public void Pause()
        {
            if (Player != null)
                Player.Pause();
        }

        /// <summary>
        /// Forwards the seek with false as the second argument; does nothing without a player.
        /// </summary>
        public void Seek(MTime Time)
        {
            if (Player != null)
                Player.Seek(Time, false);
        }

        //Full screen
        private bool _isFullScreen;

        /// <summary>
        /// Mirrored from the inlay by InlayChanged; each set raises PropertyChanged.
        /// </summary>
        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set
            {
                _isFullScreen = value;
                OnPropertyChanged("IsFullScreen");
            }
        }

        /// <summary>
        /// Passes through the inlay's own command, or null when there is no inlay.
        /// </summary>
        public ICommand FullScreenCommand
        {
            get
            {
                if (M_Inlay == null)
                    return null;
                return M_Inlay.FullScreenCommand;
            }
        }

        /// <summary>
        /// Runs the inlay's full-screen command only once an asset is loaded and both the player
        /// and the command exist; otherwise the call is silently ignored.
        /// </summary>
        public void ShowFullScreen()
        {
            if (M_Inlay != null && M_Inlay.IsAssetLoaded && M_Inlay.Player != null && M_Inlay.FullScreenCommand != null)
                M_Inlay.FullScreenCommand.Execute(null);
        }
			    
		#endregion

		#region Player Service callbacks

		/// <summary>
		/// Raised with true and the titler when OpenRTInterfaceDone obtains one, and with false and
		/// null when that fails, on DisconnetPlayer and on Shutdown.
		/// </summary>
		public event PlayerStatusChangedDelegate PlayerStatusChanged;

		/// <summary>
		/// Holds the titler obtained in OpenRTInterfaceDone; cleared by DisconnetPlayer, and
		/// IsPlayerConnected reports whether it is set.
		/// </summary>
		private ITitler _titler;

		private ITitler Titler
		{
			get { return _titler; }
			set { _titler = value; }
		}

		/// <summary>
		/// Stored by the private OpenPlayer and reused by every ReconnetPlayer call, including the
		/// solo fallback retry.
		/// </summary>
		private ID _editID;
		/// <summary>
		/// The solo node passed to OpenPlayer; OpenRTInterfaceDone uses it for one retry in
		/// PickedOut mode when the first titler request fails.
		/// </summary>
		private ID _soloFallbackID = ID.InvalidId;
		/// <summary>
		/// Stays invalid until the fallback retry starts; once it equals the fallback id a second
		/// failure goes to the error report instead of retrying again.
		/// </summary>
		private ID _soloID = ID.InvalidId;

		//Open and connect the player
		public bool IsPlayerOpen { get { return Player != null; } }

		/// <summary>
		/// The work is queued at Background priority, so the call returns before the player is
		/// opened and the range is applied.
		/// </summary>
		public void OpenPlayer(ID EditID, ID ViewID, ID SoloNodeID, SoloContextMode DefaultMode, IMGMode imgMode, MTime Start, MTime End, MTime FirstSeekTime)
		{
            AppDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                //Call OpenPlayer to create the link
			    OpenPlayer(EditID, ViewID, SoloNodeID, DefaultMode, imgMode, FirstSeekTime);

                // The range is applied only when loading produced a player; for Start 2 s and End
                // 8 s the player, the inlay positions and the transport marks all get 2 s and 8 s.
                if (M_Inlay != null && M_Inlay.IsAssetLoaded && M_Inlay.Player != null)
                {
                    //Set the Start and End times
                    M_Inlay.Player.Start = Start;
                    M_Inlay.Player.End = End;

                    M_Inlay.StartPos = Start;
                    M_Inlay.EndPos = End;
                    UpdateMarkInOutOnTransportModel(Start, End);
                }
            }));
		}

		/// <summary>
		/// Same queued open without an explicit range or first seek time.
		/// </summary>
		public void OpenPlayer(ID EditID, ID ViewID, ID SoloNodeID, SoloContextMode DefaultMode, IMGMode imgMode)
		{
            AppDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
			    //Call OpenPlayer to create the link
                OpenPlayer(EditID, ViewID, SoloNodeID, DefaultMode, imgMode, MTime.Unassigned);

                //To fix duration issue - it was not getting the duration from the clip while visiting history
                UpdateMarkInOutOnTransportModel(StartPos, EndPos);
            }));
		}

		/// <summary>
		/// Stored by OpenPlayer and applied to the titler only in OpenRTInterfaceDone, once the
		/// interface has arrived.
		/// </summary>
		private IMGMode _imgMode;

		//Load the asset
		private void OpenPlayer(ID EditID, ID ViewID, ID SoloNodeID, SoloContextMode DefaultMode, IMGMode imgMode, MTime FirstSeekTime)
		{
			// An invalid view id returns before ClosePlayer runs, so a player that is already open
			// stays open.
			if (ViewID.IsInvalid())
				return;
			ResDebug.wPrintf(RD.User, RD.Info, "open player start\n");
            // Recorded before closing so the titler callback of the new connection applies the
            // requested mode.
            _imgMode = imgMode;
			// Closing first disconnects the old titler and unloads the old asset, and it resets
			// both solo ids, which are set again below.
			ClosePlayer();

            //M_Inlay must be loaded to start the possibility to load assets
		    if (M_Inlay == null)
		        return;
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "IMGPlayerModel: OpenPlayer(). Load INLAY"))
		    {
                // The player type comes from PlayerType, Title unless changed, so a change to it
                // applies only at the next open; FirstSeekTime is Unassigned when the
                // two-range-free overload is used.
                M_Inlay.Load(ViewID, new CustomPlayerInfo(_playerType), FirstSeekTime, true);
		    }
		    // Assigning Player also hands it to TransportModel when one is set.
		    Player = M_Inlay.Player;
			if (Player == null)
			{
				ResDebug.wPrintf(RD.User, RD.Error, "Player is null after loading from BasePlayer!\n");
				return;
			}

            // Compile is also the mode that SetPlayerSimulateMode(false) restores.
            Player.SimulateMode = eSimulateMode.SM_Compile;

			// Every open gives the player a fresh OutputSettings object with progressive
			// interlace.
			OutputSettings os = new OutputSettings();
            os.eInterlace = VInterlace.Progressive;	//default
			Player.OutputSettings = os;

            //used for dvd overlay
			if (Player.Playee is IDVDPlayee)
			{
				// Only playees that implement IDVDPlayee get the IMG mode as their render mode.
				IDVDPlayee p = Player.Playee as IDVDPlayee;
				p.RenderMode = imgMode;
			}

			//Set the solo's before we connect
			SetSolo(SoloNodeID, ID.InvalidId, DefaultMode);

            //before reconnect so the Safe Area is set
		    OnGetVideoFormat();

            //Connect up
			_editID = EditID;
			// The fallback is the requested solo node and the retry marker is reset, so each open
			// gets one fallback attempt.
			_soloFallbackID = SoloNodeID;
			_soloID = ID.InvalidId;

			// With a null EditID the asset is loaded but no titler is requested, so
			// IsPlayerConnected stays false.
			if (EditID != null)
			{
				SetEdit(EditID);
                // The request is asynchronous; the titler becomes available only in
                // OpenRTInterfaceDone.
                ReconnetPlayer();
			}
		}

        /// <summary>
        /// Starts an asynchronous titler request for the stored edit id and keeps its IAsyncResult,
        /// so OpenRTInterfaceDone can ignore results of earlier requests; without a player nothing
        /// is requested and no status event follows.
        /// </summary>
        public void ReconnetPlayer()
        {
            ResDebug.wPrintf(RD.User, RD.Info, "reconnect player start\n");
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "IMGPlayerModel: ReconnectPlayer(). GetTitlerInterface."))
            {
                if (Player != null)
                    _currentAsyncResult = Player.BeginOpenRTInterface<ITitler>(_editID, OpenRTInterfaceDone, null, true);
            }
		}

        /// <summary>
        /// Token of the newest titler request; only the completion that carries this token is
        /// ended.
        /// </summary>
        private IAsyncResult _currentAsyncResult;

		/// <summary>
		/// The whole body is marshalled onto the dispatcher at Send priority, so every model change
		/// below happens there.
		/// </summary>
		private void OpenRTInterfaceDone(IAsyncResult result)
		{
		    AppDispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
		    {
                // If the player was closed while the request was pending, the result is dropped
                // and no status event is raised.
                if (Player == null)
                    return;

                // A newer ReconnetPlayer call, such as the fallback retry or a reopen, makes this
                // completion stale; stale results return without calling EndOpenRTInterface.
                if (!ReferenceEquals(_currentAsyncResult, result))
                    return;

                //Connect to the Video player now
                Titler = Player.EndOpenRTInterface<ITitler>(result);
                // Example: with SoloNodeID 42 the first failure sets solo 42 in PickedOut mode,
                // marks _soloID as 42 and retries; a second failure finds _soloID valid and
                // reports the error.
                if (Titler == null)
                {
                    if (!_soloFallbackID.IsInvalid() && _soloID.IsInvalid())
                    {
                        SetSolo(_soloFallbackID, ID.InvalidId, SoloContextMode.PickedOut);
                        _soloID = _soloFallbackID;
                        ReconnetPlayer();
                        return;
                    }
                    // An error handler must be registered; without one this throws
                    // InvalidOperationException on the dispatcher.
                    IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
                    if (errorHandler == null)
                        throw new InvalidOperationException("IErrorHandler implementation is not found");
                    // The modal error is shown before listeners are told the player is not
                    // available.
                    errorHandler.ReportModalError(null, "TitleEditor",
                        StringTranslator.GetString("Braveren.NGStudio.EditorsComponents.TitleEditorComponents.CanNotGetITitler"),
                        StringTranslator.GetString("Braveren.NGStudio.EditorsComponents.TitleEditorComponents.PlayerOpenFailure"));

                    if (PlayerStatusChanged != null)
                        PlayerStatusChanged(this, false, null);
                    return;
                }
                // The stored IMG mode and natural-position rendering are applied before listeners
                // receive the titler, so they never see it in another state.
                Titler.SetIMGMode(_imgMode);
                Titler.SetRenderNaturalPosition(true, false);
                ResDebug.wPrintf(RD.User, RD.Info, "IMGPlayerModel: ititler interface available\n");
                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "IMGPlayerModel: ReconnectPlayer(). Raise PlayerStatusChanged"))
                {
                    if (this.PlayerStatusChanged != null)
                        this.PlayerStatusChanged(this, true, Titler);
                }
		    }));
		}

		/// <summary>
		/// Returns false without a player or when either id is null; in PickedOut mode the video id
		/// sent to the player is replaced by InvalidId, otherwise VideoNode is passed through.
		/// </summary>
		public bool SetSolo(ID VideoNode, ID AudioNode, SoloContextMode mode)
		{
			if (Player == null || VideoNode == null || AudioNode == null)
				return false;

			//Set invalid ID if ePickedOut
			ID id = (mode == SoloContextMode.PickedOut) ? ID.InvalidId : VideoNode;

			return Player.SetSolo(id, AudioNode, mode, true);
		}

		/// <summary>
		/// Returns false without a player; otherwise returns the player's answer.
		/// </summary>
		private bool SetEdit(ID VideoNode)
		{
			if (Player == null)
				return false;

			return Player.SetEdit(VideoNode);
		}

		/// <summary>
		/// Order matters: the titler is disconnected while Player still exists, because closing the
		/// interface goes through it, and Player is cleared only after the inlay has unloaded.
		/// </summary>
		public void ClosePlayer()
		{
            DisconnetPlayer();

            // Without an inlay nothing is unloaded and Player keeps its value.
            if (M_Inlay != null)
            {
                M_Inlay.Unload();
                //don't set to null earlier, because there are references to Player in unload sequence
                Player = null;
            }

			// Both solo ids are reset whether or not a player was open.
			_soloFallbackID = ID.InvalidId;
			_soloID = ID.InvalidId;
		}

		/// <summary>
		/// Resets the titler's IMG mode to Normal before closing its interface; the false status
		/// event is raised even if no titler was open.
		/// </summary>
		public void DisconnetPlayer()
		{
			if (Titler != null)
			{
				//First turn off the IMG
				Titler.SetIMGMode(IMGMode.Normal);

				//Then close the interface.
				//CloseTitlerInterface might raise an exception if the player can't find COM interface
				CloseTitlerInterface(Titler);
			}

			// Cleared whatever CloseTitlerInterface returned, so IsPlayerConnected reports false
			// afterwards.
			Titler = null;
			
            if (PlayerStatusChanged != null)
				PlayerStatusChanged(this, false, null);
		}

        /// <summary>
        /// True once OpenRTInterfaceDone has stored a titler and until DisconnetPlayer clears it.
        /// </summary>
        public bool IsPlayerConnected()
        {
            return Titler != null;
        }

		/// <summary>
		/// Returns false without a player; DisconnetPlayer ignores the result.
		/// </summary>
		private bool CloseTitlerInterface(ITitler interFace)
		{
            if (Player == null)
				return false;

			return Player.CloseRTInterface(interFace);
		}

		#endregion

		#region Player Service

		/// <summary>
		/// Read only when the private OpenPlayer loads the inlay.
		/// </summary>
		private PlayerType _playerType = PlayerType.Title;

		public PlayerType PlayerType
		{
			get { return _playerType; }
			set { _playerType = value; }
		}

		//Inlay Visiblity
        private bool _isInlayEnabled;

        /// <summary>
        /// Plain bindable flag; each set raises PropertyChanged.
        /// </summary>
        public bool IsInlayEnabled
		{
			get { return _isInlayEnabled; }
			set
			{
				_isInlayEnabled = value;
				OnPropertyChanged("IsInlayEnabled");
			}
		}

		//TransportModel
	    private ITransportModel _transportModel;

		/// <summary>
		/// Setting the transport hands it the current player, so whichever of Player and
		/// TransportModel is set last connects the two.
		/// </summary>
		public ITransportModel TransportModel
		{
			get { return _transportModel; }
			set 
			{ 
				_transportModel = value;
				UpdatePlayerOnTransportModel();
			}
		}

		/// <summary>
		/// Needs both a player and a transport; otherwise it does nothing.
		/// </summary>
		private void UpdatePlayerOnTransportModel()
		{
            if (Player != null && TransportModel != null)
            {
                TransportModel.SetPlayer(Player, true);
            }
		}

		//Natural position
		public void SetNaturalPositionCommand()
		{
            // Without an adapter there is no titler to switch.
            if (Adapter == null) return;

            // KeyUpCommand calls this when T is released; it restores natural-position rendering
            // only when it is off and playback is stopped.
            if ( !Adapter.Titler.GetRenderNaturalPosition() )
			{
				if (!IsPlaying)
                    Adapter.Titler.SetRenderNaturalPosition(true, true);

			}
		}
		
		/// <summary>
		/// KeyDownCommand calls this on the first Ctrl+T press; it turns natural-position rendering
		/// off only when it is on and playback is stopped.
		/// </summary>
		public void LeaveNaturalPositionCommand()
		{
            if (Adapter == null) return;

			if ( Adapter.Titler.GetRenderNaturalPosition() )
			{
				if (!IsPlaying)
                    Adapter.Titler.SetRenderNaturalPosition(false, true);
			}
		}
		#endregion

		#region Size

        /// <summary>
        /// Stays Size.Empty until UpdateInlaySizeCommand runs; NormalizeXY returns fixed fallback
        /// points while it is empty.
        /// </summary>
        private Size _inlaySize = Size.Empty;

		public Size InlaySize
		{
			get { return _inlaySize; }
		    private set
			{
				_inlaySize = value;
				OnPropertyChanged("InlaySize");
			}
		}
		#endregion

	#endregion

	#region Mode
		/// <summary>
		/// Passed to each HandleMode when it is created, so a change affects only modes built
		/// afterwards.
		/// </summary>
		private bool _altAdjustMode;
		/// <summary>
		/// Set when AltAdjustMode changes; the next mouse down then rebuilds Mode even on the same
		/// object and feedback, and clears the flag.
		/// </summary>
		private bool _isModeDirty;

		public bool AltAdjustMode
		{
			get { return _altAdjustMode; }
			set
			{
				if (_altAdjustMode != value)
				{
					_altAdjustMode = value;
					OnPropertyChanged("AltAdjustMode");
					_isModeDirty = true;
				}
			}
		}
	#endregion


	#region IIMGPlayerModel interface

		#region VideoFormat
		/// <summary>
		/// Raised from the VideoFormat setter after a valid new format is stored.
		/// </summary>
		public event VideoFormatChangedDelegate VideoFormatChanged;
		#endregion VideoFormat

        //Cursor
        private Cursor _cursor = Cursors.Arrow;
        /// <summary>
        /// While there is no inlay the getter reports Arrow and the setter ignores new cursors.
        /// </summary>
        public Cursor Cursor
        {
            get { return M_Inlay == null ? Cursors.Arrow : _cursor; }
            set
            {
                if (M_Inlay == null)
                    return;
                _cursor = value;
                OnPropertyChanged("Cursor");
            }
        }

        /// <summary>
        /// The current interaction mode; mouse, key and text input are forwarded to it, and this
        /// class calls ExitMode on the old mode before assigning a new one.
        /// </summary>
        public IMode Mode { get; set; }
        /// <summary>
        /// Lets the current mode clean up; does nothing when Mode is null.
        /// </summary>
        private void ExitMode()
		{
            if (Mode != null)
                Mode.Exit();
        }

		//commands
			#region GroupCommand
		private void GroupCommandExecute(object Parameter)
		{
            // Nothing is done without an adapter.
            if (Adapter == null)
                return;

			// A null command means nothing can be run, so the group request is dropped.
			IGroupObjectsTitleCommand cmd = CreateTitleCommand<IGroupObjectsTitleCommand>();
            
            if (cmd == null)
				return;

			cmd.ObjectIds = null;			// undefined means all currently selected objects.
			// The group layer name prefix comes from the string translator, so it follows the UI
			// language.
			cmd.TranslatedGroupLayerNamePrefix = StringTranslator.GetString("Titler.GroupLayerPrefix");
			cmd.SelectGroupObject = true;

			// Running through CommandSequence makes the grouping an undoable step.
			CommandSequence.Execute(cmd);
		}

        public ICommand GroupCommand
        {
            get
            {
                 return _GroupCommand; 
            }
        }

        /// <summary>
        /// Needs grouping to be visible, more than one selected layer, one shared parent, and no
        /// group among the selection; two text layers under the scene pass, a group plus a text
        /// layer fails.
        /// </summary>
        protected virtual bool GroupCommandCanExecute(object Parameter)
        {
            if (!IsGroupingSupported())
                return false;

            if (SelectedLayers.Count > 1 && _doSelectedLayersHaveSameParent)
            {
                foreach (int layerId in SelectedLayers)
                {
                    if (GetObjectTypeFromId(layerId) == TitlerObjectTypes.Group) return false;
                }
                return true;
            }
            return false;
        }

        //Done in update of layers and also every cmd that could have an impact on the canexec - so also selection change
		#endregion

			#region UngroupCommand
		private void UngroupCommandExecute(object Parameter)
		{
            // Nothing is done without an adapter.
            if (Adapter == null)
		        return;

			IUngroupObjectsTitleCommand cmd = CreateTitleCommand<IUngroupObjectsTitleCommand>();
			if (cmd == null)
				return;

			// The layers released from the group end up selected.
			cmd.SelectUngroupedObjects = true;
            
			CommandSequence.Execute(cmd);
		}
        
        public ICommand UngroupCommand
        {
            get
            {
                 return _UngroupCommand; 
            }
        }

		/// <summary>
		/// Reads the titler's selection directly rather than SelectedLayers; any DVD button
		/// disables the command, and at least one selected group is required.
		/// </summary>
		protected virtual bool UngroupCommandCanExecute(object Parameter)
		{
            if (Adapter == null)
                return false;

            if (!IsGroupingSupported())
                return false;

			bool result = false;

			// Example: selecting a group and a shape gives true; a group plus a DVD button gives
			// false as soon as the button is reached.
			for (uint i=0; i<Adapter.Titler.GetSelectedObjectCount(); i++)
			{
				int o = Adapter.Titler.GetSelectedObject(i);

				//Disable for DVD buttons
				bool isDVDButton = Adapter.Titler.IsDVDButton(o);
				if (isDVDButton)
					return false;

				//Must have atleast one group selected
				if (Adapter.Titler.GetObjectType(o) == TitlerObjectTypes.Group)
					result = true;
			}

			return result;
		}

		#endregion

			#region RegroupCommand
		/// <summary>
		/// The titler is asked first, so the request is dropped when it cannot regroup.
		/// </summary>
		private void RegroupCommandExecute(object Parameter)
		{
            if (Adapter == null)
		        return;

            if (!Adapter.Titler.CanRegroup())
                return;

			IRegroupObjectsTitleCommand cmd = CreateTitleCommand<IRegroupObjectsTitleCommand>();

            if (cmd == null)
                return;

			// The rebuilt group ends up selected.
			cmd.SelectGroupObject = true;
			
			CommandSequence.Execute(cmd);
		}
        
        public ICommand RegroupCommand
        {
            get
            {
                 return _RegroupCommand; 
            }
        }

		/// <summary>
		/// Grouping must be visible and the titler must report that it can regroup.
		/// </summary>
		protected virtual bool RegroupCommandCanExecute(object Parameter)
		{
            if (Adapter == null)
                return false;

            if (!IsGroupingSupported())
                return false;
            
            return Adapter.Titler.CanRegroup();
        }
        #endregion

            #region Align, Space. Order and Position

        //Align
        private void AlignCommandExecute(object Parameter)
        {
            // Nothing is done without an adapter.
            if (Adapter == null)
                return;

            // The parameter must be a boxed AlignTypes; anything else is ignored.
            if (!(Parameter is AlignTypes)) return;
            AlignTypes AlignType = (AlignTypes)Parameter;

            //Create the command
            IAlignObjectsTitleCommand cmd = CreateTitleCommand<IAlignObjectsTitleCommand>();

            if (cmd == null) return;

            // As in GroupCommandExecute, null object ids make the command act on the current
            // selection.
            cmd.ObjectIds = null;
            cmd.AlignType = AlignType;

            //Execute it
            CommandSequence.Execute(cmd);
        }

        public ICommand AlignCommand
        {
            get { return _AlignCommand; }
        }

        /// <summary>
        /// Needs at least two selected layers with one shared parent and the display-position
        /// feature switched on.
        /// </summary>
        private bool AlignCommandCanExecute(object Parameter)
        {
            if (SelectedLayers.Count > 1 && _doSelectedLayersHaveSameParent
                && IsFeatureEnabled[(PixieFeatureenum.PixieFeature_TitlerDisplayPositionOptions).ToString()])
                return true;
            return false;
        }

        //Space
        private void SpaceCommandExecute(object Parameter)
        {
            // Nothing is done without an adapter.
            if (Adapter == null)
                return;

            // The parameter must be a boxed csGeometryAxes, which gives the spacing direction;
            // anything else is ignored.
            if (!(Parameter is csGeometryAxes)) return;
            csGeometryAxes Direction = (csGeometryAxes)Parameter;

            //Create the command
            ISpaceObjectsTitleCommand cmd = CreateTitleCommand<ISpaceObjectsTitleCommand>();

            if (cmd == null) return;

            cmd.ObjectIds = null;
            cmd.Direction = Direction;

            //Execute it
            CommandSequence.Execute(cmd);
        }

        public ICommand SpaceCommand
        {
            get { return _SpaceCommand; }
        }

        /// <summary>
        /// Spacing needs at least three selected layers and the display-position feature; unlike
        /// alignment, the parents are not compared.
        /// </summary>
        private bool SpaceCommandCanExecute(object Parameter)
        {
            if (SelectedLayers.Count > 2
                && IsFeatureEnabled[(PixieFeatureenum.PixieFeature_TitlerDisplayPositionOptions).ToString()])
                return true;
            return false;
        }

        //Position
        private void PositionCommandExecute(object Parameter)
        {
            // Nothing is done without an adapter.
            if (Adapter == null)
                return;

            // The parameter must be a boxed HandleTypes naming the target position; anything else
            // is ignored.
            if (!(Parameter is HandleTypes)) return;
            HandleTypes PositionType = (HandleTypes)Parameter;

            //Create the command
            IPositionObjectsTitleCommand cmd = CreateTitleCommand<IPositionObjectsTitleCommand>();

            if (cmd == null)
                return;

            cmd.ObjectIds = null;
            cmd.Position = PositionType;

            //Execute it
            CommandSequence.Execute(cmd);
        }

        public ICommand PositionCommand
        {
            get { return _PositionCommand; }
        }

        /// <summary>
        /// One selected layer is enough, as long as the display-position feature is on.
        /// </summary>
        private bool PositionCommandCanExecute(object Parameter)
        {
            if (SelectedLayers.Count > 0
                && IsFeatureEnabled[(PixieFeatureenum.PixieFeature_TitlerDisplayPositionOptions).ToString()])
                return true;
            return false;
        }


        //Order
        private void OrderCommandExecute(object Parameter)
        {
            // Nothing is done without an adapter.
            if (Adapter == null)
                return;

            // The parameter must be a boxed OrderTypes; anything else is ignored.
            if (!(Parameter is OrderTypes)) return;
            OrderTypes Order = (OrderTypes)Parameter;

            //Create the command
            IOrderObjectTitleCommand cmd = CreateTitleCommand<IOrderObjectTitleCommand>();

            if (cmd == null)
                return;

            cmd.ObjectIds = null;
            cmd.OrderType = Order;

            //Execute it
            CommandSequence.Execute(cmd);
        }

        public ICommand OrderCommand
        {
            get { return _OrderCommand; }
        }

        /// <summary>
        /// Needs at least one selected layer and one shared parent; no feature check applies.
        /// </summary>
        private bool OrderCommandCanExecute(object Parameter)
        {
            if (SelectedLayers.Count > 0 && _doSelectedLayersHaveSameParent)
                return true;
            return false;
        }


		#endregion

            #region Cut, Copy & Paste

                //Cut
        public ICommand CutCommand
        {
            // The combined cut; it decides between text and layer cut when executed.
            get { return _CutCommand; }
        }

        /// <summary>
        /// In text mode with an active input, a partial letter selection cuts text while no
        /// selection or a full one cuts the whole layer: with 10 letters, selecting 3 cuts text and
        /// selecting 10 cuts the layer.
        /// </summary>
        private void CutCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            if (Mode is TextMode && (Adapter.Titler.GetSelectedInputId() != -1))
            {
                if (Adapter.Titler.TextLayer_GetSelectCount() == 0)
                {
                    CutLayerCommandExecute(Parameter);
                }
                else if (Adapter.Titler.TextLayer_GetSelectCount() == Adapter.Titler.TextLayer_GetLetterCount())
                {
                    CutLayerCommandExecute(Parameter);
                }
                else
                {
                    CutTextCommandExecute(Parameter);
                }
            }
            else
            {
                CutLayerCommandExecute(Parameter);
            }
        }

        /// <summary>
        /// Uses the same decision as CutCommandExecute, so the enabled state matches the branch
        /// that would run.
        /// </summary>
        protected virtual bool CutCommandCanExecute(object Parameter)
        {
            if (Adapter == null)
                return false;

            if (Mode is TextMode && (Adapter.Titler.GetSelectedInputId() != -1))
            {
                if (Adapter.Titler.TextLayer_GetSelectCount() == 0)
                {
                    return CutLayerCommandCanExecute(Parameter);
                }
                else if (Adapter.Titler.TextLayer_GetSelectCount() == Adapter.Titler.TextLayer_GetLetterCount())
                {
                    return CutLayerCommandCanExecute(Parameter);
                }
                else
                {
                    return CutTextCommandCanExecute(Parameter);
                }
            }
            else
            {
                return CutLayerCommandCanExecute(Parameter);
            }
        }


        /// <summary>
        /// Text-only cut, also used by CutCommand for partial selections.
        /// </summary>
        public ICommand CutTextCommand
        {
            get { return _CutTextCommand; }
        }

        /// <summary>
        /// Copies the selected letters to the clipboard and then deletes them from the text layer.
        /// </summary>
        private void CutTextCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            string text = Adapter.Titler.TextLayer_GetText();

            // Returns before any change when the layer has no text.
            if (string.IsNullOrEmpty(text)) return;

            int totalCount = Adapter.Titler.TextLayer_GetLetterCount();

            if (totalCount < 0) return;

            int selectStart = Adapter.Titler.TextLayer_GetSelectStart();

            if (selectStart < 0) return;

            int selectCount = Adapter.Titler.TextLayer_GetSelectCount();

            // Example: for 'Hello World' with 11 letters, start 6 and count 5 gives 'World'; start
            // 8 and count 5 reaches 13, past 11, and nothing is cut.
            if (selectCount < 0 || (selectStart + selectCount > totalCount))
                return;

            string clipText = text.Substring(selectStart, selectCount);

            if (string.IsNullOrEmpty(clipText)) return;

            // The data object carries the text as plain text and again under a 'text' key, without
            // serializing.
            DataObject data = new DataObject(clipText);
            DataObjectHelper.SetDataNonSerialized(data, "text", clipText);

            //Reset the IME from active
            if (Mode is TextMode)
                (Mode as TextMode).TextChanged();

            //Now delete the text from the inlay
            Adapter.Titler.TextLayer_DeleteText(TextDeleteTypes.Selected);

            // When a ClipboardEventArgs is passed the data goes back through it and the system
            // clipboard is left alone.
            ClipboardEventArgs e = Parameter as ClipboardEventArgs;
            if (e == null) //user is not aware about ClipboardEventArgs
                ClipboardWrapper.SetDataObject(data);
            else
                e.DataObject = data;
            // The clipboard contents changed, so the paste commands re-query their enabled state.
            RefreshPasteCmdCanExec();
        }

        /// <summary>
        /// Needs only an active text input; an empty letter selection still passes here.
        /// </summary>
        protected virtual bool CutTextCommandCanExecute(object Parameter)
        {
            if (Adapter == null)
                return false;

            if (Adapter.Titler.GetSelectedInputId() != -1)
                return true;

            return false;
        }


        /// <summary>
        /// Layer-only cut, also used by CutCommand.
        /// </summary>
        public ICommand CutLayerCommand
        {
            get { return _CutLayerCommand; }
        }

        /// <summary>
        /// Records the layer count for the paste limit, serializes the selection, deletes it, then
        /// publishes the serialized data.
        /// </summary>
        private void CutLayerCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            _inClipboardLayersCount = SelectedLayers.Count;

            //Prepare the clip data
            string textData = Adapter.Titler.CopySelectedObjects();

            //Delete the layer
            IDestroyObjectsTitleCommand cmd = CreateTitleCommand<IDestroyObjectsTitleCommand>();
            CommandSequence.Execute(cmd);

            //SetData into the clipboard
            DataObject data = new DataObject(textData);
            // The IMGObjectList entry is what the paste commands check for to tell layer data from
            // plain text.
            DataObjectHelper.SetDataNonSerialized(data, DragDropFormats.IMGObjectList, textData);

            ClipboardEventArgs e = Parameter as ClipboardEventArgs;
            if (e == null) //user is not aware about ClipboardEventArgs
                ClipboardWrapper.SetDataObject(data);
            else
                e.DataObject = data;
            RefreshPasteCmdCanExec();
        }

        /// <summary>
        /// Enabled whenever at least one layer is selected.
        /// </summary>
        protected virtual bool CutLayerCommandCanExecute(object Parameter)
        {
            return SelectedLayers.Count > 0;
        }

        //Copy

        public ICommand CopyCommand
        {
            get { return _CopyCommand; }
        }

        /// <summary>
        /// Same text-or-layer decision as CutCommandExecute, without deleting anything.
        /// </summary>
        private void CopyCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            if (Mode is TextMode && (Adapter.Titler.GetSelectedInputId() != -1))
            {
                if (Adapter.Titler.TextLayer_GetSelectCount() == 0)
                {
                    CopyLayerCommandExecute(Parameter);
                }
                else if (Adapter.Titler.TextLayer_GetSelectCount() == Adapter.Titler.TextLayer_GetLetterCount())
                {
                    CopyLayerCommandExecute(Parameter);
                }
                else
                {
                    CopyTextCommandExecute(Parameter);
                }
            }
            else
            {
                CopyLayerCommandExecute(Parameter);
            }
        }

        /// <summary>
        /// Mirrors CopyCommandExecute's decision so the enabled state matches the branch that would
        /// run.
        /// </summary>
        protected virtual bool CopyCommandCanExecute(object Parameter)
        {
            if (Adapter == null)
                return false;

            if (Mode is TextMode && (Adapter.Titler.GetSelectedInputId() != -1))
            {
                if (Adapter.Titler.TextLayer_GetSelectCount() == 0)
                {
                    return CopyLayerCommandCanExecute(Parameter);
                }
                else if (Adapter.Titler.TextLayer_GetSelectCount() == Adapter.Titler.TextLayer_GetLetterCount())
                {
                    return CopyLayerCommandCanExecute(Parameter);
                }
                else
                {
                    return CopyTextCommandCanExecute(Parameter);
                }
            }
            else
            {
                return CopyLayerCommandCanExecute(Parameter);
            }
        }

        public ICommand CopyLayerCommand
        {
            get { return _CopyLayerCommand; }
        }

        /// <summary>
        /// Records the layer count for the paste limit and publishes the serialized selection.
        /// </summary>
        private void CopyLayerCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            _inClipboardLayersCount = SelectedLayers.Count;

            // The serialized string is stored both as plain text and under IMGObjectList.
            string s = Adapter.Titler.CopySelectedObjects();

            DataObject data = new DataObject(s);
            DataObjectHelper.SetDataNonSerialized(data, DragDropFormats.IMGObjectList, s);

            ClipboardEventArgs e = Parameter as ClipboardEventArgs;
            if (e == null) //user is not aware about ClipboardEventArgs
                ClipboardWrapper.SetDataObject(data);
            else
                e.DataObject = data;
            RefreshPasteCmdCanExec();
        }

        /// <summary>
        /// Enabled whenever at least one layer is selected.
        /// </summary>
        protected virtual bool CopyLayerCommandCanExecute(object Parameter)
        {
            return SelectedLayers.Count > 0;
        }

        public ICommand CopyTextCommand
        {
            get { return _CopyTextCommand; }
        }

        /// <summary>
        /// Copies the selected part of the layer's text; the count is clipped to the text length
        /// instead of rejecting the range.
        /// </summary>
        private void CopyTextCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            string text = Adapter.Titler.TextLayer_GetText();

            int selectStart = Adapter.Titler.TextLayer_GetSelectStart();
            int selectCount = Adapter.Titler.TextLayer_GetSelectCount();

            //check the range
            if (selectStart + selectCount > text.Length)
                selectCount = text.Length - selectStart;

            // A negative start or a count of zero or less after clipping copies nothing and leaves
            // the clipboard unchanged.
            if (selectStart < 0 || selectCount <= 0)
                return;

            string subText = text.Substring(selectStart, selectCount);

            DataObject data = new DataObject(subText);
            DataObjectHelper.SetDataNonSerialized(data, "text", subText);

            ClipboardEventArgs e = Parameter as ClipboardEventArgs;
            if (e == null) //user is not aware about ClipboardEventArgs
                ClipboardWrapper.SetDataObject(data);
            else
                e.DataObject = data;
            RefreshPasteCmdCanExec();
        }

        /// <summary>
        /// Needs only an active text input.
        /// </summary>
        protected virtual bool CopyTextCommandCanExecute(object Parameter)
        {
            if (Adapter == null)
                return false;

            if (Adapter.Titler.GetSelectedInputId() != -1)
                return true;

            return false;
        }

        //Delete

        public ICommand DeleteTextCommand
        {
            get { return _DeleteTextCommand; }
        }

        /// <summary>
        /// Acts only in text mode with an active input: a letter selection is deleted, otherwise
        /// the letter left of the cursor is removed as a backspace would.
        /// </summary>
        private void DeleteTextCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;
            if (Mode is TextMode && (Adapter.Titler.GetSelectedInputId() != -1))
            {
                (Mode as TextMode).TextChanged();

                if (Adapter.Titler.TextLayer_GetSelectCount() > 0)
                {
                    Adapter.Titler.TextLayer_DeleteText(TextDeleteTypes.Selected);
                }
                else
                {
                    Adapter.Titler.TextLayer_DeleteText(TextDeleteTypes.Left); //handle it as backspace
                }
            }
        }

        /// <summary>
        /// Used by DeleteTextCommand and depends only on whether any layer is selected.
        /// </summary>
        protected virtual bool DeleteCommandCanExecute(object Parameter)
        {
            return SelectedLayers.Count > 0;
        }

        public ICommand DeleteLayerCommand
        {
            get { return _DeleteLayerCommand; }
        }

        /// <summary>
        /// Deletes the selected layers as one undoable title command.
        /// </summary>
        private void DeleteLayerCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            IDestroyObjectsTitleCommand cmd = CreateTitleCommand<IDestroyObjectsTitleCommand>();

            if (cmd == null)
                return;

            CommandSequence.Execute(cmd);
        }

        /// <summary>
        /// Enabled whenever at least one layer is selected.
        /// </summary>
        private bool DeleteLayerCommandCanExecute(object Parameter)
        {
            return SelectedLayers.Count > 0;
        }

        //Paste

        public ICommand PasteCommand
        {
            get { return _PasteCommand; }
        }

        /// <summary>
        /// The layer limit is checked first with the count from the last layer cut or copy, so a
        /// paste that would exceed the cap is refused before the clipboard is read.
        /// </summary>
        private void PasteCommandExecute(object Parameter)
        {
            if (CheckMaxLayerLimit(_inClipboardLayersCount)) return;

            if (Adapter == null)
                return;

            // Data passed in ClipboardEventArgs wins; otherwise the system clipboard is read.
            IDataObject data;
            ClipboardEventArgs e = Parameter as ClipboardEventArgs;
            if (e == null || e.DataObject == null) //user is not aware about ClipboardEventArgs
                data = ClipboardWrapper.GetDataObject();
            else
                data = e.DataObject;

            // Layer data is pasted as layers; without it the paste falls through to the text path.
            if (data.GetDataPresent(DragDropFormats.IMGObjectList))
            {
                PasteLayerCommandExecute(Parameter);
            }
            else if (PasteLayerCommandCanExecute(Parameter))
            {
                PasteLayerCommandExecute(Parameter);
            }
            else
            {
                PasteTextCommandExecute(Parameter);
            }
        }

        /// <summary>
        /// Uses the same source choice as PasteCommandExecute and returns the enabled state of the
        /// branch that would run.
        /// </summary>
        protected virtual bool PasteCommandCanExecute(object Parameter)
        {
            IDataObject data;
            ClipboardEventArgs e = Parameter as ClipboardEventArgs;
            if (e == null || e.DataObject == null) //user is not aware about ClipboardEventArgs
                data = ClipboardWrapper.GetDataObject();
            else
                data = e.DataObject;

            if (data != null && data.GetDataPresent(DragDropFormats.IMGObjectList))
            {
                return PasteLayerCommandCanExecute(Parameter);
            }
            else if (PasteLayerCommandCanExecute(Parameter))
            {
                return true;
            }
            else
            {
                return PasteTextCommandCanExecute(Parameter);
            }
        }

        //paste text
        public ICommand PasteTextCommand
        {
            get { return _PasteTextCommand; }
        }

        /// <summary>
        /// Builds a command that replaces the selected letters with the text read from
        /// ClipboardWrapper.GetText.
        /// </summary>
        private IInsertStringIntoTextLayerTitleCommand _PasteTextCmdGen(object Parameter) 
        {
            IInsertStringIntoTextLayerTitleCommand cmd = CreateTitleCommand<IInsertStringIntoTextLayerTitleCommand>();
            cmd.DeleteSelected = true;
            cmd.Text = ClipboardWrapper.GetText();
            return cmd;
        }
        /// <summary>
        /// Runs the insert command through CommandSequence so the paste can be undone.
        /// </summary>
        private void PasteTextCommandExecute(object Parameter)
        {
            IInsertStringIntoTextLayerTitleCommand cmd = _PasteTextCmdGen(Parameter);
            CommandSequence.Execute(cmd);
        }

        /// <summary>
        /// Needs an active text input, a data object that holds no layer data, and text on the
        /// system clipboard.
        /// </summary>
        protected virtual bool PasteTextCommandCanExecute(object Parameter)
        {
            if (Adapter == null)
                return false;

            if (Adapter.Titler.GetSelectedInputId() == -1)
                return false;

            IDataObject data;
            ClipboardEventArgs e = Parameter as ClipboardEventArgs;
            if (e == null || e.DataObject == null) //user is not aware about ClipboardEventArgs
                data = ClipboardWrapper.GetDataObject();
            else
                data = e.DataObject;

            if (data == null)
                return false;

            //if the IMGClip data
            if (data.GetDataPresent(DragDropFormats.IMGObjectList))
                return false;

            if (ClipboardWrapper.ContainsText())
                return true;
            return false;
        }

        //paste layer
        public ICommand PasteLayerCommand
        {
            get { return _PasteLayerCommand; }
        }

        private string _lastLayerPasteXml = null;
        private bool _lastLayerPasteCanDo = false;
        /// <summary>
        /// Returns a paste command holding the layer XML; without layer data, or when it is not a
        /// string, it returns null and sets imgData to an empty string.
        /// </summary>
        private IPasteXMLDataTitleCommand _PasteLayerCmdGen(object Parameter, out string imgData)
        {
            IDataObject data;
            ClipboardEventArgs e = Parameter as ClipboardEventArgs;
            if (e == null || e.DataObject == null) //user is not aware about ClipboardEventArgs
                data = ClipboardWrapper.GetDataObject();
            else
                data = e.DataObject;

            if (data != null && data.GetDataPresent(DragDropFormats.IMGObjectList))
            {
                imgData = DataObjectHelper.GetData(data, DragDropFormats.IMGObjectList) as string;
                if (imgData == null)
                {
                    imgData = "";
                    return null;
                }
                
            }
            else
            {
                imgData = "";
                return null;
            }
            
            //Create the paste command
            IPasteXMLDataTitleCommand cmd = CreateTitleCommand<IPasteXMLDataTitleCommand>();
            // When no command can be created the method still returns null, which both callers
            // treat as nothing to paste.
            if (cmd != null)
                cmd.XMLData = imgData;
            return cmd;
        }

        /// <summary>
        /// Repeats the layer limit check because this command can also be invoked directly, not
        /// only from PasteCommand.
        /// </summary>
        private void PasteLayerCommandExecute(object Parameter)
        {
            if (CheckMaxLayerLimit(_inClipboardLayersCount)) return;

            string imgData;
            IPasteXMLDataTitleCommand cmd = _PasteLayerCmdGen(Parameter, out imgData);

            if (cmd != null)
            {
                CommandSequence.Execute(cmd);
            }
        }

        /// <summary>
        /// Builds a throwaway command just to learn whether layer data is available.
        /// </summary>
        protected virtual bool PasteLayerCommandCanExecute(object Parameter)
        {
            string imgData;
            IPasteXMLDataTitleCommand cmd = _PasteLayerCmdGen(Parameter, out imgData);

            if (cmd == null)
            {
                return false;
            }
            return true;
        }
        #endregion Cut, Copy & Paste

        #region Select Objects

        #region select layer
        public ICommand SelectLayerCommand
        {
            get { return _SelectLayerCommand; }
        }

        /// <summary>
        /// Only a boxed int is handled; the command replaces the current selection with that single
        /// layer.
        /// </summary>
        private void SelectLayerCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            if (Parameter is int)
            {
                int layerId = (int)Parameter;
                List<int> objIds = new List<int>();
                objIds.Add(layerId);

                ISelectObjectsTitleCommand cmd = CreateTitleCommand<ISelectObjectsTitleCommand>();

                if (cmd == null)
                    return;

                // Toggle false replaces the selection instead of adding to or removing from it.
                cmd.Toggle = false;
                cmd.ObjectIds = objIds;

                CommandSequence.Execute(cmd);
            }
        }
        #endregion select layer

        #region select next layer

        public ICommand SelectNextLayerCommand
        {
            get { return _SelectNextLayerCommand; }
        }

        /// <summary>
        /// The parameter must be a boxed bool: true selects the next top-level layer, false the
        /// previous one, wrapping at both ends.
        /// </summary>
        private void SelectNextLayerCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            if (!(Parameter is bool))
                return;

            bool forward = (bool)Parameter;

            int objectId;
            if (SelectedLayers.Count == 0)
            {
                // With nothing selected, the first top-level layer is chosen; with no top-level
                // layers nothing happens.
                if (TopLevelLayers.Count == 0)
                    return;

                //Select the first object
                objectId = TopLevelLayers[0];
                SelectLayerCommand.Execute(objectId);

            }
            else
            {
                //Get the first object
                int bestSelectedObject = Adapter.Titler.GetSelectedObject(0);

                // Only the first selected object is used to find the current position in the
                // top-level list.
                int currentIndex = TopLevelLayers.IndexOf(bestSelectedObject);

                //Find the topmost object
                if (currentIndex == -1)
                {
                    int sceneID = Adapter.Titler.GetScene();

                    // A nested selection is walked up through its parents until a top-level layer
                    // or the scene is reached; reaching the scene selects nothing.
                    for (; TopLevelLayers.IndexOf(bestSelectedObject) == -1 && bestSelectedObject != sceneID; bestSelectedObject = Adapter.Titler.GetParent(bestSelectedObject))
                    {}

                    if (bestSelectedObject == sceneID)
                        return;

                    //Found the top most object - select it
                    SelectLayerCommand.Execute(bestSelectedObject);
                    return;
                }

                //Select the next object
                if (forward)
                {
                    //Go forward - select the next object
                    int nextIndex = currentIndex + 1;
                    // Example: with top-level layers [5, 8, 12] and 12 selected, forward goes to
                    // index 3, which wraps to 0 and selects 5.
                    if (nextIndex >= TopLevelLayers.Count)
                        nextIndex = 0;

                    objectId = TopLevelLayers[nextIndex];
                    SelectLayerCommand.Execute(objectId);
                }
                else
                {
                    //We are going back
                    int prevIndex = currentIndex - 1;
                    // Going back from 5 gives index -1, which wraps to the last index and selects
                    // 12.
                    if (prevIndex < 0)
                        prevIndex = TopLevelLayers.Count - 1;

                    objectId = TopLevelLayers[prevIndex];
                    SelectLayerCommand.Execute(objectId);
                }
            }
        }

        /// <summary>
        /// Needs at least two top-level layers and a mode that implements ISelectionMode.
        /// </summary>
        protected virtual bool SelectNextLayerCommandCanExecute(object Parameter)
        {
            if (TopLevelLayers.Count < 2) return false;
            if (!(Mode is ISelectionMode)) return false;

            return true;
        }
        #endregion select next layer

        #region select all layers
        public ICommand SelectAllLayersCommand
        {
            get { return _SelectAllLayersCommand; }
        }

        /// <summary>
        /// In text mode with an active input this selects every letter; otherwise it selects every
        /// top-level layer.
        /// </summary>
        private void SelectAllLayersCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            if (Mode is TextMode && (Adapter.Titler.GetSelectedInputId() != -1))
            { 
                int totalCount = Adapter.Titler.TextLayer_GetLetterCount();

                ISelectTextLayerTextTitleCommand cmd = CreateTitleCommand<ISelectTextLayerTextTitleCommand>();

                if (cmd == null) return;

                cmd.SelectStart = 0;
                cmd.SelectCount = totalCount;
                CommandSequence.Execute(cmd);
            }
            else //object layer case
            {
                //Select all
                ISelectObjectsTitleCommand cmd = CreateTitleCommand<ISelectObjectsTitleCommand>();

                if (cmd == null)
                    return;

                cmd.Toggle = false;
                // The TopLevelLayers list instance itself is handed to the command.
                cmd.ObjectIds = TopLevelLayers;

                CommandSequence.Execute(cmd);
            }
        }
        #endregion select all layers

        #region de-select all layers
        public ICommand DeSelectAllLayersCommand
        {
            get      {  return _DeSelectAllLayersCommand; }
        }

        /// <summary>
        /// Clears the object selection as an undoable title command.
        /// </summary>
        private void DeSelectAllLayersCommandExecute(object Parameter)
        {
            if (Adapter == null)
                return;

            IClearObjectSelectionTitleCommand cmd = CreateTitleCommand<IClearObjectSelectionTitleCommand>();

            if (cmd == null)
                return;

            CommandSequence.Execute(cmd);
        }
        #endregion de-select all layers

        #region add Text Layer
        public ICommand AddTextLayerCommand
        {
            get { return _addTextLayerCmd; }
        }

        /// <summary>
        /// Blocks on the layer limit for one layer, then places the new text layer at the given
        /// point or at the first free spot near the centre.
        /// </summary>
        private void AddTextLayerExecute(object parameter)
        {
            if (Adapter == null)
                return;
			
			if (CheckMaxLayerLimit(1)) return;

            Point worldPos;

            if (parameter is Point)
            {
                // A Point parameter is taken as normalized screen coordinates and converted to
                // world coordinates; points outside 0 to 1 become the world origin.
                worldPos = ConvertScreenToWorldCoords((Point) parameter);
            }
            else
            {
                //Search for a suitable spot to create the layer
                double x = 0;
                double y = 0;
                double step = 0.02;

                int objectId = -1;
                // The search starts at the world centre and steps 0.02 right and 0.02 down per
                // probe, about 25 probes before x reaches 0.5.
                while (x < 0.5 && y > -0.5)
                {
                    Point screen = ConvertWorldToScreenCoords(new Point(x, y));
                    // Each probe asks the titler for the object at the screen point; (0, 0) probes
                    // screen (0.5, 0.5), the next probe screen (0.52, 0.52).
                    objectId = Adapter.Titler.GetObject(screen.X, screen.Y);

                    if (objectId == -1)
                        break;

                    x += step;
                    y -= step;
                }

                //Make sure its a sutable spot
                if (objectId == -1)
                {
                    worldPos = new Point(x, y);
                }
                else
                {
                    worldPos = new Point(0, 0);
                }
            }

            //Create the command
            ICreateTextLayerTitleCommand cmd = CreateTitleCommand<ICreateTextLayerTitleCommand>();
            if (cmd == null)
                return;

            // When _defaultText is empty the field gets a fixed literal for later calls and
            // InitialText is left unset this time; otherwise InitialText gets the translated
            // default.
            if (string.IsNullOrEmpty(_defaultText))
            { 
                _defaultText = "Your Text Here"; }
            else
            { 
                cmd.InitialText = _defaultText; 
            }


            //General Text Attributes
            IFontAttributesModel fontModel = FindRootModel().FindModel(typeof(IFontAttributesModel), true) as IFontAttributesModel;

            //Check to see if we have an active font
            int fontId = Adapter.Titler.GetCurrentFont();
            // An existing current font is reused; otherwise one is built from the font model,
            // using default size and family when the model's values are invalid and treating unset
            // italic, bold and underline as false.
            if (fontId == -1)
            {
                //Create a font based off the current settings in the font model
                if (fontModel != null)
                {
                    int fontsize = fontModel.IsFontSizeValid ? fontModel.FontSize : fontModel.DefaultFontSize;
                    string fontFamily = fontModel.IsFontFamilyValid ? fontModel.FontFamily : fontModel.DefaultFontFamily;
                    bool italic = fontModel.IsItalic != null ? fontModel.IsItalic.Value : false;
                    bool bold = fontModel.IsBold != null ? fontModel.IsBold.Value : false;
                    bool underline = fontModel.IsUnderline != null ? fontModel.IsUnderline.Value : false;

                    fontId = Adapter.Titler.CreateTextFont(fontFamily, fontsize, italic, bold, underline, fontModel.IsStrikeThrough);
                }
                else
                {
                    fontId = -1;  //the TitlerCommandRunner will set a default font if not specified otherwise
                }
            }

            // Alignment and text flow are copied only when a font model was found.
            if (fontModel != null)
            {
                cmd.TextAlignType = fontModel.TextAlignType;
                cmd.TextFlowType = fontModel.TextFlowType;
            }

            cmd.FontId = fontId;


            // The text-with-media feature decides between the titler's current combined look and a
            // new default look.
            if (IsTextLayerWithMediaSupported())
            {
                //Looks
                //We could use the cmd.LookID if it is -1 it will create a defualt look, but to combine the look with the copy look we will do it the following way
                cmd.LookId = Adapter.Titler.CalculateCurrentLook();
            }
            else
            {
                cmd.LookId = Adapter.Titler.CreateDefaultLook();
            }
            
            // The chosen world position is placed on the command after the look and font are
            // settled.
            cmd.PositionX = worldPos.X;
            cmd.PositionY = worldPos.Y;
            

            //Give the inlay focus
            InlayHasKeyboardFocus = true;

            //Execute it
            CommandSequence.Execute(cmd);
        }

        //has keyboard focus
        private bool _inlayerHasKeyboardFocus;
        /// <summary>
        /// Bindable flag that moves keyboard focus to the inlay; set true when adding a text layer,
        /// on mouse down and when text mode starts, and false in ResetModel.
        /// </summary>
        public bool InlayHasKeyboardFocus
        {
            get { return _inlayerHasKeyboardFocus; }
            set
            {
                _inlayerHasKeyboardFocus = value;
                OnPropertyChanged("InlayHasKeyboardFocus");
            }
        }
        #endregion add Text Layer

			#region add Shape Layer
        public ICommand AddShapeLayerCommand
        {
            get { return _addShapeLayerCmd; }
        }

        /// <summary>
        /// Blocks on the layer limit for one layer; the parameter must be a boxed ShapeTypes.
        /// </summary>
        private void AddShapeLayerExecute(object Parameter)
        {
            if (Adapter == null)
                return;

			if (CheckMaxLayerLimit(1)) return;

			if (!(Parameter is ShapeTypes)) return;
            ShapeTypes type = (ShapeTypes)Parameter;
            
			//Create the command
            ICreateShapeLayerTitleCommand cmd = CreateTitleCommand<ICreateShapeLayerTitleCommand>();

            if (cmd == null)
                return;

			cmd.ShapeType = type;
            // The new shape uses the titler's current look.
            cmd.LookId = Adapter.Titler.GetCurrentLook();
            // The shape is created at the world origin with width and height of 1 and a translated
            // layer name.
            cmd.PositionX = 0;
            cmd.PositionY = 0;
            cmd.Width = 1;
            cmd.Height = 1;
            cmd.LayerName = StringTranslator.GetString("Titler.ShapeLayer");
            //Execute it
            CommandSequence.Execute(cmd);
        }
        #endregion add Shape Layer

        #region TextLayerSelectWord
        public ICommand TextLayerSelectWordCommand
        {
            get { return _textLayerSelectWordCommand; }
        }

        /// <summary>
        /// Acts only in text mode; the titler picks the word, the command only asks for it.
        /// </summary>
        private void TextLayerSelectWordExecute(object parameter)
        {
            if (Adapter == null)
                return;

            if (Mode is TextMode)
            {
                ISelectTextLayerWordTitleCommand cmd = CreateTitleCommand<ISelectTextLayerWordTitleCommand>();
                if (cmd == null)
                    return;

                CommandSequence.Execute(cmd);
            }
        }
        #endregion TextLayerSelectWord

        #region TextLayerSelectAll
        public ICommand TextLayerSelectAllCommand
        {
            get { return _textLayerSelectAllCommand; }
        }

        /// <summary>
        /// Selects all letters of the active text layer, but only in text mode.
        /// </summary>
        private void TextLayerSelectAllExecute(object parameter)
        {
            if (Adapter == null)
                return;

            if (Mode is TextMode)
            {
                int totalCount = Adapter.Titler.TextLayer_GetLetterCount();

                ISelectTextLayerTextTitleCommand cmd = CreateTitleCommand<ISelectTextLayerTextTitleCommand>();

                if (cmd == null)
                    return;

                cmd.SelectStart = 0;
                cmd.SelectCount = totalCount;
                CommandSequence.Execute(cmd);
            }
        }
        #endregion TextLayerSelectAll

        #region TextLayerSelectLine
        public ICommand TextLayerSelectLineCommand
        {
            get { return _textLayerSelectLineCommand; }
        }

        /// <summary>
        /// Acts only in text mode; the titler picks the line to select.
        /// </summary>
        private void TextLayerSelectLineExecute(object parameter)
        {
            if (Adapter == null)
                return;

            //has to be text mode
            if (Mode is TextMode)
            {
                ISelectTextLayerLineTitleCommand cmd = CreateTitleCommand<ISelectTextLayerLineTitleCommand>();
                if (cmd == null)
                    return;

                CommandSequence.Execute(cmd);
            }
        }
        #endregion TextLayerSelectLine

        #region TextLayerSelectChar
        public ICommand TextLayerSelectCharCommand
        {
            get { return _textLayerSelectCharCommand; }
        }

        /// <summary>
        /// Selects one letter at the cursor, stepping back one when the cursor is on or past the
        /// last letter.
        /// </summary>
        private void TextLayerSelectCharExecute(object parameter)
        {
            if (Adapter == null)
                return;

            if (Mode is TextMode)
            {
                int totalCount = Adapter.Titler.TextLayer_GetLetterCount();
                int curCursor = Adapter.Titler.TextLayer_GetCurrentCursor();
                
                int index;

                // Example: with 5 letters, cursor 2 selects index 2, while cursor 4 or cursor 5
                // selects index 3 or 4 respectively.
                if (curCursor >= totalCount - 1)
                    index = curCursor - 1;
                else
                    index = curCursor;

                ISelectTextLayerTextTitleCommand cmd = CreateTitleCommand<ISelectTextLayerTextTitleCommand>();
                if (cmd == null)
                    return;

                cmd.SelectStart = index;
                cmd.SelectCount = 1;
                CommandSequence.Execute(cmd);
            }
        }
        #endregion TextLayerSelectChar

        #endregion Select Objects

        #region UI
        public ICommand SafeAreaCommand
        {
            get { return _SafeAreaCommand; }
        }

        /// <summary>
        /// Flips the safe area display in the titler; the button state follows later, when the
        /// titler reports ShowSafeAreas to OnTitleChangedUIThread.
        /// </summary>
        private void SafeAreaCommandExecute(object parameter)
        {
            if (Adapter == null)
                return;

            bool show = !Adapter.Titler.AreSafeAreasShown();

            Adapter.Titler.ShowSafeAreas(show);
        }
        #endregion

        /// <summary>
        /// Only a text mode has edits to commit; other modes are left alone.
        /// </summary>
        public void CommitTextCommand()
        {
            //Give the text mode the active text surface
            if (Mode != null && Mode is TextMode)
            {
                (Mode as TextMode).CommitTextEdits();
            }
        }

        #region Resolution
        public ICommand ResolutionCommand
        {
            get { return _resolutionCommand; }
        }

        /// <summary>
        /// Each execution flips ResolutionEditMode.
        /// </summary>
        private void ExecuteResolution(object parameter)
        {
            ResolutionEditMode = ! ResolutionEditMode;
        }

        private bool _resolutionEditMode;

        /// <summary>
        /// Raises PropertyChanged only when the value really changes.
        /// </summary>
        public bool ResolutionEditMode
        {
            get { return _resolutionEditMode; }
            set
            {
                if (value != _resolutionEditMode)
                {
                    _resolutionEditMode = value;
                    OnPropertyChanged("ResolutionEditMode");
                }
            }
        }

        /// <summary>
        /// Sends a video format change for the adapter's source as a command; the local VideoFormat
        /// is not set here and is re-read when the document refresh reports the source as modified.
        /// </summary>
        public void UpdateVideoFormatCommand(VideoFormat videoFormat)
        {
            //Check to see if we are changing
            if (videoFormat == VideoFormat)
                return;

            // Without an adapter there is no source to target.
            if (Adapter == null)
                return;

            //Create the command to set the video format
            Braveren.TaltaNia.Commands.ISetVideoFormatCommand cmd = _cmdReg.CreateCommand<Braveren.TaltaNia.Commands.ISetVideoFormatCommand>();

            cmd.VideoFormat = videoFormat;
            cmd.SetObject(this.Adapter.SourceID);
            // Any exception from running the command is swallowed, so a rejected format leaves the
            // current one in place without notice.
            try
            {
                CommandSequence.Execute(cmd);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the format cached by the VideoFormat property.
        /// </summary>
        public VideoFormat GetInlayVideoFormat()
        {
            return VideoFormat;
        }

        /// <summary>
        /// Reads the format of the inlay's video source at time zero, or the first preset when
        /// there is no inlay, and passes it through the VideoFormat setter's checks.
        /// </summary>
        private void OnGetVideoFormat()
        {
            //Update the VideoFormat
            VideoFormat videoFormat = M_Inlay != null ? M_Inlay.GetVideoSourceInfo(MTime.Zero).VideoFormat : VideoFormatPresets.Presets[0].VideoSourceInfo.VideoFormat;
            VideoFormat = videoFormat;
        }

        private VideoFormat _videoFormat;

        /// <summary>
        /// A new format is stored only when it differs and has pixel width, pixel height and pixel
        /// aspect; an incomplete format is dropped without notice.
        /// </summary>
        public VideoFormat VideoFormat
        {
            get { return _videoFormat; }
            private set
            {
                if (_videoFormat == value)
                    return;

                //Check to make sure we don't have invalid values
                if (!value.PixelX.HasValue || !value.PixelY.HasValue || !value.PixelAspect.HasValue)
                    return;

                // After storing, VideoFormat and FrameRate are announced, VideoFormatChanged is
                // raised, display quality is adjusted to the width and the inlay's aspect ratio is
                // refreshed.
                _videoFormat = value;
                OnPropertyChanged("VideoFormat");
                OnPropertyChanged("FrameRate");

                if (VideoFormatChanged != null)
                    VideoFormatChanged(this, _videoFormat);

                UpdatePlayerQuality((int) value.PixelX.Value);

                if (M_Inlay != null)
                    M_Inlay.UpdateAspectRatio();
            }
        }

        /// <summary>
        /// Picks the player's forced display quality from the horizontal resolution; does nothing
        /// without a player or for widths of zero or less.
        /// </summary>
        private void UpdatePlayerQuality(int resolutionX)
        {
            if (Player == null)
                return;

            if (resolutionX <= 0)
                return;

            IRuntime runtime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;
            // Example: a width of 1920 forces Auto unless the runtime runs full display quality
            // with low processing quality, in which case Full is forced; 1280 or less always
            // forces Full, as does a missing runtime service.
            if (runtime != null && resolutionX > 1280)
            {
                if (runtime.DisplayQuality != RTDisplayQuality.DQ_Full || runtime.ProcessingQuality != RTProcessingQuality.PQ_Low)
                {
                    Player.ForceDisplayQuality = RTDisplayQuality.DQ_Auto;
                    return;
                }
            }
            Player.ForceDisplayQuality = RTDisplayQuality.DQ_Full;
        }

        /// <summary>
        /// The reciprocal of the format's frame length; when the length is unassigned or not above
        /// zero, 29.97 is returned.
        /// </summary>
        public double FrameRate
        {
            get
            {
                MTime FrameLength = VideoFormat.FrameLength;
                if (FrameLength.IsAssigned && VideoFormat.FrameLength > 0)
                    return (double)(1 / VideoFormat.FrameLength);
                return 29.97;
            }
        }
        #endregion Resolution
        
        //Top level layers on which we can use commands
        //Like drag and drop.
        //Use this list instead of enumerating all layers and calling
        //gettopmostparent since it has caching and can be slow
        //on a lot of titles
        public IList<int> TopLevelLayers
        {
            // Loaded lazily from the titler on first read; without an adapter it stays null, so
            // callers must allow for null.
            get
            {
                if (_topLevelLayers == null)
                    UpdateLayers();
                return _topLevelLayers;
            }
            internal set { _topLevelLayers = value; }
        }

        /// <summary>
        /// Replaced as a whole by UpdateLayers; ResetModel clears it in place.
        /// </summary>
        private IList<int> _topLevelLayers;

        //Returns the layer name for a given ID
        public string GetLayerName(int ID)
        {
            // Returns an empty string without an adapter; otherwise the titler's name for the id.
            if (Adapter == null)
                return string.Empty;

            string s = Adapter.Titler.GetObjectName(ID);

            return s;
        }

        //Selected layers
        public List<int> SelectedLayers
        {
            // RefreshSelectedLayers refills this same list in place, which raises no
            // PropertyChanged; only assigning a new list does.
            get { return _selectedLayers; }
            internal set
            {
                _selectedLayers = value;
                OnPropertyChanged("SelectedLayers");
            }
        }
        
        /// <summary>
        /// Starts empty; commands read its count to decide whether they can execute.
        /// </summary>
        private List<int> _selectedLayers = new List<int>();

        /// <summary>
        /// Raised by RaiseDoneSelecting once a click selection has been resolved.
        /// </summary>
        public event Action DoneSelectingLayers;

        //Group support
        public bool EnableGroupSupport
        {
            // Written by UpdateGroupSupport whenever command states are refreshed; each set raises
            // PropertyChanged.
            get 
            { 
                return _enableGroupSupport; 
            }
            internal set 
            { 
                _enableGroupSupport = value;
                OnPropertyChanged("EnableGroupSupport");
            }
        }

        /// <summary>
        /// Collapsed unless the layer-group feature is enabled; IsGroupingSupported reads it, so it
        /// also gates the group, ungroup and regroup commands.
        /// </summary>
        public Visibility GroupingMenuItemVisibility
        {
            get 
            { 
                IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
                if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.PixieFeatureDonotDisableTitlerLayerGroupSupport))
	                return Visibility.Collapsed; 

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Setting this keeps the safe area toggle command's state in step with the titler.
        /// </summary>
        private bool IsSafeAreaShown
        {
            get { return _isSafeAreaShown; }
            set
            {
                _isSafeAreaShown = value;
                _SafeAreaCommand.State = value;
            }
        }

	#endregion IIMGPlayerModel interface

	#region Public
	/// <summary>
	/// Created in the constructor and set nowhere else.
	/// </summary>
	public IBasePlayerModel M_Inlay
	{
	    get;
	    private set;
	}
    #endregion Public

	#region Private
    private bool _enableGroupSupport = false;
	/// <summary>
	/// Filled from the string translator in the constructor; AddTextLayerExecute reads it for new
	/// text layers.
	/// </summary>
	private string _defaultText;

	//Command Handlers
	private ModelCommand _GroupCommand;
	private ModelCommand _UngroupCommand;
	private ModelCommand _RegroupCommand;
	private ModelCommand _AlignCommand;
	private ModelCommand _SpaceCommand;
	private ModelCommand _PositionCommand;
	private ModelCommand _OrderCommand;
	private ModelCommand _CutCommand;
	private ModelCommand _CutTextCommand;
	private ModelCommand _CutLayerCommand;
	private ModelCommand _CopyCommand;
	private ModelCommand _CopyLayerCommand;
	private ModelCommand _CopyTextCommand;
	private ModelCommand _DeleteTextCommand;
	private ModelCommand _DeleteLayerCommand;
	private ModelCommand _PasteCommand;
	private ModelCommand _PasteTextCommand;
	private ModelCommand _PasteLayerCommand;
	private ModelCommand _SelectLayerCommand;
	private ModelCommand _SelectNextLayerCommand;
	private ModelCommand _SelectAllLayersCommand;
	private ModelCommand _DeSelectAllLayersCommand;
	private ModelCommand _addTextLayerCmd;
	private ModelCommand _addShapeLayerCmd;
	private ModelCommand _textLayerSelectWordCommand;
	private ModelCommand _textLayerSelectAllCommand;
	private ModelCommand _textLayerSelectLineCommand;
	private ModelCommand _textLayerSelectCharCommand;
	/// <summary>
	/// A stateful command whose State shows whether safe areas are displayed.
	/// </summary>
	private StateModelCommand _SafeAreaCommand;
	private ModelCommand _resolutionCommand;
	#endregion Private

    /// <summary>
    /// Starts true, and that value is passed to the safe area command when the constructor creates
    /// it.
    /// </summary>
    private bool _isSafeAreaShown = true;
	#endregion MODEL

    /// <summary>
    /// Static, so it counts instances across the whole process; incremented in the constructor and
    /// decremented in Shutdown.
    /// </summary>
    private static uint _numberOfInstances = 0;
    /// <summary>
    /// Creates and nests the inlay before anything else, then the commands, then the starting mode,
    /// settings and asset type ids.
    /// </summary>
    public IMGPlayerModel()
	{
        _numberOfInstances++;
		//Create the player
        M_Inlay = ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();
		//Double click is not handled by the inlay
		M_Inlay.EnableDoubleClick = false;
		this.AddNestedModel(M_Inlay);
		// The subscription keeps Position, range, playing and full-screen state mirrored; Shutdown
		// removes it.
		M_Inlay.PropertyChanged += InlayChanged;

		//Create our commands
        _GroupCommand = new ModelCommand(GroupCommandExecute, GroupCommandCanExecute);
        _UngroupCommand = new ModelCommand(UngroupCommandExecute, UngroupCommandCanExecute);
        _RegroupCommand = new ModelCommand(RegroupCommandExecute, RegroupCommandCanExecute);
        _AlignCommand = new ModelCommand(AlignCommandExecute, AlignCommandCanExecute);
        _SpaceCommand = new ModelCommand(SpaceCommandExecute, SpaceCommandCanExecute);
        _PositionCommand = new ModelCommand(PositionCommandExecute, PositionCommandCanExecute);
        _OrderCommand = new ModelCommand(OrderCommandExecute, OrderCommandCanExecute);

        _CutCommand = new ModelCommand(CutCommandExecute, CutCommandCanExecute);
        _CutLayerCommand = new ModelCommand(CutLayerCommandExecute, CutLayerCommandCanExecute);
        _CutTextCommand = new ModelCommand(CutTextCommandExecute, CutTextCommandCanExecute);
        _CopyCommand = new ModelCommand(CopyCommandExecute, CopyCommandCanExecute);
        _CopyLayerCommand = new ModelCommand(CopyLayerCommandExecute, CopyLayerCommandCanExecute);
        _CopyTextCommand = new ModelCommand(CopyTextCommandExecute, CopyTextCommandCanExecute);
        _DeleteTextCommand = new ModelCommand(DeleteTextCommandExecute, DeleteCommandCanExecute);
        _DeleteLayerCommand = new ModelCommand(DeleteLayerCommandExecute, DeleteLayerCommandCanExecute);

        _PasteCommand = new ModelCommand(PasteCommandExecute, PasteCommandCanExecute);
        _PasteLayerCommand = new ModelCommand(PasteLayerCommandExecute, PasteLayerCommandCanExecute);
        _PasteTextCommand = new ModelCommand(PasteTextCommandExecute, PasteTextCommandCanExecute);

		//Select Layer
        _SelectLayerCommand = new ModelCommand(SelectLayerCommandExecute);
        _SelectNextLayerCommand = new ModelCommand(SelectNextLayerCommandExecute, SelectNextLayerCommandCanExecute);
        _SelectAllLayersCommand = new ModelCommand(SelectAllLayersCommandExecute);
		_DeSelectAllLayersCommand = new ModelCommand(DeSelectAllLayersCommandExecute);

		_addTextLayerCmd = new ModelCommand(AddTextLayerExecute);
        _addShapeLayerCmd = new ModelCommand(AddShapeLayerExecute);
        
        _textLayerSelectWordCommand = new ModelCommand(TextLayerSelectWordExecute);
        _textLayerSelectAllCommand = new ModelCommand(TextLayerSelectAllExecute);
        _textLayerSelectLineCommand = new ModelCommand(TextLayerSelectLineExecute);
        _textLayerSelectCharCommand = new ModelCommand(TextLayerSelectCharExecute);

        // The command's initial state is read from IsSafeAreaShown, true at this point.
        _SafeAreaCommand = new StateModelCommand(SafeAreaCommandExecute, null, IsSafeAreaShown);


        //Enable Resolution Command
        _resolutionCommand = new ModelCommand(ExecuteResolution);
		
		// Starts in selection mode at the origin with no object.
		Mode = new SelectionMode(this, new Point(0, 0), -1, MouseFeedbackTypes.None);

		ISettings settings = PublicInterface.Get<ISettings>();
		if (settings != null)
		{
			// Setting the stored value, true by default, through the property changes it from
			// false, which marks the mode dirty so the first mouse down builds a fresh mode.
			AltAdjustMode = settings.ReadSettingBool("IMGPlayerModel", "AltAdjustMode", true);
		}
		_defaultText = StringTranslator.GetString("TitleEditor.TextLayer.DefaultText");

        // Asset type ids are looked up once here and compared with dropped records in the
        // drag-and-drop handling.
        _titleMotionAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleMotion);
        _titleLookAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleLook);
        _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
        _videoAssetType = AssetDbHelper.GetTypeId("Video");
    }

    /// <summary>
    /// Fixed description string reported for this model.
    /// </summary>
    public override string Description
    {
        get { return "Title Player Model"; }
    }

    /// <summary>
    /// Tells listeners the player is gone, shuts down the base, unloads and unsubscribes the inlay,
    /// clears the player, saves AltAdjustMode and exits the current mode.
    /// </summary>
    public override bool Shutdown()
	{
        _numberOfInstances--;
        if (PlayerStatusChanged != null)
            PlayerStatusChanged(this, false, null);

		base.Shutdown();
		if (M_Inlay != null)
		{
			M_Inlay.Unload();
			M_Inlay.PropertyChanged -= InlayChanged;
		}
		// Clearing Player calls UpdatePlayerOnTransportModel, which does nothing with a null
		// player.
		if (Player != null)
		{
			Player = null;
		}

        ISettings settings = PublicInterface.Get<ISettings>();
        if (settings != null)
        {
            // Saved under the same key the constructor reads, so the choice persists between
            // sessions.
            settings.WriteSettingBool("IMGPlayerModel", "AltAdjustMode", AltAdjustMode);
        }

        ExitMode();
		MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(IMGPlayerModel).Name + " Model");
		return true;
	}

	/// <summary>
	/// Resolves a click at the last normalized mouse point into a selection; DoneSelectingLayers is
	/// raised at once or, after a command, from RefreshSelectedLayers.
	/// </summary>
	public void SelectLayersAtCurrentMousePoint()
	{
        if (Adapter == null)
            return;
		// Only Control alone or Shift alone counts as adding to the selection; Control and Shift
		// together do not.
		bool addToSelection = (((Keyboard.Modifiers == ModifierKeys.Control) ||
								(Keyboard.Modifiers == ModifierKeys.Shift)));

		int objectClicked = Adapter.Titler.GetObject(_lastNormPoint.X, _lastNormPoint.Y);
		// A click on empty space with nothing selected finishes at once; with a selection, a clear
		// command runs and the done event waits for the refresh.
		if (objectClicked == -1) // clicked on nothing, clear the selection
		{
			if (SelectedLayers.Count == 0)
			{
				RaiseDoneSelecting();
				return;
			}
			IClearObjectSelectionTitleCommand cmd = CreateTitleCommand<IClearObjectSelectionTitleCommand>();
			if (cmd == null)
				return;

			_raiseSelectDoneEvent = true;
			CommandSequence.Execute(cmd);
			return;
		}
		// Clicking a layer that is already selected keeps the selection and finishes at once.
		if (SelectedLayers.Contains(objectClicked))
		{
			RaiseDoneSelecting();
			return;
		}
		// A zero-size region at the click point selects the object under it.
		ISelectRegionTitleCommand cmd2 = CreateTitleCommand<ISelectRegionTitleCommand>();
		if (cmd2 == null)
			return;

		cmd2.Left = _lastNormPoint.X;
		cmd2.Top = _lastNormPoint.Y;
		cmd2.Width = 0;
		cmd2.Height = 0;
		cmd2.Toggle = false;

		// With the modifier held the region toggles the object into or out of the selection
		// instead of replacing it.
		if (addToSelection)
			cmd2.Toggle = true;

		// Asks RefreshSelectedLayers to raise DoneSelectingLayers after the titler reports the new
		// selection.
		_raiseSelectDoneEvent = true;
		CommandSequence.Execute(cmd2);

		//the rest will be done in refresh Selected layers
	}

	/// <summary>
	/// Resets the flag so later selection refreshes do not raise the event again.
	/// </summary>
	private void RaiseDoneSelecting()
	{
		if (DoneSelectingLayers != null)
			DoneSelectingLayers();

		_raiseSelectDoneEvent = false;
	}


	/// <summary>
	/// Converts an inlay pixel position into either scale coordinates (0 to 1, y down) or world
	/// coordinates (-0.5 to 0.5, y up, centre at 0).
	/// </summary>
	internal Point NormalizeXY(Point Position, NormalizeTypes NormalizeType)
	{
		if (NormalizeType == NormalizeTypes.scale)
		{
			// Before the inlay size is known, scale mode returns the centre (0.5, 0.5).
			if (InlaySize == Size.Empty)
				return new Point(.5, .5);

			// Example: on an 800 by 450 inlay, pixel (200, 150) gives (0.25, 0.333).
			double sx = Position.X / InlaySize.Width;
			double sy = Position.Y / InlaySize.Height;

			return new Point(sx, sy);
		}
		else if (NormalizeType == NormalizeTypes.world)
		{
			// Before the inlay size is known, world mode returns the origin.
			if (InlaySize == Size.Empty)
				return new Point(0, 0);

			// calculate normalized screen coordinates
			double sx = (Position.X / InlaySize.Width);
			// Y is flipped so up is positive: for pixel (200, 150) on 800 by 450, sy is (450 -
			// 150) / 450, about 0.667.
			double sy = (-Position.Y + InlaySize.Height) / InlaySize.Height;

			// calculate full screen (i.e. video) coordinates
			double x = sx - .5;
			// Shifting by 0.5 centres the result, so the example gives world (-0.25, 0.167).
			double y = sy - .5;

			return new Point(x, y);
		}

		// Any other NormalizeTypes value throws InvalidEnumArgumentException.
		throw new InvalidEnumArgumentException("non-supported enum value recieved: " + NormalizeType.ToString());
	}

	/// <summary>
	/// Maps world coordinates to screen scale coordinates; any axis outside -0.5 to 0.5 returns the
	/// screen centre.
	/// </summary>
	private Point ConvertWorldToScreenCoords(Point World)
	{
        // scene is always aligned with video frame 
        // so aspect does not matter
        // negative y moves up
        if (World.X < -.5 || World.X > .5 || World.Y < -.5 || World.Y > .5)
        {
            return new Point(.5, .5);

        }
        
        // Example: world (0.1, 0.2) becomes screen (0.6, 0.3), since y is flipped.
        return new Point(World.X + 0.5, 1.0 - World.Y - 0.5);
    }

    /// <summary>
    /// Inverse of ConvertWorldToScreenCoords; screen points outside 0 to 1 become the world origin.
    /// </summary>
    private Point ConvertScreenToWorldCoords(Point Screen)
    {
        if (Screen.X < 0 || Screen.X > 1 ||	Screen.Y < 0 || Screen.Y > 1)
        {
            return new Point(0, 0);
        }
        // Example: screen (0.6, 0.3) becomes world (0.1, 0.2).
        return new Point(Screen.X - 0.5, 0.5 - Screen.Y);
    }

	/// <summary>
	/// Set before a click selection command runs; RefreshSelectedLayers then raises
	/// DoneSelectingLayers and RaiseDoneSelecting clears it.
	/// </summary>
	bool _raiseSelectDoneEvent;
	#region Title Changed Handler
	/// <summary>
	/// Collects what changed over all notifications, then updates layers, selection and command
	/// states once, and finally decides whether text mode should start or end.
	/// </summary>
	public override void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
	{
        //Perf Critical Method, because it can be invoked many times with the 'InputId' parameter

		base.OnTitleChangedUIThread(changedArgs);

		bool selectedLayersChanged = false;
		bool selectionMaskChanged = false;
		bool topLevelLayerChanged = false;

		foreach(TitleChangedInfo title in changedArgs.ChangedObjectIds)
		{
			switch(title.type)
			{
					//New title
				case TitlerNotificationTypes.SceneChange:
					// A scene change reinitializes the whole model at once, inside the loop.
					InitializeModel();
					break;

					//Selection Changed
				case TitlerNotificationTypes.SelectSet:
					// Selection notifications count only for objects that are layers.
					if (IsObjectLayerType(title.ObjectId1))
					{
						selectedLayersChanged = true;
						selectionMaskChanged = true;
					}
					break;
	
				case TitlerNotificationTypes.ParameterChange:
					// A change to the 'input' parameter only marks the selection mask, so the text
					// mode check runs without rebuilding the layer list.
					if (title.Parameter != "input")
						selectedLayersChanged = true;
					selectionMaskChanged = true;
					break;

					//Layer deleted
				case TitlerNotificationTypes.ObjectDeleted:
					if (IsObjectLayerType(title.ObjectId1))
						topLevelLayerChanged = true;
					break;
	
					//Layers changed
				case TitlerNotificationTypes.ConnectionChanged:
					if (title.Parameter == "layers")
						topLevelLayerChanged = true;

					break;
	
					//Object Created
				case TitlerNotificationTypes.ObjectsCreated:
					topLevelLayerChanged = true;
					break;

				case TitlerNotificationTypes.ShowSafeAreas:
					//Update the button
					IsSafeAreaShown = (title.ObjectId1 == 0) ? false : true;
					break;
	
				//Don't Handle
				case TitlerNotificationTypes.Unknown:
				case TitlerNotificationTypes.ConnectionMoved:
				case TitlerNotificationTypes.NaturalPosition:
					break;
			}
		}

		// Layers are refreshed before the selection, so commands checked afterwards see both.
		if (topLevelLayerChanged)
			UpdateLayers();

		if (selectedLayersChanged)
		{
			RefreshSelectedLayers();

		}

		if (topLevelLayerChanged || selectedLayersChanged)
		{
			// Paste commands are not refreshed here; they follow clipboard actions instead.
			RefreshCmdCanExec();
		}


        // Activate Text Mode if an input selection is active.
        int text = -1;

        // Mode changes are considered only when the selection mask changed; without an adapter or
        // such a change the method ends here.
        if (selectionMaskChanged && Adapter != null)
        {
			text = Adapter.Titler.GetSelectedInputId();

            // Leaving the text input while in text mode drops back to selection mode at the last
            // mouse point.
            if (Mode is TextMode && text == -1)
            {
                ExitMode();
                Mode = new SelectionMode(this, _lastNormPoint, -1, MouseFeedbackTypes.None);
            }              
        }
        else
            return;   

        // Do not engage text mode when we, for instance, toggle of safe area.
        if (text == -1)
            return;

        // Do not engage text mode when we selected something else.
        if (!selectedLayersChanged)
            return;


        // Check whether we are in already in text mode.
		if (!(Mode is TextMode) || (Mode is TextMode && text != Mode.ID))
		{
			// Text mode starts, or restarts for a different input, only when an input is selected
			// and the layer selection changed.
			ExitMode();
			Mode = new TextMode(this, _lastNormPoint, text, MouseFeedbackTypes.Input, true);
			InlayHasKeyboardFocus = true;
		}
	}
	#endregion Title Changed Handler

	#region Reset Model
	/// <summary>
	/// Clears the selection and layer lists in place, removes keyboard focus and returns to
	/// selection mode.
	/// </summary>
	public override void	ResetModel()
	{
		//Clear some vars
		SelectedLayers.Clear();

		//topmostlayers could return null
		//so check against null
		if (TopLevelLayers != null)
			TopLevelLayers.Clear();

		// Focus is dropped before the mode changes.
		InlayHasKeyboardFocus = false;

		//Set the mode to normal
		ExitMode();
		Mode = new SelectionMode(this, _lastNormPoint, -1, MouseFeedbackTypes.None);
	}
	#endregion Reset Model
	
	#region Open Title
	/// <summary>
	/// Rebuilds selection, layers, command states and the video format from the titler, then
	/// chooses a mode; without an adapter nothing happens.
	/// </summary>
	public override void InitializeModel()
	{
		//Safety check
		if (Adapter == null)
			return;

		//Refresh 'Handles' & 'Can Execute'
		RefreshSelectedLayers();

		//Update layers
		UpdateLayers();
		
		//refresh CanExecute for all Commands
		RefreshCmdCanExec();

		//Update the Resolution
		OnGetVideoFormat();

		// only on first loading
		if (!_hasInitialized)
		{
			// set up first TextMode
			foreach (int id in TopLevelLayers)
			{
				// On first load the first top-level text layer in list order starts text mode with
				// keyboard focus; without one the current mode stays.
				if (Adapter.Titler.GetObjectType(id) == TitlerObjectTypes.Text)
				{
					ExitMode();
					Mode = new TextMode(this, new Point(0, 0), id, MouseFeedbackTypes.Input, true);
					InlayHasKeyboardFocus = true;
					break;
				}
			}
		}
		else
		{   // check whether we are already in text mode
            // On later loads the current text mode is kept when it already edits the selected
            // input; otherwise text or selection mode is rebuilt.
            int text = Adapter.Titler.GetSelectedInputId();
			if (text != -1 && Mode is TextMode && Mode.ID == text)
				InlayHasKeyboardFocus = true;
			else
			{
				ExitMode();
				if (text != -1)
				{
					Mode = new TextMode(this, _lastNormPoint, text, MouseFeedbackTypes.Input, true);
					InlayHasKeyboardFocus = true;
				}
				else
					Mode = new SelectionMode(this, _lastNormPoint, -1, MouseFeedbackTypes.None);
			}
		}
        // The safe area button is synced to the titler on each initialization.
        IsSafeAreaShown = Adapter.Titler.AreSafeAreasShown();

		//Now we have been initialized
		_hasInitialized = true;
	}
	#endregion Open Title

	#region Document Changed
	public override void	OnDocumentSet()
	{
	}

	/// <summary>
	/// Re-reads the document instead of trusting the change arguments.
	/// </summary>
	protected override void ForceDocumentUpdate()
	{
		//We have to do this so the 'Un'/'Re'do command
        //ChangedArgs is sometimes wrong
		UpdateDocument();
	}

	/// <summary>
	/// Metadata changes are skipped; any other change refreshes the document records.
	/// </summary>
	public override void	OnDocumentChangedUIThread(IDocument NewDocument, DocumentChangedEventArgs changedArgs)
	{
		//Call the base
		base.OnDocumentChangedUIThread(NewDocument, changedArgs);

		//If the change type is saved don't update the timecodes
		//This is because we keep the timecodes unselected
	    if ( changedArgs.ChangeType == DocumentChangeType.Metadata )
			return;

		//Update the DB Records
		UpdateDocument();
	}

	/// <summary>
	/// Refreshes the document and re-reads the video format when the adapter's source is among the
	/// modified objects; the first match is enough.
	/// </summary>
	private void UpdateDocument()
	{
		if (Document != null)
        {
		    IList<ObjectChangedInfo> OCI = Document.Refresh();

            if(Adapter != null)
			    foreach(ObjectChangedInfo i in OCI)
			        if (i.ChangeType == ObjectChangeType.Modified && i.ObjectId == Adapter.SourceID)
                    {
                        OnGetVideoFormat();
                        break;
                    }
        }
	}
	#endregion Document Changed
    
    #region Size
    /// <summary>
    /// The view reports the inlay's pixel size here; until then NormalizeXY uses its Size.Empty
    /// fallbacks.
    /// </summary>
    public void UpdateInlaySizeCommand(double x, double y)
	{
		InlaySize = new Size(x, y);
	}
	#endregion Size

	#region Mouse

	//Mouse Click
	//Data
	public virtual void MouseButtonDownCommand(Point Position, int ClickCount)
	{
        // Nothing happens without an adapter, not even focus.
        if (Adapter == null)
            return;
		//Give the inlay keyboard focus
		InlayHasKeyboardFocus = true;

        // Clicking during playback outside natural position pauses and turns natural position back
        // on before editing.
        if (IsPlaying && !Adapter.Titler.GetRenderNaturalPosition())
        {
            Pause();
            Adapter.Titler.SetRenderNaturalPosition(true, true);
        }
        
        // The click point is scale-normalized but not clamped, unlike mouse move and mouse up.
        _lastNormPoint = NormalizeXY(Position, NormalizeTypes.scale);

        // Zero offsets ask for the feedback exactly at the click point.
        MouseFeedbackTypes feedBack = Adapter.Titler.GetMouseFeedbackType(_lastNormPoint.X, _lastNormPoint.Y, 0, 0);		// relative to position, 0 means we are still exactly on position
		int id = Adapter.Titler.GetObject(_lastNormPoint.X, _lastNormPoint.Y);

		ResDebug.wPrintf(RD.User, RD.Info, "mouse down, object id = " + id + "\n");
		// is mode still valid for object id?
		if (Mode.ID != id || Mode.MouseFeedBackType != feedBack || _isModeDirty)
		{
			ResDebug.wPrintf(RD.User, RD.Info, "feedback type on mousedown = " + feedBack.ToString() + "\n");
			//Will the current mode support this?
			ExitMode();
			
			// The current mode is kept when the object, feedback and adjust setting are unchanged,
			// so the click goes to the same mode.
			_isModeDirty = false;

			// Example: a corner scale handle gives a HandleMode with false, a rotate or pivot
			// handle gives true, an input gives TextMode, and anything unknown is logged and falls
			// back to SelectionMode.
			switch (feedBack)
			{
				//Handle Mode
				case MouseFeedbackTypes.Handle_ScaleLT:
				case MouseFeedbackTypes.Handle_ScaleCT:
				case MouseFeedbackTypes.Handle_ScaleRT:
				case MouseFeedbackTypes.Handle_ScaleRC:
				case MouseFeedbackTypes.Handle_ScaleRB:
				case MouseFeedbackTypes.Handle_ScaleCB:
				case MouseFeedbackTypes.Handle_ScaleLB:
				case MouseFeedbackTypes.Handle_ScaleLC:
				case MouseFeedbackTypes.Handle_ScaleCC:
					Mode = new HandleMode(this, false, AltAdjustMode, _lastNormPoint, id, feedBack);
					break;
				case MouseFeedbackTypes.Handle_Rotate:
				case MouseFeedbackTypes.Handle_MovePivot:
					Mode = new HandleMode(this, true, AltAdjustMode, _lastNormPoint, id, feedBack);
					break;

				//Text Mode
				case MouseFeedbackTypes.Input:
					Mode = new TextMode(this, _lastNormPoint, id, feedBack, false);
					break;

				case MouseFeedbackTypes.None:
					Mode = new SelectionMode(this, _lastNormPoint, id, feedBack);
					break;

				//Unsupported Type
				default:
					string description = "TitlePlayerModel::MouseMove - unsupported mouse feed back type encountered: " + feedBack.ToString();
					ResDebug.wPrintf(RD.User, RD.Error, description + "\n");
					Mode = new SelectionMode(this, _lastNormPoint, id, MouseFeedbackTypes.None);
					break;
			}
		}

		//Send the event to the new mode
		//use pixels here for resolution independence
		Mode.OnMouseDown(_lastNormPoint, ClickCount);
	}
	
	/// <summary>
	/// Last normalized mouse position; shared by selection, text mode start and mode rebuilds.
	/// </summary>
	private Point _lastNormPoint = new Point(0,0);

	/// <summary>
	/// Normalizes and clamps the pointer before forwarding it to the current mode.
	/// </summary>
	public virtual void MouseMoveCommand(Point Position)
	{
		// Stored before the adapter check, so the last point is updated even when the event goes
		// no further.
		_lastNormPoint = NormalizeXY(Position, NormalizeTypes.scale);

		//NOTE: We must pass on the mouse move event for regions that do not exist - since they may have an object in the way (due to regions perimeters)
		if (Adapter == null && Mode != null)
			return;

		//Check the bounds of the mouse pointer
		_lastNormPoint = BoundsCheck(_lastNormPoint);

		//Send the event to the new mode
		//use pixels here for resolution independence
		Mode.OnMouseMove(_lastNormPoint);
	}

    /// <summary>
    /// Normalizes and clamps the pointer before forwarding it to the current mode.
    /// </summary>
    public virtual void MouseButtonUpCommand(Point Position)
	{
		_lastNormPoint = NormalizeXY(Position, NormalizeTypes.scale);

		//NOTE: We must pass on the mouse up event for regions that do not exist - since they may have an object in the way (due to regions perimeters)
        if (Adapter == null && Mode != null)
            return;

		//Check the bounds of the mouse pointer
		_lastNormPoint = BoundsCheck(_lastNormPoint);

        //Send the event to the new mode
		//use pixels here for resolution independence
		Mode.OnMouseUp(_lastNormPoint);
	}

	/// <summary>
	/// Clamps each axis to 0 to 1; Point is a struct, so the caller's value is not changed.
	/// Dragging to pixel (900, -20) on 800 by 450 gives (1.125, -0.044) and then (1.0, 0.0).
	/// </summary>
	private Point BoundsCheck(Point Position)
	{
		if (Position.X > 1.0)
		{
			Position.X = 1.0;
		}
		else if (Position.X < 0.0)
		{
			Position.X = 0.0;
		}

		if (Position.Y > 1.0)
		{
			Position.Y = 1.0;
		}
		else if (Position.Y < 0.0)
		{
			Position.Y = 0.0;
		}

		return Position;
	}
	#endregion Mouse
		
	#region Keyboard

	//Key
	//Data
	public virtual void KeyDownCommand(System.Windows.Input.Key Key, System.Windows.Input.Key SystemKey, System.Windows.Input.ModifierKeys Modifiers, bool IsRepeatedKey)
	{
		// Holding Ctrl+T turns natural position off on the first press only, repeats are ignored,
		// and the key is still passed to the mode.
		if (Adapter == null && Mode != null)
			return;

		//Tempory natural position
	    if (Key == System.Windows.Input.Key.T && Modifiers == ModifierKeys.Control && IsRepeatedKey == false)
	    {
	        LeaveNaturalPositionCommand();
	    }

		//Send the event to the new mode
		Mode.OnKeyDown(Key, SystemKey, Modifiers);
	}

	//Data
	public virtual void KeyUpCommand(System.Windows.Input.Key Key, System.Windows.Input.Key SystemKey, System.Windows.Input.ModifierKeys Modifiers)
	{
		// Releasing T restores natural position, whatever modifiers are held; key up is not
		// forwarded to the mode.
		if (Adapter == null && Mode != null)
			return;

		//Tempory natural position
		if (Key == System.Windows.Input.Key.T)
		{
			SetNaturalPositionCommand();
		}
	}
	#endregion Keyboard

	#region Input Method Handling
	/// <summary>
	/// Composed text goes to the current mode only when there is an adapter, text and a mode.
	/// </summary>
	public virtual void TextCompositionInputCommand(string Text)
	{
		if (Adapter == null || Text == null || Mode == null) 
			return;

		//Send the event to the new mode
		Mode.OnTextCompositionInput(Text);
	}
	#endregion Input Method Handling

	#region Other
	/// <summary>
	/// Converts a pixel position to scale coordinates and returns the object there, or -1 without
	/// an adapter.
	/// </summary>
	public int GetObjectIdAtPosition(Point Position)
	{
        if (Adapter == null)
            return -1;

        Point p = NormalizeXY(Position, NormalizeTypes.scale);

        int ObjectID = Adapter.Titler.GetObject(p.X, p.Y);

		return ObjectID;
	}

	/// <summary>
	/// Returns Unknown for -1 or without an adapter, which drop handling treats as empty space.
	/// </summary>
	public TitlerObjectTypes GetObjectTypeFromId(int ID)
	{
		if (ID == -1 || Adapter == null)
			return TitlerObjectTypes.Unknown;

		return Adapter.Titler.GetObjectType(ID);
	}

    /// <summary>
    /// False without an adapter; otherwise the titler decides.
    /// </summary>
    public bool DoesLayerAcceptLooks(int LayerID)
    {
        if (Adapter == null)
            return false;

        return Adapter.Titler.DoesObjectAcceptLooks(LayerID);
    }

    /// <summary>
    /// Depends only on the text-with-media feature flag.
    /// </summary>
    private bool IsTextLayerWithMediaSupported()
    {
        IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
        if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.PixieFeature_Title50_5))
            return false;
        
        return true;
    }

    /// <summary>
    /// With the feature on every layer qualifies; with it off text layers are refused, and so is
    /// everything when there is no adapter.
    /// </summary>
    public bool IsLooksWithMediaSupported(int LayerID)
    {
        IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
        if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.PixieFeature_Title50_5))
        {
            if (Adapter == null)
                return false; 

            if (Adapter.Titler.GetObjectType(LayerID) == TitlerObjectTypes.Text )
                return false;   
        }
        return true; 
    }

	//The layer types that we can add motion to
	public bool DoesTypeAcceptMotion(TitlerObjectTypes type)
	{
		// Only groups, shapes, media and text layers can take motion.
		if (type == TitlerObjectTypes.Group || type == TitlerObjectTypes.Shape || type == TitlerObjectTypes.Media || type == TitlerObjectTypes.Text )
			return true;
		return false;
	}

    /// <summary>
    /// Handles a drop in stages: a look, then a motion, then media replacement or a new shape layer
    /// with media; only the media stages return true.
    /// </summary>
    public bool AddDbObjectsToInlayCommand(int ObjectIdDroppedOn, IList<IDbObject> DbObjectsDropped, Point Pos)
	{
 		if (DbObjectsDropped.Count > 0)
 		{
            //FIRST CHECK FOR TITLE LOOK
            int ReqIndex = IndexofDbAssetType(_titleLookAssetType, DbObjectsDropped);
            // Example: dropping a look onto a shape that accepts looks applies it and goes on;
            // with only a look dropped the method still returns false.
            if (ReqIndex != -1 && DoesLayerAcceptLooks(ObjectIdDroppedOn) && IsLooksWithMediaSupported(ObjectIdDroppedOn))
            {
                IApplyLookTitleCommand ApplyLookCommand = CreateTitleCommand<IApplyLookTitleCommand>();
                if (ApplyLookCommand == null)
                    return false;

                IDbObject DbObject = DbObjectsDropped[ReqIndex];
                DbFxRecord DbFxRecord = DbObject.Record as DbFxRecord;

                IEffectManager FxMan = PublicInterface.Get<IEffectManager>();
                // The operator is built from the record's engine, effect and UI guids.
                OperatorId OperatorId = new OperatorId(DbFxRecord.EngineGuid, DbFxRecord.EffectGuid, DbFxRecord.UIGuid);

                ApplyLookCommand.Operator = OperatorId;
                ApplyLookCommand.Simulate = false;
                IList<int> ObjectIds = new List<int>();
                ObjectIds.Add(ObjectIdDroppedOn);
                ApplyLookCommand.ObjectIds = ObjectIds;   
                CommandSequence.Execute(ApplyLookCommand);
            }
            
            //NEXT FOR TITLE MOTION (X_TALE EFFECT)
            TitlerObjectTypes InlayObjectTypeDroppedOn = GetObjectTypeFromId(ObjectIdDroppedOn);
            ReqIndex = IndexofDbAssetType(_titleMotionAssetType, DbObjectsDropped);
            // Motion is added only to layer types that DoesTypeAcceptMotion allows.
            if (ReqIndex != -1 && DoesTypeAcceptMotion(InlayObjectTypeDroppedOn))
            {
                IAddMotionTitleCommand AddMotionCommand = CreateTitleCommand<IAddMotionTitleCommand>();
                if (AddMotionCommand == null)
                    return false;

                IDbObject DbObject = DbObjectsDropped[ReqIndex];
                DbFxRecord DbFxRecord = DbObject.Record as DbFxRecord;

                IEffectManager FxMan = PublicInterface.Get<IEffectManager>();
                OperatorId OperatorId = new OperatorId(DbFxRecord.EngineGuid, DbFxRecord.EffectGuid, DbFxRecord.UIGuid);

                AddMotionCommand.Operator = OperatorId;
                AddMotionCommand.MotionName = DbFxRecord.DisplayName;
                IList<int> ObjectIds = new List<int>();
                ObjectIds.Add(ObjectIdDroppedOn);
                AddMotionCommand.ObjectIds = ObjectIds;
                CommandSequence.Execute(AddMotionCommand);
            } 

            //NEXT FOR MEDIA CASE
            int PictureReqIndex = IndexofDbAssetType(_pictureAssetType, DbObjectsDropped);
            int VideoReqIndex = IndexofDbAssetType(_videoAssetType, DbObjectsDropped);
            
            //Allow dropping a picture or video over a media layer

            
            //proceed only if required db object present
            if (PictureReqIndex != -1 ||  VideoReqIndex != -1)
            {
                //Change the media
                if (DoesLayerAcceptLooks(ObjectIdDroppedOn) && IsLooksWithMediaSupported(ObjectIdDroppedOn))
                {
                    // When both a picture and a video were dropped, the picture is used.
                    if (PictureReqIndex != -1)
                    {
                        IDbObject DbObject = DbObjectsDropped[PictureReqIndex];
                        DbFileRecord DbFileRecord = DbObject.Record as DbFileRecord;

                        //Command
                        IApplyImageToFaceDetailTitleCommand cmd = CreateTitleCommand<IApplyImageToFaceDetailTitleCommand>();
                        if (cmd == null)
                            return false;

                        // Picture media is applied at zero pixel size with the record's full path
                        // and an insert info for its guid.
                        cmd.MediaPath = DbFileRecord.FullPath;
                        cmd.ObjectId = ObjectIdDroppedOn;
                        cmd.PixelHeight = 0;
                        cmd.PixelWidth = 0;

                        //Add the insert info
                        RecordInsertInfo insertInfo = new RecordInsertInfo(DbFileRecord.Guid);
                        cmd.AddInsertInfo(insertInfo);

                        //Execute it
                        CommandSequence.Execute(cmd);
                    }
                    else //it can't be something else than video (else-condition)
                    {
                        IDbObject DbObject = DbObjectsDropped[VideoReqIndex];
                        DbRecord DbRecord = DbObject.Record;
                        RecordInsertInfo InsertInfo = null;
                        SceneInsertInfo sceneInsetrInfo = null;

                        //It is just a preview of video take the medi file 
                        string preFullPath = "Unknown";

                        //The DbRecord passed has it's super record as the video record
                        if (DbRecord is DbSubRecord && (DbRecord.StatusFlags & (DbRecordStatusFlags.Scene)) == DbRecordStatusFlags.Scene)
                        {
                            DbSubRecord dbSubRecord = (DbSubRecord)DbRecord;
                            uint[] subIdPaths = new uint[dbSubRecord.SubIdPath.Length];

                            for (uint i = 0; i < dbSubRecord.SubIdPath.Length; i++)
                                subIdPaths[i] = (uint)dbSubRecord.SubIdPath[i];

                            sceneInsetrInfo = new SceneInsertInfo(dbSubRecord.SuperRecordId, subIdPaths, MTime.Unassigned, MTime.Unassigned);
                            
                            //also extract full path
                            var preview = dbSubRecord.SuperRecord as DbFileRecord;
                            if (preview != null)
                                preFullPath = preview.FullPath;
                        }
                        else
                        {
                            InsertInfo = new RecordInsertInfo(DbRecord.Guid, MTime.Unassigned, MTime.Unassigned);

                            var temp = DbRecord as DbFileRecord;
                            if (temp != null)
                                preFullPath = temp.FullPath;
                        }

                        //Command
                        IApplyImageToFaceDetailTitleCommand cmd = CreateTitleCommand<IApplyImageToFaceDetailTitleCommand>();
                        if (cmd == null)
                            return false;


                        cmd.MediaPath = preFullPath;
                        cmd.ObjectId = ObjectIdDroppedOn;
                        cmd.PixelHeight = 0;
                        cmd.PixelWidth = 0;

                        //Add the insert info
                        //Either the record insert info or the scene insert info
                        if (InsertInfo != null)
                            cmd.AddInsertInfo(InsertInfo);
                        else if (sceneInsetrInfo != null)
                            cmd.AddInsertInfo(sceneInsetrInfo);

                        //Execute it
                        CommandSequence.Execute(cmd);
                    }
                    return true;
                }
            }
        
			//OR create a new shape layer with media
		 	if(( VideoReqIndex != -1 || PictureReqIndex !=-1) && InlayObjectTypeDroppedOn == TitlerObjectTypes.Unknown)
			{
				AddShapeLayerWithMediaCommand(DbObjectsDropped, Pos);
				return true;
			}
 		}

        return false;
	}

    /// <summary>
    /// Returns the index of the first object whose record has the given type, skipping null
    /// records: for [look, picture, picture] and the picture type it returns 1; with no match, -1.
    /// </summary>
    private int IndexofDbAssetType(uint DbAssetType, IList<IDbObject> DbObjects)
    {
        int x = 0;
        foreach (IDbObject DbObject in DbObjects)
        {
            if (DbObject.Record != null && DbObject.Record.AssetType == DbAssetType)
                return x;
            x++;
        }
        return -1;
    }

    /// <summary>
    /// Same test as IndexofDbAssetType, reporting only whether any match exists.
    /// </summary>
    public bool DbObjectsContains(uint DbAssetType, IList<IDbObject> DbObjects)
    {
        foreach (IDbObject DbObject in DbObjects)
        {
            if (DbObject.Record != null && DbObject.Record.AssetType == DbAssetType)
                return true;
        }
        return false;
    }

    #endregion Other

    #region undo

	/// <summary>
	/// Returns the description from QueryWindInfo(-1) when there is anything to undo, otherwise an
	/// empty string.
	/// </summary>
	public string GetNextUndoLabel()
	{
		if (CommandSequence.UndoCount > 0)
		{
			IWindInfo nextUndo = CommandSequence.QueryWindInfo(-1);
			return nextUndo.Description;
		}
		return string.Empty;
	}

	#endregion undo

    /// <summary>
    /// True sets no-seek monitoring and ReSeekOnly, writing each only when it differs; false
    /// restores default monitoring and Compile, the mode OpenPlayer sets.
    /// </summary>
    public void SetPlayerSimulateMode(bool simulate)
    {
        if (Player == null)
            return;

        if (simulate)
        {
            if(Player.SeekMonitor != eSeekMonitor.SM_NoSeek)
                Player.SeekMonitor = eSeekMonitor.SM_NoSeek;
            if (Player.SimulateMode != eSimulateMode.SM_ReSeekOnly)
            {
                Player.SimulateMode = eSimulateMode.SM_ReSeekOnly;
            } 
        }
        else
        {
            Player.SeekMonitor = eSeekMonitor.SM_Default ;
            Player.SimulateMode = eSimulateMode.SM_Compile;
        }
    }

    /////////////////////////////////////////////////////////////////////////
	#region Selection

	private void RefreshSelectedLayers()
	{
        // Without an adapter the list and the same-parent flag keep their previous values.
        if (Adapter == null)
            return;

		uint selectedCount = Adapter.Titler.GetSelectedObjectCount();
		// The flag starts true, so an empty or single selection counts as sharing a parent.
		_doSelectedLayersHaveSameParent = true;
        SelectedLayers.Clear();

		//Get all the selected layers
        Nullable<int> lastParent = null;
		// Example: layers A and B under parent 1 and C under parent 2 clear the flag at C, yet all
		// three stay in the list.
		for (uint i = 0; i < selectedCount; i++)
		{
			int layerId = Adapter.Titler.GetSelectedObject(i);
			SelectedLayers.Add(layerId);
			
			//Find if they all have the same parent
			int parent = Adapter.Titler.GetParent(layerId);

			// The first layer sets the parent. A mismatch clears the flag, and the scan goes on
			// so the list holds every selected layer.
			if (lastParent != null)
			{
				if (lastParent != parent || lastParent == null)
				{
					_doSelectedLayersHaveSameParent = false;
					continue;
				}
			}
			lastParent = parent;
		}

		// DoneSelectingLayers fires only when a click selection asked for it.
		if (_raiseSelectDoneEvent)
			RaiseDoneSelecting();
	}
    #endregion Selection
    
	/// <summary>
	/// False until InitializeModel finishes once; it decides between first-load and later mode
	/// setup.
	/// </summary>
	private bool _hasInitialized;

    /// <summary>
    /// These four ids are filled in the constructor and used to classify dropped records.
    /// </summary>
    private uint _titleMotionAssetType;
    private uint _titleLookAssetType;
    private uint _pictureAssetType;
    private uint _videoAssetType;

	//Called every time something changes - Only updates the 'Can Execute'
	protected virtual void RefreshCmdCanExec()
	{
		//This method is allways called when something
		//else changes e g selection changed, title changed, open title.
		//this is all the needed case for can execute cmds
		using (new GBMess(RD.User, RD.Perf, "RefreshCmdCanExec - all can execs"))
		{
			//Grouping
			_GroupCommand.OnCanExecuteChanged();
			_UngroupCommand.OnCanExecuteChanged();
			_RegroupCommand.OnCanExecuteChanged();
			_AlignCommand.OnCanExecuteChanged();
			_SpaceCommand.OnCanExecuteChanged();
			_PositionCommand.OnCanExecuteChanged();
			_OrderCommand.OnCanExecuteChanged();

			_CutCommand.OnCanExecuteChanged();
			_CutLayerCommand.OnCanExecuteChanged();
			_CutTextCommand.OnCanExecuteChanged();
			_CopyCommand.OnCanExecuteChanged();
			_CopyLayerCommand.OnCanExecuteChanged();
			_CopyTextCommand.OnCanExecuteChanged();
			_DeleteTextCommand.OnCanExecuteChanged();
			_DeleteLayerCommand.OnCanExecuteChanged();

			// Group support is updated last, from the can-execute results of the group commands.
			UpdateGroupSupport();
		}
	}

	/// <summary>
	/// Called after every cut and copy, since only the clipboard changes their outcome.
	/// </summary>
	private void RefreshPasteCmdCanExec()
	{
		using (new GBMess(RD.User, RD.Perf, "PasteCommand Can Execute"))
		{
			_PasteCommand.OnCanExecuteChanged();
			_PasteLayerCommand.OnCanExecuteChanged();
			_PasteTextCommand.OnCanExecuteChanged();
		}
	}

	//Top layers
	private void UpdateLayers()
	{
		// Without an adapter the current list stays, which may be null.
		if (Adapter == null)
			return;

		//Update the top level layers
        TopLevelLayers = Adapter.Titler.GetTopLevelLayers();

		//Update our can execute
		_SelectNextLayerCommand.OnCanExecuteChanged();
		// Selecting the next layer and ordering depend on the top-level list, so their states are
		// refreshed with it.
		_OrderCommand.OnCanExecuteChanged();
	}

    /// <summary>
    /// Copies the five mirrored inlay properties; IsPlaying goes through its private setter, which
    /// may rewind the transport when playback stops.
    /// </summary>
    private void InlayChanged(object sender, PropertyChangedEventArgs e)
	{
		switch (e.PropertyName)
		{
			case "StartPos":
				StartPos = M_Inlay.StartPos;
				break;
			case "EndPos":
				EndPos = M_Inlay.EndPos;
				break;
			case "Position":
				Position = M_Inlay.Position;
				break;
			case "IsPlaying":
				IsPlaying = M_Inlay.IsPlaying;
				break;
			case "IsFullScreen":
				IsFullScreen = M_Inlay.IsFullScreen;
				break;
			default:
				break;
		}
	}

    #region create media layers

		//Add the media layer
        private void AddMediaLayerCommand(IList<IDbObject> DbObjectsDropped, Point Pos)
        {
            if (Adapter == null)
                return;

			if (CheckMaxLayerLimit(DbObjectsDropped.Count)) return;

            //Convert point to world coords and make sure in view
            Point worldPos = NormalizeXY(Pos, NormalizeTypes.world);

            double PositionX = worldPos.X;
            double PositionY = worldPos.Y;

            List<IMediaLayerParameters> ListOfIMediaLayerParameters = new List<IMediaLayerParameters>();

            foreach (IDbObject DbObject in DbObjectsDropped)
            {
                //We can drag only media layer records
                DbFileRecord MediaRecord = DbObject.Record as DbFileRecord;

                if (MediaRecord != null)
                {
                    if (MediaRecord.AssetType == _pictureAssetType
                        || MediaRecord.AssetType == _videoAssetType)
                    {
                        //Create Media layer params
                        IMediaLayerParameters LayerParams = ClassTypeImplementingInterface.CreateInstance<IMediaLayerParameters>();

                        LayerParams.MediaFileName = MediaRecord.FullPath;
                        LayerParams.Width = 0.1;
                        LayerParams.Height = 0.1;
                        LayerParams.PositionX = PositionX;
                        LayerParams.PositionY = PositionY;

                        ListOfIMediaLayerParameters.Add(LayerParams);

                        PositionX += 0.02;
                        PositionY -= 0.02;
                    }
                }
            }

            //Create Media layer command
            ICreateMediaLayersTitleCommand CreateMediaLayerCommand = CreateTitleCommand<ICreateMediaLayersTitleCommand>();
            if (CreateMediaLayerCommand == null)
                return;

            CreateMediaLayerCommand.MediaLayersParameters = ListOfIMediaLayerParameters;
            CommandSequence.Execute(CreateMediaLayerCommand); 
        }

		//Add a media layer with shape layer command
        private void AddShapeLayerWithMediaCommand(IList<IDbObject> DbObjectsDropped, Point Pos)
		{
            // Creates one rectangle shape layer at the drop point holding every dropped picture or
            // video, with one parameter object and one insert info per media record.
            if (Adapter == null)
                return;

			// The limit counts every dropped object, including ones that are not media.
			if (CheckMaxLayerLimit(DbObjectsDropped.Count)) return;

			//Convert point to world coords and make sure in view
			Point worldPos = NormalizeXY(Pos, NormalizeTypes.world);

			List<IShapeLayerMediaParameters> ListOfIMediaLayerParameters = new List<IShapeLayerMediaParameters>();
				
			ICreateShapeLayersWithMediaTitleCommand CreateMediaLayerCommand = CreateTitleCommand<ICreateShapeLayersWithMediaTitleCommand>();
			if (CreateMediaLayerCommand == null)
				return;

			foreach (IDbObject DbObject in DbObjectsDropped)
			{
				//We can drag only media layer records
				DbRecord record = DbObject.Record;
				
				if (record != null
					&& ( record.AssetType == _pictureAssetType
					|| record.AssetType == _videoAssetType))
				{
				    var dbSubRecord=record as DbSubRecord;
                    RecordInsertInfo InsertInfo=null;
                    SceneInsertInfo SceneInsertInfo = null;
                    
                    //record could be a sub record of a video type
                    if ((dbSubRecord!=null)&&((dbSubRecord.StatusFlags & (DbRecordStatusFlags.Scene)) == DbRecordStatusFlags.Scene))
				    {
						uint[] subIdPaths = new uint[dbSubRecord.SubIdPath.Length];

						for (uint i = 0; i < dbSubRecord.SubIdPath.Length; i++)
							subIdPaths[i] = (uint)dbSubRecord.SubIdPath[i];

						SceneInsertInfo = new SceneInsertInfo(dbSubRecord.SuperRecordId, subIdPaths, MTime.Unassigned, MTime.Unassigned);
				    }
				    else
				    {
                        InsertInfo = new RecordInsertInfo(record.Guid, MTime.Unassigned, MTime.Unassigned);
				    }

					//Create Media layer params
					IShapeLayerMediaParameters LayerParams = ClassTypeImplementingInterface.CreateInstance<IShapeLayerMediaParameters>();
					LayerParams.MediaFileName = "Obsolete - Not Used";
					ListOfIMediaLayerParameters.Add(LayerParams);

					//Add the insert info
					//Either the record insert info or the scene insert info
					if (InsertInfo != null)
						CreateMediaLayerCommand.AddInsertInfo(InsertInfo);
					else if (SceneInsertInfo != null)
						CreateMediaLayerCommand.AddInsertInfo(SceneInsertInfo);
				}
			}

			//Add the final params
			CreateMediaLayerCommand.ShapeType = ShapeTypes.Rectangle;
			// The layer name comes from the string translator.
			CreateMediaLayerCommand.LayerName = StringTranslator.GetString("Titler.ShapeLayer");

			CreateMediaLayerCommand.PositionX = worldPos.X;
			CreateMediaLayerCommand.PositionY = worldPos.Y;

			CreateMediaLayerCommand.ShapeLayersMediaParameters = ListOfIMediaLayerParameters;
			CommandSequence.Execute(CreateMediaLayerCommand);
		}   
        #endregion create media layers

        #region layer limits
        /// <summary>
        /// Returns true when creating the given number of layers must be refused; with 7 layers and
        /// 2 new ones, 9 exceeds the cap of 8, so a message box is shown.
        /// </summary>
        private bool CheckMaxLayerLimit(int createLayerCount)
        {

			IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
			// When the limit feature is switched off no limit applies.
			if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.PixieFeatureDonotApplyTitlerLayerLimit))
			{
				// Without an adapter creation is refused without showing a message.
				if (Adapter == null)
					return true;

				int curLayerCount = Adapter.Titler.GetLayerCount();

				//Max layer limit
				if (curLayerCount + createLayerCount > _max_layers_allowed)
				{
					string c = StringTranslator.GetString("Titler.MaxLayerLimit");
					string m = StringTranslator.GetString("Titler.MaxLayerLimitCaption");
					BraverenMessageBox.Show(Application.Current.MainWindow, c, m, MessageBoxButton.OK);
		
					return true;
				}
			}
            return false;
        }
        #endregion layer limits

        #region Group Support

        /// <summary>
        /// Grouping is available exactly when the grouping menu item is visible.
        /// </summary>
        private bool IsGroupingSupported()
        {
            if (GroupingMenuItemVisibility == Visibility.Visible)
                return true;

            return false;
        }

        /// <summary>
        /// Recomputed by RefreshSelectedLayers; false until the first refresh.
        /// </summary>
        private bool _doSelectedLayersHaveSameParent = false;

        /// <summary>
        /// Enables the group menu when any of group, ungroup or regroup could run right now.
        /// </summary>
        private void UpdateGroupSupport()
        {
            if(GroupCommandCanExecute(null) || UngroupCommandCanExecute(null) || RegroupCommandCanExecute(null))
            {
                EnableGroupSupport = true;
            }
            else
            {
                EnableGroupSupport = false;
            }
        }
	    #endregion Group Support

        /// <summary>
        /// Writes both marks to the transport, or does nothing when no transport is set.
        /// </summary>
        private void UpdateMarkInOutOnTransportModel(MTime newMarkIn, MTime newMarkOut)
        {
            if (_transportModel != null)
            {
                _transportModel.MarkIn = newMarkIn;
                _transportModel.MarkOut = newMarkOut;
            }
        }
    }
}
