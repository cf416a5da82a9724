/*
 * Keeps a lazily created engine player and routes the editors' loading calls to it. Every SetClip,
 * SetEWPInput, SetDocument and Load overload ends in Show, which hands an IPlayee to the player.
 * Playback settings are forwarded to the player when one exists; without one they are dropped, and
 * reads return defaults. Only PlaybackDisplayMode is also kept locally, and it is pushed onto a
 * player assigned later. OriginalSize, FrameLength and the aspect ratio are queried from the
 * current playee at the current position on each call. BasePlayerRegistration publishes this class
 * as the implementation of IBasePlayerModel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// The player of the editors: what it plays (a clip, an object of a document, a file) and
    /// its playback settings, handed to the engine's player. The engine's player controller
    /// makes that player on the first load; without one there is no player, and the model only
    /// keeps what it was given.
    /// </summary>
    public class BasePlayerModel : Model, IBasePlayerModel
    {
        /// <summary>
        /// This is null until Show creates a player through IPlayerController or Player is
        /// assigned.
        /// </summary>
        private IPlayer _player;
        /// <summary>
        /// This is set by SetDocument, even to null. While it is non-null, ObjectOf looks objects
        /// up only in this document.
        /// </summary>
        private IDocument _document;
        private IBaseClip _clip;
        /// <summary>
        /// Unlike _clip, this is also replaced by Load with the loaded object as a clip, or with
        /// null when the object is not a clip.
        /// </summary>
        private IBaseClip _currentClip;
        /// <summary>
        /// This is written only by Play and Suspend; the IsPlaying setter just delegates to them.
        /// </summary>
        private bool _isPlaying;
        private bool _isFullScreen;
        private double _aspectRatio = 1.0;
        /// <summary>
        /// This keeps a mode chosen before any player exists so it can be applied when Player is
        /// assigned.
        /// </summary>
        private PlaybackDisplayMode _playbackDisplayMode;
        private readonly ModelCommand _fullScreenCommand;

        public BasePlayerModel()
        {
            _fullScreenCommand = new ModelCommand(p => IsFullScreen = !IsFullScreen, null);
            // Play does nothing while IsPlayable is false.
            IsPlayable = true;
        }

        public string Description { get { return "Base player model"; } }

        /// <summary>
        /// The window the engine draws into; this model has none of its own.
        /// </summary>
        public IntPtr hWnd { get { return IntPtr.Zero; } }
        public IntPtr SyncMasterHWnd { set { } }

        /// <summary>
        /// This is true when the player has a playee, when a current clip is set, or when a file
        /// name is set, because &amp;&amp; binds before ||. A file set by SetFile counts as loaded
        /// even with no player.
        /// </summary>
        public bool IsAssetLoaded { get { return _player != null && _player.Playee != null || _currentClip != null || FileName != null; } }
        public string FileName { get; private set; }
        /// <summary>
        /// OriginalSize is Size.Empty when a pixel dimension is missing, and its Width is negative
        /// infinity, so this returns false.
        /// </summary>
        public bool IsVideo { get { return OriginalSize.Width > 0; } }
        public bool HasAudio { get; private set; }
        public bool HideInlayHWnd { get; set; }
        public bool VideoMode { get; set; }
        public bool IsPlayable { get; set; }
        public bool IgnoreClipInOut { get; set; }
        public bool ClearOnZeroJobID { get; set; }
        public bool IgnoreFirstMenu { get; set; }
        public bool EnableDoubleClick { get; set; }

        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                // IsPlaying can still be false afterwards: Play returns early without a player or
                // when IsPlayable is false, and otherwise takes the player's result.
                if (value == _isPlaying)
                    return;
                if (value) Play(); else Suspend();
            }
        }

        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set
            {
                _isFullScreen = value;
                OnPropertyChanged("IsFullScreen");
            }
        }

        public ICommand FullScreenCommand { get { return _fullScreenCommand; } }

        public double AspectRatio
        {
            get { return _aspectRatio; }
            set
            {
                _aspectRatio = value;
                OnPropertyChanged("AspectRatio");
            }
        }

        /// <summary>
        /// The pixel size of the played video at the position; empty without video.
        /// </summary>
        public Size OriginalSize
        {
            get
            {
                VideoFormat format = GetVideoSourceInfo(Position).VideoFormat;
                return format.PixelX.HasValue && format.PixelY.HasValue ? new Size(format.PixelX.Value, format.PixelY.Value) : Size.Empty;
            }
        }

        /// <summary>
        /// Width over height of the picture, the pixel aspect included.
        /// </summary>
        public void UpdateAspectRatio()
        {
            VideoFormat format = GetVideoSourceInfo(Position).VideoFormat;
            // The height must be positive, or AspectRatio keeps its previous value. For example,
            // 720 x 576 pixels with a pixel aspect of 16/15 gives 720 * 16/15 / 576 = 768 / 576 ≈
            // 1.333. A missing pixel aspect counts as 1.
            if (format.PixelX.HasValue && format.PixelY.HasValue && format.PixelY.Value > 0)
                AspectRatio = format.PixelX.Value * (format.PixelAspect ?? 1.0) / format.PixelY.Value;
        }

        public bool Mute
        {
            get { return _player != null && _player.Mute; }
            // Without a player the value is dropped, but PropertyChanged still fires, so bindings
            // read back false.
            set { if (_player != null) _player.Mute = value; OnPropertyChanged("Mute"); }
        }

        public float Volume
        {
            get { return _player == null ? 1.0f : _player.Volume; }
            set { if (_player != null) _player.Volume = value; OnPropertyChanged("Volume"); }
        }

        public PlaybackQuality PlaybackQualityMode
        {
            get { return _player == null ? PlaybackQuality.PQ_Default : _player.Playback_Quality; }
            set { if (_player != null) _player.Playback_Quality = value; OnPropertyChanged("PlaybackQualityMode"); }
        }

        public bool ForceCPUDisplay
        {
            get { return _player != null && _player.ForceCPUDisplay; }
            // Unlike Mute and Volume, the three Force settings raise no PropertyChanged.
            set { if (_player != null) _player.ForceCPUDisplay = value; }
        }

        public RTDisplayQuality? ForceDisplayQuality
        {
            get { return _player == null ? null : _player.ForceDisplayQuality; }
            set { if (_player != null) _player.ForceDisplayQuality = value; }
        }

        public bool ForceRescaleForPreview
        {
            get { return _player != null && _player.ForceRescaleForPreview; }
            set { if (_player != null) _player.ForceRescaleForPreview = value; }
        }

        public PlaybackDisplayMode PlaybackDisplayMode
        {
            // Without a player the locally kept mode is returned; with one, the player's own value
            // is returned.
            get { return _player == null ? _playbackDisplayMode : _player.Playback_DisplayMode; }
            set
            {
                _playbackDisplayMode = value;
                if (_player != null)
                    _player.Playback_DisplayMode = value;
                OnPropertyChanged("PlaybackDisplayMode");
            }
        }

        public IPlayer Player
        {
            get { return _player; }
            set
            {
                _player = value;
                // A newly assigned player receives the stored display mode. Assigning null leaves
                // the stored mode unchanged.
                if (_player != null)
                    _player.Playback_DisplayMode = _playbackDisplayMode;
                OnPropertyChanged("Player");
            }
        }

        public IBaseClip CurrentClip { get { return _currentClip; } }
        public IBaseClip Clip { get { return _clip; } }

        public MTime Position
        {
            // Position, StartPos and EndPos read MTime.Zero without a player. Without one, written
            // values are dropped, yet PropertyChanged still fires.
            get { return _player == null ? MTime.Zero : _player.Position; }
            set { if (_player != null) _player.Position = value; OnPropertyChanged("Position"); }
        }

        public MTime StartPos
        {
            get { return _player == null ? MTime.Zero : _player.Start; }
            set { if (_player != null) _player.Start = value; OnPropertyChanged("StartPos"); }
        }

        public MTime EndPos
        {
            get { return _player == null ? MTime.Zero : _player.End; }
            set { if (_player != null) _player.End = value; OnPropertyChanged("EndPos"); }
        }

        public MTime FrameLength
        {
            get { return GetVideoSourceInfo(Position).VideoFormat.FrameLength; }
        }

        public VideoSourceInfo GetVideoSourceInfo(MTime position)
        {
            // Without a player or playee this default instance is returned; otherwise the playee's
            // out parameter replaces it.
            VideoSourceInfo info = new VideoSourceInfo();
            if (_player != null && _player.Playee != null)
                _player.Playee.GetVideoSourceInfo(position, out info);
            return info;
        }

        /// <summary>
        /// Hands the playee to the player, made by the engine's player controller on first use.
        /// </summary>
        private void Show(IPlayee playee, MTime firstSeekPos)
        {
            // A player is created only when there is something to show. If no IPlayerController is
            // registered, _player stays null and the playee is dropped.
            if (_player == null && playee != null)
            {
                IPlayerController controller = PublicInterface.Get<IPlayerController>();
                if (controller != null)
                    Player = controller.CreatePlayer(hWnd, null, null, null);
            }
            if (_player != null)
            {
                // With a null or unassigned seek position, the one-argument SetPlayee is used. A
                // null playee is passed on as well.
                if (firstSeekPos == null || firstSeekPos.IsUnassigned)
                    _player.SetPlayee(playee);
                else
                    _player.SetPlayee(playee, firstSeekPos);
            }
            // This is raised even when nothing was shown, because the callers may have changed the
            // clip fields.
            OnPropertyChanged("IsAssetLoaded");
        }

        public void SetFile(string Filename)
        {
            // This only records the name; no player or playee is involved.
            FileName = Filename;
            OnPropertyChanged("IsAssetLoaded");
        }

        public void SetClip(IBaseClip clip)
        {
            SetClip(clip, MTime.Unassigned);
        }

        public void SetClip(IBaseClip clip, MTime firstSeekPos)
        {
            // Both clip fields are set before Show, so the IsAssetLoaded notification raised
            // inside Show already sees the new clip.
            _clip = clip;
            _currentClip = clip;
            Show(clip == null ? null : clip.As<IPlayee>(), firstSeekPos);
            OnPropertyChanged("Clip");
        }

        public void SetEWPInput(IObjectSnapshot iEWP, IBaseClip iBC)
        {
            SetEWPInput(iEWP, iBC, MTime.Unassigned);
        }

        public void SetEWPInput(IObjectSnapshot iEWP, IBaseClip iBC, MTime InitialPosition)
        {
            _clip = iBC;
            _currentClip = iBC;
            // The snapshot supplies the playee, while iBC only becomes Clip and CurrentClip; the
            // two are not checked against each other.
            Show(iEWP == null ? null : iEWP.As<IPlayee>(), InitialPosition);
            OnPropertyChanged("Clip");
        }

        public void SetDocument(IDocument document)
        {
            SetDocument(document, null, MTime.Unassigned, null);
        }

        public void SetDocument(IDocument document, object customPlayerInfo)
        {
            SetDocument(document, null, MTime.Unassigned, customPlayerInfo);
        }

        public void SetDocument(IDocument document, MTime firstSeekPos)
        {
            SetDocument(document, null, firstSeekPos, null);
        }

        public void SetDocument(IDocument document, ID objectID)
        {
            SetDocument(document, objectID, MTime.Unassigned, null);
        }

        /// <summary>
        /// Plays the object of the document (the document itself without an object).
        /// </summary>
        public void SetDocument(IDocument document, ID objectID, MTime firstSeekPos, object customInfo)
        {
            _document = document;
            // Without an object ID, a document that is itself a playee is shown directly.
            // Otherwise its root object is shown through PlayeeOf. A null document shows a null
            // playee.
            if (objectID != null)
                Load(objectID, customInfo, firstSeekPos);
            else
                Show(document as IPlayee ?? PlayeeOf(document == null ? null : document.GetObject(document.RootObjectId)), firstSeekPos);
        }

        public void Load(ID objectID, object customInfo)
        {
            Load(objectID, customInfo, MTime.Unassigned);
        }

        public void Load(ID objectID, object customInfo, MTime FirstSeekPos)
        {
            Load(objectID, customInfo, FirstSeekPos, false);
        }

        /// <summary>
        /// Plays the object: of the document given, or (without one) of the open document that
        /// holds it.
        /// </summary>
        public void Load(ID objectID, object customInfo, MTime FirstSeekPos, bool bNoCompile)
        {
            // A missing object gives a null playee, which Show still passes to an existing player.
            IObjectSnapshot snapshot = ObjectOf(objectID);
            // Clip itself is left unchanged.
            _currentClip = snapshot == null ? null : snapshot.As<IBaseClip>();
            Show(PlayeeOf(snapshot), FirstSeekPos);
        }

        private IObjectSnapshot ObjectOf(ID objectID)
        {
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            // A null ID yields null. Otherwise the stored document is used when set, else the
            // document manager's document for the ID, when a manager is registered.
            IDocument document = objectID == null ? null : _document ?? (documents == null ? null : documents.GetDocument(objectID));
            return document == null ? null : document.GetObject(objectID);
        }

        /// <summary>
        /// The object as the engine plays it: the object itself, or the playee the engine makes of it.
        /// </summary>
        private static IPlayee PlayeeOf(IObjectSnapshot snapshot)
        {
            IPlayeeController controller = PublicInterface.Get<IPlayeeController>();
            // An object that already is a playee is used as it is. Other objects need
            // IPlayeeController to create a playee from their ID, and null is returned when none
            // is registered.
            if (snapshot == null || snapshot.Is<IPlayee>())
                return snapshot == null ? null : snapshot.As<IPlayee>();
            return controller == null ? null : controller.CreatePlayee(snapshot.ObjectId);
        }

        public void Unload()
        {
            // Playback is paused before the playee is detached. The player itself and _document
            // are kept.
            Suspend();
            if (_player != null)
                _player.SetPlayee(null);
            _clip = null;
            _currentClip = null;
            FileName = null;
            OnPropertyChanged("IsAssetLoaded");
        }

        public bool CanLoad(ID objectID)
        {
            return ObjectOf(objectID) != null;
        }

        public void Play()
        {
            if (_player == null || !IsPlayable)
                return;
            // IsPlaying follows the player's result, so a failed start reports false.
            _isPlaying = _player.Play();
            OnPropertyChanged("IsPlaying");
        }

        public void Suspend()
        {
            if (_player != null)
                _player.Pause();
            // This is set to false even without a player, and PropertyChanged always fires.
            _isPlaying = false;
            OnPropertyChanged("IsPlaying");
        }

        public void SuspendClose()
        {
            Suspend();
            if (_player != null)
                _player.Suspend(true);
        }

        public void Resume()
        {
            // IsPlaying is not updated here.
            if (_player != null)
                _player.Resume();
        }
    }

    /// <summary>
    /// Publishes the class of the editors' player model.
    /// </summary>
    public class BasePlayerRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Both registration methods always return Error.NoError.
        /// </summary>
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = new string[0];
            publishing = new[] { "IBasePlayerModel" };
            return Error.NoError;
        }

        public override Error Init()
        {
            ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
            return Error.NoError;
        }
    }
}
