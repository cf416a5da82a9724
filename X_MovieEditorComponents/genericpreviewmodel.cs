/*
 * Extends the preview media player model with properties that forward to its player (M_Player) and
 * transport (M_Transport), plus a few flags held locally. Change notifications from the player and
 * transport are re-raised under the same names on this model for a fixed set of names, so views
 * bound to this model see them. The local flags IsClipDirty, IsFocusedTrimPoint and IsDualMode
 * notify only when their value actually changes. The feature helper is looked up on first access
 * and then cached.
 */
using System.ComponentModel;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.TaltaNia;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Adds some properties and methods on the preview model for this application
    /// </summary>
    public class GenericPreviewModel : PreviewMediaPlayerModel ,
    IGenericPreviewModel, IPreviewModelAssetInfo, IFeatureService
    {
        #region Accessors
        private bool _isClipDirty;
        private bool _isFocusedTrimPoint;
        private bool _isDualMode;
        /// <summary>
        /// Filled on first read of IsFeatureEnabled and reused after that.
        /// </summary>
        private IPixieHelper _isFeatureEnabled;

        /// <summary>
        /// Sets the OnExecuteJump delegate for the transport.
        /// </summary>
        public ExecuteJumpDelegate OnExecuteJump
        {
            // Write-only; the delegate is stored on the transport, not on this model.
            set { M_Transport.OnExecuteJump = value; }
        }

        /// <summary>
        /// Get start and end positions of clips being played.
        /// </summary>
        public event TransPortGetStartEndEventHandler GetStartEnd
        {
            
            // Subscriptions are attached directly to the transport's event, so handlers are called
            // by the transport.
            add
            {
                M_Transport.GetStartEnd += value;
            }
            remove
            {
                M_Transport.GetStartEnd -= value;
            }
        }
       
        protected override void PlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.PlayerPropertyChanged(sender, e);
            // Only these four player property names are relayed; all others reach only the base
            // handler.
            switch (e.PropertyName)
            {
                case "Player":
                    OnPropertyChanged("Player");
                    break;
                case "IsVideo":
                    OnPropertyChanged("IsVideo");
                    break;
                case "HasAudio":
                    OnPropertyChanged("HasAudio");
                    break;
                case "VideoMode":
                    OnPropertyChanged("VideoMode");
                    break;
            }
        }

        protected override void TransportPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.TransportPropertyChanged(sender, e);
            // Only Peaks and WantSeekPosition are relayed from the transport.
            switch (e.PropertyName)
            {
                case "Peaks":
                    OnPropertyChanged("Peaks");
                    break;
                case "WantSeekPosition":
                    OnPropertyChanged("WantSeekPosition");
                    break;
            }
        }

        /// <summary>
        /// Whether the object being handled has been changed
        /// </summary>
        public bool IsClipDirty
        {
            get
            {
                return _isClipDirty;
            }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises one
                // notification.
                if (_isClipDirty != value)
                {
                    _isClipDirty = value;
                    OnPropertyChanged("IsClipDirty");
                }
            }
        }

        /// <summary>
        /// Is the preview in trim mode
        /// </summary>
        public bool IsTrimMode
        {
            get
            {
                return M_Transport.IsTrimMode;
            }
            set
            {
                // The trim flag lives on the transport. ShowTrimModeFrame is notified as well
                // because it is derived from IsTrimMode.
                if (M_Transport.IsTrimMode != value)
                {
                    M_Transport.IsTrimMode = value;
                    OnPropertyChanged("IsTrimMode");
                    OnPropertyChanged("ShowTrimModeFrame");
                }
            }
        }

        /// <summary>
        /// Is the mouse focused over a trim point?
        /// </summary>
        public bool IsFocusedTrimPoint
        {
            get
            {
                return _isFocusedTrimPoint;
            }
            set
            {
                if (_isFocusedTrimPoint != value)
                {
                    _isFocusedTrimPoint = value;
                    OnPropertyChanged("IsFocusedTrimPoint");
                }
            }
        }


        /// <summary>
        /// Returns true if the preview is in a mode which displays the trimFrame.
        /// </summary>
        public virtual bool ShowTrimModeFrame
        {
            // Here the frame simply follows IsTrimMode; TrimPreviewModel overrides this to also
            // require the pointer to be over a trim point.
            get
            {
                return IsTrimMode;
            }
        }

        #endregion
		#region IPreviewMediaPlayerModel Members
        /// <summary>
        /// Returns TRUE is the player being sent is a valuable object for display purposes
        /// </summary>
        public bool IsVideo
        {
            get
            {
                return M_Player.IsVideo;
            }
        }


        public bool HasAudio
        {
            get
            {
                return M_Player.HasAudio;
            }
        }

        /// <summary>
        /// Video display mode used to display image.
        /// </summary>
        public bool VideoMode
        {
            get
            {
                return M_Player.VideoMode;
            }
            // The setter raises no notification itself; the VideoMode case in
            // PlayerPropertyChanged re-raises it when the player reports the change.
            set
            {
                M_Player.VideoMode = value;
            }
        }
        #endregion
        public bool IsDualMode
        {
            get { return _isDualMode; }
            set
            {
                if (_isDualMode != value)
                {
                    _isDualMode = value;
                    OnPropertyChanged("IsDualMode");
                }
            }
        }

	    #region IPreviewModelAssetInfo Members
        /// <summary>
        /// Explicit interface implementation that returns the base class's DBAssetTypeName.
        /// </summary>
        string IPreviewModelAssetInfo .DBAssetTypeName
        {
            get
            {
                return base.DBAssetTypeName;
            }
        }

        #endregion
        public IPlayer Player
        {
            get { return M_Player.Player; }
        }

        public void SuspendClose()
        {
            M_Player.SuspendClose();
        }



        public void Unload()
        {
            // The document is closed before the player is unloaded.
            CloseDocument();
            M_Player.Unload();
        }

        #region IPreviewMediaPlayerModel Members


        public void Suspend()
        {
            M_Player.Suspend();
        }

        public void Resume()
        {
            M_Player.Resume();
        }

        public void SetSeekMonitor(eSeekMonitor seekMonitor)
        {
            // Goes through the Player property, that is M_Player.Player, rather than M_Player
            // directly.
            Player.SeekMonitor = seekMonitor;
        } 

        #endregion


        public void SetSimulateMode(eSimulateMode simulateMode)
        {
            Player.SimulateMode = simulateMode;
        }

        public IBaseClip Clip
        {
            get
            {
                return M_Player.Clip;
            }
        }

        public double WantSeekPosition
        {
            // The transport's value is cast to double.
            get { return (double)M_Transport .WantSeekPosition; }
        }

        public PlaybackQuality PlaybackQualityMode
        {
            get
            {
                return M_Player.PlaybackQualityMode;
            }
            set
            {
                M_Player.PlaybackQualityMode = value;
            }
        }

        public bool EnableDoubleClick
        {
            get
            {
                return M_Player.EnableDoubleClick;
            }
            set
            {
                M_Player.EnableDoubleClick = value;
            }
        }

        public VideoFormat VideoFormat
        {
            get
            {
                return M_Transport.VideoFormat;
            }
            set
            {
                M_Transport.VideoFormat = value;
            }
        }

        public float[] Peaks
        {
            get
            {
                return Player.Peaks;
            }
        }

        /// <summary>
        /// Is checking whether the feature is enabled or disabled for this object
        /// </summary>
        public IPixieHelper IsFeatureEnabled
        {
            // The null-coalescing assignment fetches IPixieHelper from PublicInterface once; later
            // reads return the cached instance.
            get { return _isFeatureEnabled ?? ( _isFeatureEnabled = PublicInterface.Get<IPixieHelper>()); }
        }
    }
}
