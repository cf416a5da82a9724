using System;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Called to validate whether playing is allowed.
    /// </summary>
    public delegate void PlayValidationCallback(ref bool isPlayingValid);

    /// <summary>
    /// Called when the status of the player has changed.
    /// </summary>
    public delegate void PlayerStatusChangedDelegate(object sender, bool IsReady, ITitler Titler);

    /// <summary>
    /// Called when the video format has changed.
    /// </summary>
    public delegate void VideoFormatChangedDelegate(object sender, VideoFormat newVideoFormat);

    /// <summary>
    /// The capabilities of a media player.
    /// </summary>
    [Flags]
    public enum MediaPlayerCapabilities
    {
        /// <summary>
        /// Bits leave gaps, e.g. 0x8 and 0x400 are unused, so test each capability with bitwise
        /// AND.
        /// </summary>
        None                = 0x000000,
        CanPlay             = 0x000001,
        CanPause            = 0x000002,
        CanSeek             = 0x000004,
        CanGotoStart        = 0x000010,
        CanGotoEnd          = 0x000020,
        CanStepForward      = 0x000040,
        CanStepBack         = 0x000080,
        CanPlaySpeedFw      = 0x000100,
        CanPlaySpeedBw      = 0x000200,
        HasVolume           = 0x001000,
        IsInterActive       = 0x010000,
        /// <summary>
        /// HasDisplayDuration is bit 20, 0x100000.
        /// </summary>
        HasDisplayDuration  = 0x100000
    }

    /// <summary>
    /// The states of a media player.
    /// </summary>
    public enum MediaPlayerState
    {
        /// <summary>
        /// Intermediate covers transitional states between the others.
        /// </summary>
        Unknown,
        Stopped,
        Running,
        Paused,
        Intermediate
    }

    /// <summary>
    /// Where the video preview is shown.
    /// </summary>
    public enum ShowVideoPreviewMode
    {
        /// <summary>
        /// Which monitor receives the preview, relative to the application or by number.
        /// </summary>
        SameAsApp,
        OtherThanApp,
        MainMonitor,
        SecondMonitor,
        ThirdMonitor,
        FourthMonitor
    }

    /// <summary>
    /// The file formats of a snapshot.
    /// </summary>
    public enum SnapshotFormats
    {
        /// <summary>
        /// Lowercase names match the file extension text.
        /// </summary>
        jpg,
        bmp,
        tif,
        tga
    }
}
