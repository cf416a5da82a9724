#region Using Directives


#endregion

namespace CyriRel
{
    #region Public Enumerations

    #region FrameFormat enumeration

    /// <summary>
    /// Represents the frame scan formats supported by CyriRel.
    /// </summary>
    public enum FrameFormat
    {
        /// <summary>
        /// Interlaced.
        /// </summary>
        Interlaced,

        /// <summary>
        /// Progressive.
        /// </summary>
        Progressive,

        /// <summary>
        /// Top Field First.
        /// </summary>
        TopFieldFirst,

        /// <summary>
        /// Bottom Field First.
        /// </summary>
        BottomFieldFirst
    }

    #endregion

    #region Framerate enumeration

    /// <summary>
    /// Represents the framerates supported by CyriRel.
    /// </summary>
    public enum Framerate
    {
        /// <summary>
        /// 23.97 (Film Frame Rate)
        /// </summary>
        x23_97,

        /// <summary>
        /// 24 (Film Frame Rate)
        /// </summary>
        x24,

        /// <summary>
        /// 25 (PAL Frame Rate)
        /// </summary>
        x25,

        /// <summary>
        /// 29.97 (NTSC Frame Rate)
        /// </summary>
        x29_97,

        /// <summary>
        /// 30 (NTSC Frame Rate)
        /// </summary>
        x30,

        /// <summary>
        /// 50 Progressive (PAL Frame Rate)
        /// </summary>
        x50,

        /// <summary>
        /// 59.94 Progressive (NTSC Frame Rate)
        /// </summary>
        x59_94,

        /// <summary>
        /// 60 Progressive (NTSC Frame Rate)
        /// </summary>
        x60
    }

    #endregion

    #region AudioCodingMode enumeration

    /// <summary>
    /// Represents the audio codingmodes supported by CyriRel.
    /// </summary>
    public enum AudioCodingMode
    {
        /// <summary>
        /// Mono
        /// </summary>
        Mono,
        /// <summary>
        /// Stereo
        /// </summary>
        Stereo,
        /// <summary>
        /// Dual Channel
        /// </summary>
        DualChannel,
        /// <summary>
        /// Joint Stereo
        /// </summary>
        JointStereo
    }

    #endregion

    #region AudioEncodingFormat enumeration

    /// <summary>
    /// Represents the audio codecs supported by CyriRel.
    /// </summary>
    public enum AudioEncodingFormat
    {
        /// <summary>
        /// PCM
        /// </summary>
        PCM,

        /// <summary>
        /// LPCM
        /// </summary>
        LPCM,

        /// <summary>
        /// MP1
        /// </summary>
        MP1,

        /// <summary>
        /// MP2
        /// </summary>
        MP2,

        /// <summary>
        /// MP3
        /// </summary>
        MP3,

        /// <summary>
        /// AC3
        /// </summary>
        AC3,

        /// <summary>
        /// WMA
        /// </summary>
        WMA,

        /// <summary>
        /// AACP
        /// </summary>
        MP4,
        
        /// <summary>
        /// AMR
        /// </summary>
        AMR,
        
        /// <summary>
        /// RealAudio
        /// </summary>
        Real
    }

    #endregion

    #region DeviceMode enumeration

    /// <summary>
    /// Represents the DeviceModes supported by CyriRel.
    /// </summary>
    public enum DeviceMode
    {
        /// <summary>
        /// Every member has an explicit number, so casting to int gives that exact value.
        /// Reordering the members leaves the values unchanged, but editing a number changes what
        /// any integer consumer receives. No member equals 0, so default(DeviceMode) and an
        /// uninitialised field are not named members, and Enum.IsDefined returns false for them.
        /// </summary>
        Play = 4296, 
        /// <summary>
        /// Declaration order does not follow numeric order. Pause is 4298 and Stop is 4297, so code
        /// that compares or sorts these values must not assume the listed order.
        /// </summary>
        Pause = 4298, 
        Stop = 4297, 
        FastForward = 4300, 
        FastRewind = 4301, 
        StepForward = 4304, 
        /// <summary>
        /// This value stands apart from the 4296 to 4304 group of the other step and transport
        /// members. A range check built from those neighbours would exclude it.
        /// </summary>
        StepBack = 4905,  
        /// <summary>
        /// The four speed variants take the consecutive values 5029 to 5032. Each direction and
        /// speed pair has its own value rather than being a flag added to Play, FastForward or
        /// FastRewind.
        /// </summary>
        PlayFastestFwd = 5029,
        PlaySlowestFwd = 5030,
        PlayFastestRew = 5031,
        PlaySlowestRew = 5032
    }

    #endregion

    #region VideoEncodingFormat enumeration

