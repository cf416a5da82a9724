/*
 * Contract for a player model that loads a file, clip, snapshot, document or object ID and then
 * plays, suspends and resumes it. It exposes position and range, volume and mute, and display and
 * quality settings. The loading overloads differ only in which extra arguments they take: a first
 * seek position, an object ID, custom info. As a property-change source, its state can be bound by
 * views.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Interop;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public interface IBasePlayerModel : IModel, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// A native window handle, hence IntPtr.
        /// </summary>
        IntPtr hWnd { get; }

        /// <summary>
        /// Write-only: a handle is passed in but cannot be read back through this interface.
        /// </summary>
        IntPtr SyncMasterHWnd { set; }

        bool IsAssetLoaded { get; }
        bool IsVideo { get; }
        bool HasAudio { get; }
        bool IsPlaying { get; set; }
        bool IsFullScreen { get; set; }
        bool IsPlayable { get; set; }
        bool HideInlayHWnd { get; set; }
        bool VideoMode { get; set; }
        ICommand FullScreenCommand { get; }
        double AspectRatio { get; set; }
        System.Windows.Size OriginalSize { get; }
        void UpdateAspectRatio();

        bool Mute { get; set; }
        float Volume { get; set; }
        PlaybackQuality PlaybackQualityMode { get; set; }

        bool IgnoreClipInOut { get; set; }
        bool ForceCPUDisplay { get; set; }
        /// <summary>
        /// Nullable, so it can also hold no value.
        /// </summary>
        RTDisplayQuality? ForceDisplayQuality { get; set; }

        PlaybackDisplayMode PlaybackDisplayMode { get; set; }

        bool ClearOnZeroJobID { get; set; }
        bool ForceRescaleForPreview { get; set; }

        bool IgnoreFirstMenu { get; set; }
        bool EnableDoubleClick { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Entry points for loading; the SetClip, SetEWPInput and SetDocument overloads add
        /// optional arguments such as a first seek position or custom info.
        /// </summary>
        void SetFile(string Filename);

        void SetClip(IBaseClip clip);
        void SetClip(IBaseClip clip, MTime firstSeekPos);
        void SetEWPInput(IObjectSnapshot iEWP, IBaseClip iBC);
        void SetEWPInput(IObjectSnapshot iEWP, IBaseClip iBC, MTime InitialPosition);
        void SetDocument(IDocument document);
        void SetDocument(IDocument document, object customPlayerInfo);
        void SetDocument(IDocument document, MTime firstSeekPos);
        void SetDocument(IDocument document, ID objectID);
        void SetDocument(IDocument document, ID objectID, MTime firstSeekPos, object customInfo);
        /// <summary>
        /// The Load overloads add a first seek position and then the bNoCompile flag, one argument
        /// at a time.
        /// </summary>
        void Load(ID objectID, object customInfo);
        void Load(ID objectID, object customInfo, MTime FirstSeekPos);
        void Load(ID objectID, object customInfo, MTime FirstSeekPos, bool bNoCompile);
        void Unload();
        /// <summary>
        /// Lets a caller test an object ID before calling Load.
        /// </summary>
        bool CanLoad(ID objectID);

        IBaseClip CurrentClip { get; }
        IBaseClip Clip { get; }

        MTime Position { get; set; }
        MTime StartPos { get; set; }
        MTime EndPos { get; set; }

        /// <summary>
        /// Play, Suspend, SuspendClose and Resume are separate calls for starting, pausing and
        /// continuing playback.
        /// </summary>
        void Play();
        void Suspend();
        void SuspendClose();
        void Resume();
        #endregion


        IPlayer Player { get; set; }

        /// <summary>
        /// Returns video source information for a given time position.
        /// </summary>
        VideoSourceInfo GetVideoSourceInfo(MTime position);
        /// <summary>
        /// The length of one frame as an MTime, for stepping Position by frames.
        /// </summary>
        MTime FrameLength { get; }
    }
}
