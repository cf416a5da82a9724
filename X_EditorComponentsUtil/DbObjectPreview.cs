/*
 * Drives an inline media preview for a library object, clip or document. It places a player view,
 * a scrubber and an owner-supplied play button into the containers handed in through Init.
 * SetState is the control entry: each state shows or hides those three pieces and stops, resets or
 * starts playback. The player model is created lazily by InitPreviewModel on first use of any
 * player-facing member. The previewed item is pushed into the model by EnsurePreviewModelClip only
 * while _needSetClip is set, which assigning PreviewedItem or creating a model turns on. Inactive
 * tears the model and views down so the next access rebuilds them, and model changes are re-raised
 * as IsPlaying and IsFullScreen notifications.
 */
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

using Braveren.AppFramework.WPF.Controls;

using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// What a pain, we can't simply handle mouse click events from wpf, because the player is opengl
    /// Solution: let the owner pass in the buttons
    /// </summary>
    public class DbObjectPreview : INotifyPropertyChanged
    {
        /// <summary>
        /// Each value is a combination of scrubber, play button and preview visibility plus a
        /// playback action, applied by SetState; Uninitialized has no case there, so selecting it
        /// only changes the stored state.
        /// </summary>
        public enum State
        {
            Uninitialized,
            Inactive,

            Hidden,
            ReadyReset,
            ReadyShowPreview,
            ShowPreviewOnly,
            Playing,
            Scrubbing
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // output
        public bool IsPlaying { get { return _previewModel != null && _previewModel.IsPlaying; } }
        /// <summary>
        /// False until a model exists, so reading this never creates the player.
        /// </summary>
        public bool IsClipLoaded { get { return _previewModel != null && _previewModel.M_Player.IsAssetLoaded; } }
        /// <summary>
        /// While true, IsVisualAsset accepts every record, so audio assets get the real player view
        /// and size instead of the blank placeholder.
        /// </summary>
        public bool IsShowingAudioPreview { get; set; }
        // Set by the owner while the preview runs in safe mode; it then sets the preview up itself.
        public bool InSafeMode { get; set; }
        // True while the player model is being created and initialized.
        public bool IsInitializing { get; private set; }
        /// <summary>
        /// Reading this can create the model and load the clip as a side effect. Non-visual records
        /// and a missing item report 0x0.
        /// </summary>
        public System.Windows.Size OriginalSize
        {
            get
            {
                EnsurePreviewModelClip(); // if someone query originalsize, we will need to load and prepare the clip
                if (_previewModel == null || PreviewedItem == null || ((PreviewedDbItem != null) && !IsVisualAsset(PreviewedDbItem.Record)))
                    return new System.Windows.Size(0, 0);
                else
                {
                    System.Windows.Size size =  _previewModel.M_Player.OriginalSize;
                    // Only when both sides are zero does the player's size fall back to 200x200; a
                    // 0x480 size is returned as is.
                    if (size.Width == 0 && size.Height == 0)
                        return new System.Windows.Size(200, 200);
                    else
                        return size;
                }
            }
        }
        /// <summary>
        /// Like OriginalSize, this may load the clip first; a missing item or a non-visual record
        /// reports a neutral ratio of 1.
        /// </summary>
        public double AspectRatio
        {
            get
            {
                EnsurePreviewModelClip(); // if someone query originalsize, we will need to load and prepare the clip
                if (PreviewedItem == null || ((PreviewedDbItem != null) && !IsVisualAsset(PreviewedDbItem.Record)))
                    return 1;
                return _previewModel.M_Player.AspectRatio;
            }
        }
        
        /// <summary>
        /// Accessing this, TransportModel, PreviewModel or IsFullScreen creates the player model if
        /// needed, but does not load the item into it.
        /// </summary>
        public IBasePlayerModel PlayerModel
        {
            get
            {
                InitPreviewModel();
                return _previewModel.M_Player;
            }
        }
        public ITransportModel TransportModel
        {
            get
            {
                InitPreviewModel();
                return _previewModel.M_Transport;
            }
        }
        public bool IsFullScreen
        {
            get
            {
                InitPreviewModel();
                return _previewModel.M_Player.IsFullScreen;
            }
            set
            {
                InitPreviewModel();
                _previewModel.M_Player.IsFullScreen = value;
            }
        }

        /// <summary>
        /// Read only inside InitPreviewModel, so a change applies to the next model created, for
        /// example after SetState(Inactive).
        /// </summary>
        public bool Force2D
        {
            get { return _Force2D; }
            set { _Force2D = value; }
        }
        bool _Force2D = false;

        /// <summary>
        /// Decides whether a record gets the player view. The audio check uses the record's own
        /// type; a sub-record is then judged by its super record, and effects flagged
        /// UseAsTransition are rejected.
        /// </summary>
        private bool IsVisualAsset(DbRecord record)
        {
            if (IsShowingAudioPreview) return true;
            if (record.AssetType == _audioAssetType) return false;
            DbSubRecord dbSub = record as DbSubRecord;
            if (dbSub != null)
                record = dbSub.SuperRecord;
            DbFxRecord dbFxRecord = record as DbFxRecord;
            if (dbFxRecord != null)
            {
                if ((dbFxRecord.TypeFlags & DbEffectTypeFlags.UseAsTransition) != 0)
                    return false;
            }
            return true;
        }

        uint _audioAssetType;
        public DbObjectPreview()
        {
            // The audio type id is looked up once per instance and compared against
            // record.AssetType in IsVisualAsset.
            _audioAssetType = AssetDbHelper.GetTypeId("Audio");
        }

        /// <summary>
        /// Read only when the scrubber view is first built: true gives a transport ruler on the
        /// transport model, false a slider on the preview model.
        /// </summary>
        public bool ShowRuler
        {
            get { return _ShowRuler; }
            set { _ShowRuler = value; }
        }
        bool _ShowRuler = false;

        /// <summary>
        /// Switching to Inactive runs before the new containers are stored, so it clears whatever
        /// containers an earlier Init supplied and discards the old model.
        /// </summary>
        public void Init(object previewedItem, Decorator previewContainer, Decorator scrubberContainer, UIElement playButton)
        {
            SetState(State.Inactive);
            PreviewedItem = previewedItem;
            _previewContainer = previewContainer;
            _scrubberContainer = scrubberContainer;
            _playButton = playButton;
        }

        /// <summary>
        /// Playback is stopped before the model is shut down and unhooked. Clearing the cached
        /// views and setting _needSetClip lets a fresh model pick up the current item on next use.
        /// </summary>
        void Shutdown()
        {
            if (_previewModel != null)
            {
                _previewModel.Stop();
                _previewModel.Shutdown();
                _previewModel.PropertyChanged -= OnPreviewModelPropertyChanged;
                _previewModel = null;
            }
            _previewView = null;
            _previewElement = null;
            _scrubberView = null;
            _needSetClip = true;
        }

        /// <summary>
        /// Show methods pull ScrubberElement and PreviewElement, which create the model on demand.
        /// Hide methods only detach children, so Hidden keeps the model while Inactive discards it.
        /// </summary>
        public void SetState(State state)
        {
            switch (state)
            {
                case State.Inactive:
                    HideScrubber();
                    HidePlayButton();
                    HidePreview();
                    Shutdown();
                    break;

                case State.Hidden:
                    HideScrubber();
                    HidePlayButton();
                    HidePreview();
                    break;

                case State.ReadyReset:
                    // Does nothing if no model exists yet; otherwise stops and rewinds to the
                    // start position before the preview is hidden.
                    ResetToStart();
                    ShowScrubber();
                    ShowPlayButton();
                    HidePreview();
                    break;

                case State.ReadyShowPreview:
                    Stop();
                    ShowScrubber();
                    ShowPlayButton();
                    ShowPreview();
                    break;

                case State.ShowPreviewOnly:
                    Stop();
                    HideScrubber();
                    HidePlayButton();
                    ShowPreview();
                    break;

                // ShowScrubber and ShowPreview run before Play because they are what create the
                // model. With neither container set and no earlier access, Play finds no model and
                // does nothing.
                case State.Playing:
                    ShowScrubber();
                    HidePlayButton();
                    ShowPreview();
                    Play();
                    break;

                case State.Scrubbing:
                    Stop();
                    ShowScrubber();
                    HidePlayButton();
                    ShowPreview();
                    break;
            }
            this._state = state;
        }

        /// <summary>
        /// A new item marks the clip for reloading and drops the cached element. The existing
        /// player view is kept and can be reused for the next visual item.
        /// </summary>
        public object PreviewedItem
        {
            get
            {
                return _viewedObject;
            }
            set
            {
                _viewedObject = value;
                _needSetClip = true;
                _previewElement = null;
            }
        }
        
        /// <summary>
        /// These three accessors are type tests on the same object; EnsurePreviewModelClip tries
        /// them in this order.
        /// </summary>
        IDbObject PreviewedDbItem
        {
            get { return _viewedObject as IDbObject; }
        }

        IBaseClip PreviewedClipItem
        {
            get { return _viewedObject as IBaseClip; }
        }

        IDocument PreviewedDocumentItem
        {
            get { return _viewedObject as IDocument; }
        }

        /// <summary>
        /// Non-visual items get an empty StretchElement that fills the container, and any player
        /// view is shut down. Visual items reuse or create an "Inlay" view of the model. The result
        /// is cached until PreviewedItem changes or Shutdown runs.
        /// </summary>
        UIElement PreviewElement
        {
            get
            {
                EnsurePreviewModelClip(); // make sure the view has correct transition info for nonvideo assets
                if (_previewElement == null)
                {
                    if (PreviewedItem == null || ((PreviewedDbItem != null) && !IsVisualAsset(PreviewedDbItem.Record)))
                    {
                        // We need a non-null element for playback update to work
                        _previewElement = new StretchElement();
                        if (_previewView != null)
                        {
                            _previewView.Shutdown();
                            _previewView = null;
                        }
                    }
                    else
                    {
                        if (_previewView == null)
                        {
                            _previewView = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Normal, "Inlay"));
                            _previewView.Initialize(new MVCInfo());
                        }

                        _previewElement = _previewView.UIElement;
                    }
                }
                return _previewElement;
            }
        }

        /// <summary>
        /// Only an online db object is loaded as a db object; an offline one falls through to the
        /// clip and document checks. The flag is cleared even when no branch matched, so the item
        /// is not retried until it is reassigned or the model is recreated.
        /// </summary>
        void EnsurePreviewModelClip()
        {
            if (!this._needSetClip) return;
            InitPreviewModel();
            if (PreviewedDbItem != null && ((PreviewedDbItem.Record.StatusFlags & DbRecordStatusFlags.Offline)) == 0)
            {
                this._previewModel.SetClip(PreviewedDbItem);
            }
            else if (PreviewedClipItem != null)
            {
                this._previewModel.SetClip(PreviewedClipItem);
            }
            else if (PreviewedDocumentItem != null)
            {
                _previewModel.SetDocument(PreviewedDocumentItem);
            }
            this._needSetClip = false;
        }
        public IPreviewMediaPlayerModel PreviewModel
        {
            get
            {
                InitPreviewModel();
                return _previewModel;
            }
        }

        /// <summary>
        /// The view is built once per model. Focusable is set false on every access, so the
        /// scrubber stays out of keyboard focus.
        /// </summary>
        UIElement ScrubberElement
        {
            get
            {
                if (_scrubberView == null)
                {
                    InitPreviewModel();
                    if(ShowRuler)
                        _scrubberView = ModelViewManager.GetView(_previewModel.M_Transport, new MvViewHint(MvExpertLevel.Normal, "TransportRuler"));
                    else
                        _scrubberView = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Normal, "Slider"));
                    _scrubberView.Initialize(new MVCInfo());
                }
                _scrubberView.UIElement.Focusable = false;
                return _scrubberView.UIElement;
            }
        }

        object _viewedObject;

        /// <summary>
        /// No-op once a model exists. IsInitializing is cleared in finally, so it drops back to
        /// false even if Initialize throws.
        /// </summary>
        void InitPreviewModel()
        {
            if (_previewModel != null) return;

            this._previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
            IsInitializing = true;
            try { this._previewModel.Initialize(new MVCInfo()); }
            finally { IsInitializing = false; }
            _previewModel.M_Player.EnableDoubleClick = true;
            _previewModel.M_Player.PlaybackQualityMode = PlaybackQuality.PQ_Editing;

            if (_Force2D)
                _previewModel.M_Player.PlaybackDisplayMode = PlaybackDisplayMode.PS_Stereo_Force2D;

            this._previewModel.PropertyChanged += OnPreviewModelPropertyChanged;
            // A brand-new model has no clip, so the item must be pushed on the next
            // EnsurePreviewModelClip call.
            this._needSetClip = true;
        }

        /// <summary>
        /// When playback stops at the end position, the model is rewound to StartPos unless an
        /// OnSeek arrived since the last IsPlaying change. Example: a clip plays to its end,
        /// IsPlaying turns false, there was no seek, and the position returns to the start.
        /// </summary>
        void OnPreviewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPlaying")
            {
                if (!IsPlaying && _previewModel.IsPlayerAtEndPos && !_IsSeek)
                    _previewModel.Position = _previewModel.StartPos;
                _IsSeek = false;
                OnPropertyChanged("IsPlaying");
            }
            else if (e.PropertyName == "OnSeek")
                _IsSeek = true;
            // Checked independently of the branches above; only IsPlaying and IsFullScreen are
            // re-raised to listeners.
            if (e.PropertyName == "IsFullScreen")
            {
                OnPropertyChanged("IsFullScreen");
            }
        }

        /// <summary>
        /// Set by an OnSeek notification and cleared on the next IsPlaying change, so it suppresses
        /// at most one rewind.
        /// </summary>
        bool _IsSeek = false;

        #region UIelement Visibility
        /// <summary>
        /// Assigning ScrubberElement may create the model and scrubber view. All show and hide
        /// helpers skip silently when Init supplied a null target.
        /// </summary>
        void ShowScrubber()
        {
            if (_scrubberContainer != null)
            {
                _scrubberContainer.Child = this.ScrubberElement;
                _scrubberContainer.Visibility = Visibility.Visible;
            }
        }
        void HideScrubber()
        {
            if (_scrubberContainer != null)
            {
                _scrubberContainer.Child = null;
                _scrubberContainer.Visibility = Visibility.Collapsed;
            }
        }
        void ShowPlayButton()
        {
            if (_playButton != null)
            {
                _playButton.Visibility = Visibility.Visible;
                _playButton.Opacity = 1;
            }
        }
        /// <summary>
        /// Hidden with zero opacity keeps the button's layout space, unlike the containers, which
        /// are collapsed.
        /// </summary>
        void HidePlayButton()
        {
            if (_playButton != null)
            {
                _playButton.Visibility = Visibility.Hidden;
                _playButton.Opacity = 0;
            }
        }
        void ShowPreview()
        {
            if (_previewContainer != null)
            {
                _previewContainer.Child = this.PreviewElement;
                _previewContainer.Visibility = Visibility.Visible;
            }
        }
        void HidePreview()
        {
            if (_previewContainer != null)
            {
                _previewContainer.Child = null;
                _previewContainer.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Unlike ResetToStart, this leaves the position where it is and calls Stop only if the
        /// model is playing.
        /// </summary>
        void Stop()
        {
            if (_previewModel == null)    return;
            if (!_previewModel.IsPlaying) return;
            _previewModel.Stop();
        }

        void ResetToStart()
        {
            if (_previewModel == null) return;
            _previewModel.Stop();
            _previewModel.Position = _previewModel.StartPos;
        }

        void Play()
        {
            if (_previewModel == null) return;
            _previewModel.Play();
        }

        Decorator _previewContainer;
        Decorator _scrubberContainer;
        UIElement _playButton;

        /// <summary>
        /// Cached result of PreviewElement, cleared when PreviewedItem is set or on Shutdown.
        /// </summary>
        UIElement _previewElement;
        IPreviewMediaPlayerModel _previewModel;
        IView _previewView;
        IView _scrubberView;

        /// <summary>
        /// Starts false, so the item is first pushed only after PreviewedItem is assigned or a
        /// model is created.
        /// </summary>
        bool _needSetClip;
        State _state;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