    /// <summary>
    /// Represents the video codecs supported by CyriRel.
    /// </summary>
    public enum VideoEncodingFormat
    {
        /// <summary>
        /// YUV
        /// </summary>
        YUV,

        /// <summary>
        /// DV
        /// </summary>
        DV,

        /// <summary>
        /// Motion JPEG
        /// </summary>
        MJPEG,

        /// <summary>
        /// Mpeg1 Video
        /// </summary>
        MPEG1,

        /// <summary>
        /// Mpeg2 Video
        /// </summary>
        MPEG2,

        /// <summary>
        /// Mpeg4 Video
        /// </summary>
        MPEG4,

        /// <summary>
        /// WMV
        /// </summary>
        WMV,

        /// <summary>
        /// RealVideo
        /// </summary>
        RM,

        /// <summary>
        /// PicturePerfect Motion Image Codec for Windows
        /// </summary>
        PIM1,

        /// <summary>
        /// Digital Cinema JPEG
        /// </summary>
        DCMJPEG,

        /// <summary>
        /// Sony HDCAM (not supported)
        /// </summary>
        XL,

        /// <summary>
        /// Intel Video Encoder
        /// </summary>
        INDEO,

        /// <summary>
        /// H.263
        /// </summary>
        H263,

        /// <summary>
        /// DivX 4.12
        /// </summary>
        DIVX,

        /// <summary>
        /// H.264
        /// </summary>
        H264
    }

    #endregion

    #region FormatConstraint enumeration

    /// <summary>
    /// Represents the FormatConstraints supported by CyriRel.
    /// </summary>
    public enum FormatConstraint
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// Video CD
        /// </summary>
        VCD,

        /// <summary>
        /// Super Video CD
        /// </summary>
        SVCD,

        /// <summary>
        /// DVD
        /// </summary>
        DVD,

        /// <summary>
        /// Hand Held
        /// </summary>
        HandHeld,

        /// <summary>
        /// Portable
        /// </summary>
        Portable,

        /// <summary>
        /// HomeTheater
        /// </summary>
        HomeTheater,

        /// <summary>
        /// DivX HD
        /// </summary>
        DIVXHD
    }

    #endregion

    #region MuxFormat emumeration

    /// <summary>
    /// Represents the MuxFormats supported by CyriRel.
    /// </summary>
    public enum MuxFormat
    {
        /// <summary>
        /// Avi
        /// </summary>
        Avi,

        /// <summary>
        /// Mpeg1 System Stream
        /// </summary>
        Mpeg1SS,

        /// <summary>
        /// Mpeg2 Program Stream
        /// </summary>
        Mpeg2PS,

        /// <summary>
        /// Mpeg2 Transport Stream
        /// </summary>
        Mpeg2TS,

        /// <summary>
        /// Mpeg Elementary Stream
        /// </summary>
        MpegES,

        /// <summary>
        /// Asf
        /// </summary>
        Asf,

        /// <summary>
        /// Rm
        /// </summary>
        Rm,

        /// <summary>
        /// Mpeg4
        /// </summary>
        Mpeg4,

        /// <summary>
        /// QuickTime
        /// </summary>
        QuickTime
    }

    #endregion

    #region ProfileClass enumeration

    /// <summary>
    /// Represents the ProfileClasses supported by CyriRel.
    /// </summary>
    public enum ProfileClass
    {
        /// <summary>
        /// Avi
        /// </summary>
        AVI,

        /// <summary>
        /// Mpeg
        /// </summary>
        MPEG,

        /// <summary>
        /// HDV
        /// </summary>
        HDV,

        /// <summary>
        /// Mpeg4
        /// </summary>
        MPEG4,

        /// <summary>
        /// DivX
        /// </summary>
        DIVX,

        /// <summary>
        /// Asf
        /// </summary>
        ASF,

        /// <summary>
        /// Proxy
        /// </summary>
        Proxy
    }

    #endregion

    #region RateControlMode enumeration

    /// <summary>
    /// Represents the RateControlMode supported by CyriRel.
    /// </summary>
    public enum RateControlMode
    {
        /// <summary>
        /// Constant
        /// </summary>
        CBR,

        /// <summary>
        /// Variable
        /// </summary>
        VBR
    }

    #endregion

    #region MenuStructure enumeration

    /// <summary>
    /// Represents the MenuStructures supported by CyriRel.
    /// </summary>
    public enum MenuStructure
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// DVD
        /// </summary>
        DVD,

        /// <summary>
        /// SVCD
        /// </summary>
        SVCD,

        /// <summary>
        /// VCD
        /// </summary>
        VCD,

        /// <summary>
        /// DivX media
        /// </summary>
        DIVXMEDIA
    }

    #endregion

    #endregion
}
