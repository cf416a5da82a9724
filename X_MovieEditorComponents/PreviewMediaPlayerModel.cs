/*
 * Lets one preview play a file, a library record, a clip or a document through a player model
 * (made by whatever class implements IBasePlayerModel) and a TransportModel, both added as nested
 * models. The load calls pass the media to the player and reset or fill the clip guid and asset
 * type name kept here. The playback range and full screen state live on the player, while the
 * position and marks live on the transport. Changes the two models report come back through
 * PlayerPropertyChanged and TransportPropertyChanged, which give the player to the transport or
 * raise the matching property of this model again. Without a player, the player-backed properties
 * read as zero, empty or false and the player calls do nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A preview player: the player model (M_Player, whatever class implements IBasePlayerModel)
    /// plays a file, a library record, a clip or a document, and the transport model (M_Transport)
    /// drives it. Published as the class that implements IPreviewMediaPlayerModel.
    /// </summary>
    public class PreviewMediaPlayerModel : Model, IPreviewMediaPlayerModel
    {
        private readonly IBasePlayerModel _player;
        private readonly TransportModel _transport;
        private IDocument _document;
        private Guid _clipGuid = Guid.Empty;
        private string _dbAssetTypeName = string.Empty;
        private string _name;
        private bool _isScrubbing;
        private bool _isAudioScrubbing;

        public PreviewMediaPlayerModel()
        {
            // The player can be null, which is why every later use checks it; the transport is
            // still created, so a preview without a player keeps its position and marks.
            _player = ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();
            _transport = new TransportModel();
            _transport.PropertyChanged += TransportPropertyChanged;
            AddNestedModel(_transport);
            if (_player != null)
            {
                // This handler is attached only when a player exists, which is why
                // PlayerPropertyChanged can read _player without a null check.
                _player.PropertyChanged += PlayerPropertyChanged;
                AddNestedModel(_player);
            }
        }

        public IBasePlayerModel M_Player
        {
            get { return _player; }
        }

        public ITransportModel M_Transport
        {
            get { return _transport; }
        }

        /// <summary>
        /// A new player (or its playability) is handed to the transport; the state the preview
        /// passes through is raised again under its own name.
        /// </summary>
        protected virtual void PlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Player":
                case "IsPlayable":
                    // The transport is handed the player's current player object together with its
                    // playability, so either change re-sends both.
                    _transport.SetPlayer(_player.Player, _player.IsPlayable);
                    break;
                case "IsAssetLoaded":
                case "IsPlaying":
                case "IsFullScreen":
                case "OriginalSize":
                    OnPropertyChanged(e.PropertyName);
                    break;
            }
        }

        protected virtual void TransportPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Position":
                    OnPropertyChanged("Position");
                    // IsPlayerAtStartPos and IsPlayerAtEndPos are computed from Position, so a
                    // position change is raised for both as well.
                    OnPropertyChanged("IsPlayerAtStartPos");
                    OnPropertyChanged("IsPlayerAtEndPos");
                    break;
                case "MarkIn":
                case "MarkOut":
                    OnPropertyChanged(e.PropertyName);
                    break;
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The settings section the player keeps its settings under.
        /// </summary>
        public string SettingsSection { set; protected get; }

        public Guid ClipGuid
        {
            get { return _clipGuid; }
        }

        /// <summary>
        /// The asset type of the library record being previewed (empty for files and clips).
        /// </summary>
        protected string DBAssetTypeName
        {
            get { return _dbAssetTypeName; }
        }

        public SourceCategories SourceCategoryMode
        {
            get
            {
                if (_player == null)
                    return SourceCategories.None;
                // Combines the two flags: a video with sound gives Video | Audio, a sound-only
                // file gives Audio, and a video without sound gives Video.
                return (_player.IsVideo ? SourceCategories.Video : SourceCategories.None) | (_player.HasAudio ? SourceCategories.Audio : SourceCategories.None);
            }
        }

        public Size OriginalSize
        {
            get { return _player != null ? _player.OriginalSize : Size.Empty; }
        }

        public bool IsAssetLoaded
        {
            get { return _player != null && _player.IsAssetLoaded; }
        }

        public bool IsPlaying
        {
            get { return _player != null && _player.IsPlaying; }
        }

        public bool IsScrubbing
        {
            get { return _isScrubbing; }
            set
            {
                _isScrubbing = value;
                OnPropertyChanged("IsScrubbing");
            }
        }

        public bool IsAudioScrubbing
        {
            get { return _isAudioScrubbing; }
            set
            {
                _isAudioScrubbing = value;
                OnPropertyChanged("IsAudioScrubbing");
            }
        }

        public bool IsFullScreen
        {
            get { return _player != null && _player.IsFullScreen; }
            set
            {
                if (_player != null)
                    _player.IsFullScreen = value;
            }
        }

        public bool IsPlayerAtStartPos
        {
            // Without a player StartPos and EndPos are both zero, so a position of zero counts as
            // being at the start and at the end at once.
            get { return Position <= StartPos; }
        }

        public bool IsPlayerAtEndPos
        {
            get { return Position >= EndPos; }
        }

        public bool IsJumpToStartAllowed { set; protected get; }

        public bool EnableMarkInOut
        {
            // Write-only; the setting lives on the transport.
            set { _transport.EnableMarkInOut = value; }
        }

        public bool EnableWavePreviewScrubZoom { set; protected get; }

        public MTime Position
        {
            get { return _transport.Position; }
            set { _transport.Position = value; }
        }

        public MTime StartPos
        {
            get { return _player != null ? _player.StartPos : MTime.Zero; }
            set
            {
                if (_player != null)
                    _player.StartPos = value;
            }
        }

        public MTime EndPos
        {
            get { return _player != null ? _player.EndPos : MTime.Zero; }
            set
            {
                if (_player != null)
                    _player.EndPos = value;
            }
        }

        public MTime MarkIn
        {
            get { return _transport.MarkIn; }
        }

        public MTime MarkOut
        {
            get { return _transport.MarkOut; }
        }

        public void SetFile(string filename)
        {
            // A plain file has no library identity, so the guid and type name of a previously
            // loaded record are cleared.
            _clipGuid = Guid.Empty;
            _dbAssetTypeName = string.Empty;
            if (_player != null)
                _player.SetFile(filename);
        }

        /// <summary>
        /// A library record plays its media file.
        /// </summary>
        public void SetClip(IDbObject dbObject)
        {
            DbFileRecord fileRecord = dbObject != null ? AssetDbHelper.GetFileRecord(dbObject) : null;
            // SetFile clears the guid and type name first; they are filled again only when the
            // object has a record, so a null object or one without a record leaves them empty and
            // a missing file record passes a null path to the player.
            SetFile(fileRecord != null ? fileRecord.FullPath : null);
            if (dbObject != null && dbObject.Record != null)
            {
                _clipGuid = dbObject.Record.Guid;
                IAssetTypeRegistry registry = AssetDbHelper.AssetTypeRegistry;
                // Without an asset type registry the type name stays empty even though the guid is
                // set.
                _dbAssetTypeName = registry != null ? registry.GetTypeNameById(dbObject.Record.AssetType) : string.Empty;
            }
            // Raised after every record load, even when the name did not change, so listeners
            // re-read it.
            OnPropertyChanged("DBAssetTypeName");
        }

        public void SetClip(IBaseClip clip)
        {
            SetClip(clip, MTime.Unassigned);
        }

        public void SetClip(IBaseClip clip, MTime firstSeekPos)
        {
            // A clip, like a file, carries no library identity here, so the values from an earlier
            // record load are cleared.
            _clipGuid = Guid.Empty;
            _dbAssetTypeName = string.Empty;
            if (_player != null)
                _player.SetClip(clip, firstSeekPos);
        }

        public void SetDocument(IDocument document)
        {
            SetDocument(document, null);
        }

        public void SetDocument(IDocument document, object customPlayerInfo)
        {
            // The document is kept even without a player, so CloseDocument can still clear it.
            _document = document;
            if (_player != null)
                _player.SetDocument(document, customPlayerInfo);
        }

        /// <summary>
        /// Lets the player go of the document it shows.
        /// </summary>
        protected void CloseDocument()
        {
            // The player is told to drop its document only when one was set here; the field is
            // cleared either way.
            if (_document != null && _player != null)
                _player.SetDocument(null, null);
            _document = null;
        }

        public void SetPlayerStart(MTime start)
        {
            // Goes through StartPos, so without a player the start is not stored anywhere.
            StartPos = start;
        }

        public void SetPlayerEnd(MTime end)
        {
            EndPos = end;
        }

        public void Play()
        {
            if (_player != null)
                _player.Play();
        }

        public void Stop()
        {
            // Stopping is done by clearing the player's IsPlaying.
            if (_player != null)
                _player.IsPlaying = false;
        }

        public void Seek(MTime position)
        {
            // Seeking only moves the transport's position; when the transport reports the change,
            // TransportPropertyChanged raises Position and the two end flags.
            Position = position;
        }
    }
}
