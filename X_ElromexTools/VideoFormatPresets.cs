/*
 * Builds and queries a static catalogue of video format presets, covering SD, 1280x720, 1440x1080,
 * 1920x1080 and 3840x2160 entries, with side-by-side 3D copies of all but the 3840x2160 ones. It
 * also classifies VideoFormat values by pixel aspect or size. FillVideoFormatPresetList builds a
 * fresh list of Preset objects, whose order depends on the requested standard, and stores it in
 * Presets, guarded by _defaultStandard. The static constructor fills it once and then reopens that
 * guard so one later call can rebuild it. GetPresetName and IsHighDefinition search Presets in
 * order through Preset.IsVideoFormat. IsStandard, GetAspectRatio and IsUltraHighDefinition read
 * only the given format's own fields.
 */
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Text;

namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// Static holder for the preset catalogue and the classification helpers. The public consts are
    /// compile-time values, so reading them elsewhere does not run the static constructor, while
    /// using Presets, _defaultStandard or any method does. The PR constants are single-pixel
    /// width-to-height ratios: 720 × PR_PAL (16/15) = 768 square-pixel widths over 576 lines gives
    /// 4:3, 720 × PR_W_PAL (64/45) = 1024 over 576 gives 16:9, and 1440 × PR_HDV = 1920 over 1080
    /// gives 16:9. The Speed constants are cast to MTime and used as FrameLength, i.e. seconds per
    /// frame, e.g. Speed_25 = 1/25 = 0.04.
    /// </summary>
    public static class VideoFormatPresets
    {
        #region pixel aspect ratios, speeds

        /// <summary>
        /// Pixel aspect ratio for 720*480/480i or 720*486/486i image format. 0,8888~
        /// </summary>
        public const double PR_NTSC = 8.0d / 9;
        /// <summary>
        /// Pixel aspect ratio for 720*480/480i or 720*486/486i widescreen image format. 1,2.
        /// </summary>
        public const double PR_W_NTSC = 1.2;
        /// <summary>
        /// Pixel aspect ratio for 720*576/576i image format. 1,0666~
        /// </summary>
        public const double PR_PAL = 1.0666666666666667;
        /// <summary>
        /// Pixel aspect ratio for 720*576/576i widescreen image format. 1,4222~
        /// </summary>
        public const double PR_W_PAL = 1.4222222222222223;
        /// <summary>
        /// Pixel aspect ratio for 1440*1080.
        /// </summary>
        public const double PR_HDV = (4d / 3);
        /// <summary>
        /// Pixel aspect ratio for 1280*720.
        /// </summary>
        public const double PR_1_1 = 1;
        /// <summary>
        /// Speed 0.02
        /// </summary>
        public const double Speed_50 = 1.0 / 50;
        /// <summary>
        /// Speed 0.04
        /// </summary>
        public const double Speed_25 = 1.0 / 25;
        /// <summary>
        /// Speed 0.041666~
        /// </summary>
        public const double Speed_24 = 1.0 / 24;
        /// <summary>
        /// Speed 0.03336666~
        /// </summary>
        public const double Speed_29_97 = 0.03336666666666667;
        /// <summary>
        /// Speed 0.01668333~
        /// </summary>
        public const double Speed_59_94 = 0.016683333333333335;
        /// <summary>
        /// Tolerance for the floating-point pixel aspect comparisons in IsStandard. Constants such
        /// as 8.0/9 are not exact in binary, and the format's PixelAspect goes through a cast to
        /// double there, so exact equality could miss a value meant to match. With 0.0001, an
        /// aspect of 0.8889 still counts as PR_NTSC (difference about 0.00001), while 0.89 does not
        /// (difference about 0.0011). IsStandard is the only user; IsHighDefinition compares its
        /// aspects exactly.
        /// </summary>
        private const double _roundingError = 0.0001;
        /// <summary>
        /// Standard aspect ratio. 4:3.
        /// </summary>
        public const double STANDARD_ASPECT_RATIO = 4d / 3;
        /// <summary>
        /// Widescreen aspect ratio. 16:9.
        /// </summary>
        public const double WIDESCREEN_ASPECT_RATIO = 16d / 9;
        #endregion

        #region properties
        /// <summary>
        /// Current preset catalogue, in the order the last successful fill produced. Only
        /// FillVideoFormatPresetList assigns it, each time with a new 47-entry list. The getter
        /// hands out the List object itself, so anything a caller adds, removes or reorders changes
        /// what GetPresetName and IsHighDefinition find. A caller that kept the old list also sees
        /// it emptied by the Clear at the start of a refill. Order matters because GetPresetName
        /// returns the first entry that matches.
        /// </summary>
        public static List<Preset> Presets { get; private set; }
        #endregion

        #region fields
        /// <summary>
        /// Guard and record for FillVideoFormatPresetList. A fill only happens while this is
        /// OutStandard.None, and each fill sets it to NTSC or PAL to show which ordering built the
        /// list. The static constructor sets it back to None after its own fill, so the first later
        /// call rebuilds the list for the standard it passes, and every call after that returns
        /// without change. Because the field is public, other code can set it to None again to
        /// allow another rebuild; any other value blocks all fills.
        /// </summary>
        public static OutStandard _defaultStandard;
        #endregion

        #region public methods
        /// <summary>
        /// Looks up the display name of a format by walking Presets from index 0 and returning the
        /// Name of the first entry whose IsVideoFormat accepts it. When several entries would
        /// accept the same format, list order decides the result. The name is the text translated
        /// when that Preset was built, including the 3D suffix for side-by-side entries. When
        /// nothing matches, including when the list is empty, the method falls back to the
        /// translated Custom text.
        /// </summary>
        public static string GetPresetName(VideoFormat videoFormat)
        {
            // Index loop over the live list. Presets must already be assigned here, since Count is
            // read on it directly. An empty list goes straight to the Custom fallback.
            for (int i = 0; i < Presets.Count; i++)
            {
                // Matching is delegated to Preset.IsVideoFormat, which compares only the stored
                // VideoFormat, so the entry's Name, Size, Framerate and Standard play no part. For
                // example, a format equal to the 1920x1080 progressive Speed_25 entry with
                // StereoscopicType.Undefined returns that entry's name. The same format with
                // SideBySdie instead equals the 3D copy, whose name carries the translated suffix.
                if (Presets[i].IsVideoFormat(videoFormat))
                    return Presets[i].Name;
            }
            // Fallback for any format not in the catalogue, such as 1920x1080 at a frame length no
            // entry uses. The resource key is translated on each call, not cached, so this text
            // follows the translator's current state even though preset names do not.
            return StringTranslator.GetString("ElromexTools.VideoFormatPreset.Custom");
        }

        /// <summary>
        /// Is given VideoFormat Standard Definition.
        /// </summary>
        /// <param name="vf">VideoFormat</param>
        /// <returns>True or false.</returns>
        public static bool IsStandard(VideoFormat vf)
        {
            // True only when the pixel aspect lies within _roundingError of PR_NTSC (8/9) or
            // PR_PAL. Size, frame length, interlacing and stereo are ignored, and Presets is not
            // consulted. Both widescreen SD aspects fail: 1.2 is about 0.31 from 8/9 and 0.13 from
            // PR_PAL, and 1.4222 is further still. Square pixels (1) and PR_HDV fail too. So a
            // 720x576 frame with PR_PAL returns true, but the same frame with PR_W_PAL returns
            // false.
            if (Math.Abs(((double)vf.PixelAspect) - PR_NTSC) < _roundingError || Math.Abs(((double)vf.PixelAspect) - PR_PAL) < _roundingError)
                return true;
            // Reached for every other aspect, including widescreen SD, square-pixel HD, 1440x1080
            // with PR_HDV, and any custom value.
            return false;
        }

        /// <summary>
        /// Gets aspect ratio of given VideoFormat.
        /// </summary>
        /// <param name="vf">VideoFormat</param>
        public static double GetAspectRatio(VideoFormat vf)
        {
            // The choice rests entirely on IsStandard, so the result is 4:3 only for the two 4:3
            // SD pixel aspects and 16:9 for everything else. Traced: 720x576 with PR_PAL gives 4/3
            // ≈ 1.3333, and 720x576 with PR_W_PAL gives 16/9 ≈ 1.7778. A 640x480 format with pixel
            // aspect 1 also gives 16/9, because the frame size is never read.
            if (IsStandard(vf))
            {
                // 4:3 display ratio, returned only for pixel aspects within tolerance of 8/9 or
                // PR_PAL.
                return STANDARD_ASPECT_RATIO;
            }
            // 16:9 default for every other pixel aspect: widescreen SD, HD, 3840x2160, and any
            // value no entry uses.
            return WIDESCREEN_ASPECT_RATIO;
        }

        /// <summary>
        /// Decides by looking the format up in Presets rather than by its size. It returns true as
        /// soon as an entry accepts the format and that entry's own pixel aspect is exactly 1 or
        /// PR_HDV. Every 1280x720, 1440x1080, 1920x1080 and 3840x2160 entry in both fill orderings
        /// is built with one of those two aspects, so their 2D and 3D formats return true, while SD
        /// entries return false. A format matching no entry returns false even if it is 1920x1080
        /// with square pixels, for example at a frame length none of the entries use.
        /// </summary>
        public static bool IsHighDefinition(VideoFormat videoFormat)
        {
            // Unlike GetPresetName, this loop does not stop at the first match. A matching entry
            // whose aspect fails the test is passed over and the scan continues, so a later entry
            // that also matches and has an HD aspect can still produce true.
            for (int i = 0; i < Presets.Count; i++)
            {
                // Same matching rule as GetPresetName, through Preset.IsVideoFormat on the stored
                // VideoFormat.
                if (Presets[i].IsVideoFormat(videoFormat))
                {
                    // Compared exactly, with no _roundingError tolerance, against the same two
                    // constants the HD entries were built from. The value read is the matched
                    // entry's stored aspect, not a field of the videoFormat argument.
                    if (Presets[i].VideoSourceInfo.VideoFormat.PixelAspect == 1 ||
                        Presets[i].VideoSourceInfo.VideoFormat.PixelAspect == PR_HDV)
                    {
                        // First qualifying match ends the search; order only matters here if
                        // several entries match.
                        return true;
                    }
                }
            }
            
            // Reached when no entry accepts the format, or every entry that does has an SD pixel
            // aspect. An empty list also ends here.
            return false;
        }

        /// <summary>
        /// Checks is given videoformat ultra high definition. 3840x2160 or above.
        /// </summary>
        /// <param name="videoFormat">Videoformat to be checked.</param>
        /// <returns>True or false.</returns>
        public static bool IsUltraHighDefinition(VideoFormat videoFormat)
        {
            // Pure size test: width at least 3840 and height at least 1714. Pixel aspect, frame
            // length and Presets are all ignored. Traced: 3840x2160 and 4096x2160 return true, and
            // 3840x1714 is the smallest 3840-wide frame that does. 3840x1600 fails on height, and
            // 3830x2160 fails on width. Both conditions must hold, so a tall frame such as
            // 2160x3840 returns false.
            if (videoFormat.PixelX >= 3840 && videoFormat.PixelY >= 1714)
                return true;
            // Also the result for zero-sized formats, since both bounds are positive.
            return false;
        }
        #endregion

        #region static constructor
        /// <summary>
        /// Runs once, before the first use of Presets, _defaultStandard or any method of the class;
        /// reading the consts does not trigger it. It builds the initial list with
        /// VideoStandard.Default, which takes the PAL-first branch of the fill because only NTSC
        /// selects the other branch. The order of its two steps matters: the fill closes the guard
        /// with PAL, and resetting the guard afterwards reopens it so a caller can still choose the
        /// standard once.
        /// </summary>
        static VideoFormatPresets()
        {
            // The guard inside this call reads _defaultStandard while the field still holds its
            // zero default, so this fill relies on OutStandard.None being that zero value.
            // Otherwise the method returns at once and Presets stays null.
            FillVideoFormatPresetList(VideoStandard.Default);
            // Reopens the guard the fill just closed. If this assignment ran before the fill, the
            // fill would leave the guard at PAL, and every later FillVideoFormatPresetList call
            // would return without doing anything.
            _defaultStandard = OutStandard.None;
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Replaces the catalogue with a newly built list, but only while the _defaultStandard
        /// guard is None. NTSC builds the NTSC-first ordering and sets the guard to NTSC; every
        /// other value, Default included, builds the PAL-first ordering and sets it to PAL. Both
        /// orderings hold the same 47 entries. First come 26 plain ones: SD in 4:3 and 16:9,
        /// interlaced and progressive, then 720, 1080 and 3840x2160 HD. Then come 21 SideBySdie
        /// copies of every plain entry except the five 3840x2160 ones.
        /// </summary>
        public static void FillVideoFormatPresetList(VideoStandard standard)
        {
            // After any fill has closed the guard, this returns immediately whatever standard is
            // passed, until _defaultStandard is set back to None. A second call therefore cannot
            // switch the list between the PAL-first and NTSC-first orderings on its own.
            if (_defaultStandard != OutStandard.None)
                return;
            /*
             * If video format preset list (VideoFormatPresets.Presets) has been filled before, clear it.
            */
            if (Presets != null && Presets.Count > 0)
                Presets.Clear();
            /**
             * Generate a new preset list here
            */
            if (standard == VideoStandard.NTSC)
            {
                // NTSC-first ordering: 720x480 4:3 and 16:9 at 60i, then 720x576 at 50i, then the
                // progressive NTSC and PAL SD pairs, then HD grouped by frame rate, then
                // 3840x2160, then the same sequence again as 3D without 3840x2160. Entries that
                // share a size and frame length, such as 720x480 60i and 30p, differ only in
                // InterlacedType. Each 2D entry and its 3D copy differ only in StereoscopicType.
                // Every entry gets its own new VideoSourceInfo and VideoFormat, and its strings
                // are translated as it is constructed.
                List<Preset> list = new List<Preset>(){
                new Preset("ElromexTools.VideoFormatPreset.NTSCStandard43", // Name
                            "ElromexTools.VideoFormatPreset.NTSCStandard", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 480,
                                    PixelAspect = VideoFormatPresets.PR_NTSC,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Field1Dominant,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.NTSCWidescreen169", // Name
                            "ElromexTools.VideoFormatPreset.NTSCWidescreen", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 480,
                                    PixelAspect = VideoFormatPresets.PR_W_NTSC,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Field1Dominant,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.PALStandard43", // Name
                            "ElromexTools.VideoFormatPreset.PALStandard", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 576,
                                    PixelAspect = VideoFormatPresets.PR_PAL,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType =
                                        InterlacedType.Field1Dominant,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.PALWidescreen169", // Name
                            "ElromexTools.VideoFormatPreset.PALWidescreen", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 576,
                                    PixelAspect = VideoFormatPresets.PR_W_PAL,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Field1Dominant,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.NTSCProgressiveStandard43", // Name
                            "ElromexTools.VideoFormatPreset.NTSCStandard", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 480,
                                    PixelAspect = VideoFormatPresets.PR_NTSC,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.NTSCProgressiveWidescreen169", // Name
                            "ElromexTools.VideoFormatPreset.NTSCWidescreen", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 480,
                                    PixelAspect = VideoFormatPresets.PR_W_NTSC,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.PALProgressiveStandard43", // Name
                            "ElromexTools.VideoFormatPreset.PALStandard", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 576,
                                    PixelAspect = VideoFormatPresets.PR_PAL,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType =
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.PALProgressiveWidescreen169", // Name
                            "ElromexTools.VideoFormatPreset.PALWidescreen", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 576,
                                    PixelAspect = VideoFormatPresets.PR_W_PAL,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_24p", // Name
                            "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_24p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1920,
                                    PixelY = 1080,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_24,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1280x720_25p", // Name
                            "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1280,
                                    PixelY = 720,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_25p", // Name
                            "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1920,
                                    PixelY = 1080,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }

                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1280x720_30p", // Name
                            "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1280,
                                    PixelY = 720,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_30p", // Name
                            "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1920,
                                    PixelY = 1080,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }

                            },
                            VideoStandard.NTSC
                ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1440x1080_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD1440x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1440,
                                PixelY = 1080,
                                PixelAspect = PR_HDV,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_50p", // Name
                         "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1280,
                                 PixelY = 720,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                     StereoscopicType.Undefined
                             }
                         },
                         VideoStandard.PAL
                     ),
                     new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_50p", // Name
                         "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1920,
                                 PixelY = 1080,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                     StereoscopicType.Undefined
                             }
                         },
                         VideoStandard.PAL
                     ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1440x1080_60i", // Name
                        "ElromexTools.VideoFormatPreset.HD1440x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1440,
                                PixelY = 1080,
                                PixelAspect = PR_HDV,
                                FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.NTSC
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_60i", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.NTSC
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_60p", // Name
                         "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_60p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1280,
                                 PixelY = 720,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_59_94,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                     StereoscopicType.Undefined
                             }
                         },
                         VideoStandard.NTSC
                     ),
                     new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_60p", // Name
                         "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_60p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1920,
                                 PixelY = 1080,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_59_94,
                                 InterlacedType =
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.Undefined
                             }
                         },
                         VideoStandard.NTSC
                     ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_24p", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_24p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)Speed_24,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_25p", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_30p", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.NTSC
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_50p", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = 1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.NTSCStandard43", // Name
                        "ElromexTools.VideoFormatPreset.NTSCStandard", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 480,
                                PixelAspect = PR_NTSC,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.NTSCWidescreen169", // Name
                        "ElromexTools.VideoFormatPreset.NTSCWidescreen", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 480,
                                PixelAspect = PR_W_NTSC,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.PALStandard43", // Name
                        "ElromexTools.VideoFormatPreset.PALStandard", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 576,
                                PixelAspect = PR_PAL,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.PALWidescreen169", // Name
                        "ElromexTools.VideoFormatPreset.PALWidescreen", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 576,
                                PixelAspect = PR_W_PAL,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.NTSCProgressiveStandard43", // Name
                        "ElromexTools.VideoFormatPreset.NTSCStandard", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 480,
                                PixelAspect = PR_NTSC,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.NTSCProgressiveWidescreen169", // Name
                        "ElromexTools.VideoFormatPreset.NTSCWidescreen", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 480,
                                PixelAspect = PR_W_NTSC,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.PALProgressiveStandard43", // Name
                        "ElromexTools.VideoFormatPreset.PALStandard", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 576,
                                PixelAspect = PR_PAL,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.PALProgressiveWidescreen169", // Name
                        "ElromexTools.VideoFormatPreset.PALWidescreen", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 576,
                                PixelAspect = PR_W_PAL,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_24p", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_24p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)Speed_24,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_25p", // Name
                        "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1280,
                                PixelY = 720,
                                PixelAspect = 1,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_25p", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = 1,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }

                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_30p", // Name
                        "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1280,
                                PixelY = 720,
                                PixelAspect = 1,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_30p", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = 1,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }

                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1440x1080_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD1440x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1440,
                                PixelY = 1080,
                                PixelAspect = PR_HDV,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_50p", // Name
                         "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1280,
                                 PixelY = 720,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.SideBySdie
                             }
                         },
                         VideoStandard.PAL,
                         "ElromexTools.VideoFormatPreset.3Dsuffix"
                     ),
                     new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_50p", // Name
                         "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1920,
                                 PixelY = 1080,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.SideBySdie
                             }
                         },
                         VideoStandard.PAL,
                         "ElromexTools.VideoFormatPreset.3Dsuffix"
                     ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1440x1080_60i", // Name
                        "ElromexTools.VideoFormatPreset.HD1440x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1440,
                                PixelY = 1080,
                                PixelAspect = PR_HDV,
                                FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_60i", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_60p", // Name
                         "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_60p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1280,
                                 PixelY = 720,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_59_94,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.SideBySdie
                             }
                         },
                         VideoStandard.NTSC,
                         "ElromexTools.VideoFormatPreset.3Dsuffix"
                     ),
                     new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_60p", // Name
                         "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_60p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1920,
                                 PixelY = 1080,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_59_94,
                                 InterlacedType =
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.SideBySdie
                             }
                         },
                         VideoStandard.NTSC,
                         "ElromexTools.VideoFormatPreset.3Dsuffix"
                     )
            };
                // Publishes the new list. If the previous list had entries it was cleared above,
                // so any caller still holding that old object now sees it empty rather than stale.
                Presets = list;
                // Closes the guard and records that the NTSC-first ordering is in place. From here
                // on, FillVideoFormatPresetList returns at once until something resets
                // _defaultStandard to None.
                _defaultStandard = OutStandard.NTSC;
            }
            else
            {
                /* Add PAL presets first */
                List<Preset> list = new List<Preset>(){
                new Preset("ElromexTools.VideoFormatPreset.PALStandard43", // Name
                            "ElromexTools.VideoFormatPreset.PALStandard", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 576,
                                    PixelAspect = VideoFormatPresets.PR_PAL,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Field1Dominant,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.PALWidescreen169", // Name
                            "ElromexTools.VideoFormatPreset.PALWidescreen", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 576,
                                    PixelAspect = VideoFormatPresets.PR_W_PAL,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Field1Dominant,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.PALProgressiveStandard43", // Name
                            "ElromexTools.VideoFormatPreset.PALStandard", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 576,
                                    PixelAspect = VideoFormatPresets.PR_PAL,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.PALProgressiveWidescreen169", // Name
                            "ElromexTools.VideoFormatPreset.PALWidescreen", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 576,
                                    PixelAspect = VideoFormatPresets.PR_W_PAL,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.NTSCStandard43", // Name
                            "ElromexTools.VideoFormatPreset.NTSCStandard", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 480,
                                    PixelAspect = VideoFormatPresets.PR_NTSC,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Field1Dominant,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.NTSCWidescreen169", // Name
                            "ElromexTools.VideoFormatPreset.NTSCWidescreen", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 480,
                                    PixelAspect = VideoFormatPresets.PR_W_NTSC,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Field1Dominant,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.NTSCProgressiveStandard43", // Name
                            "ElromexTools.VideoFormatPreset.NTSCStandard", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 480,
                                    PixelAspect = VideoFormatPresets.PR_NTSC,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.NTSCProgressiveWidescreen169", // Name
                            "ElromexTools.VideoFormatPreset.NTSCWidescreen", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 720,
                                    PixelY = 480,
                                    PixelAspect = VideoFormatPresets.PR_W_NTSC,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_24p", // Name
                            "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_24p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1920,
                                    PixelY = 1080,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_24,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_25p", // Name
                            "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1920,
                                    PixelY = 1080,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }

                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1280x720_25p", // Name
                            "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1280,
                                    PixelY = 720,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.PAL
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1280x720_30p", // Name
                            "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1280,
                                    PixelY = 720,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }
                            },
                            VideoStandard.NTSC
                ),
                new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_30p", // Name
                            "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                            "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                            new VideoSourceInfo{ // VideoSourceInfo
                                VideoFormat = new VideoFormat{
                                    PixelX = 1920,
                                    PixelY = 1080,
                                    PixelAspect = 1,
                                    FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                    InterlacedType = 
                                        InterlacedType.Progressive,
                                    StereoscopicType =
                                        StereoscopicType.Undefined
                                }

                            },
                            VideoStandard.NTSC
                ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1440x1080_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD1440x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1440,
                                PixelY = 1080,
                                PixelAspect = PR_HDV,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_50p", // Name
                         "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1280,
                                 PixelY = 720,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                     StereoscopicType.Undefined
                             }
                         },
                         VideoStandard.PAL
                     ),
                     new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_50p", // Name
                         "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1920,
                                 PixelY = 1080,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                     StereoscopicType.Undefined
                             }
                         },
                         VideoStandard.PAL
                     ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1440x1080_60i", // Name
                        "ElromexTools.VideoFormatPreset.HD1440x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1440,
                                PixelY = 1080,
                                PixelAspect = PR_HDV,
                                FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.NTSC
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_60i", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.NTSC
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_60p", // Name
                         "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_60p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1280,
                                 PixelY = 720,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_59_94,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                     StereoscopicType.Undefined
                             }
                         },
                         VideoStandard.NTSC
                     ),
                     new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_60p", // Name
                         "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_60p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1920,
                                 PixelY = 1080,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_59_94,
                                 InterlacedType =
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.Undefined
                             }
                         },
                         VideoStandard.NTSC
                     ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_24p", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_24p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)Speed_24,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_25p", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_30p", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.NTSC
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD3840x2160_50p", // Name
                        "ElromexTools.VideoFormatPreset.HD3840x2160", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 3840,
                                PixelY = 2160,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.Undefined
                            }
                        },
                        VideoStandard.PAL
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.PALStandard43", // Name
                        "ElromexTools.VideoFormatPreset.PALStandard", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 576,
                                PixelAspect = PR_PAL,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.PALWidescreen169", // Name
                        "ElromexTools.VideoFormatPreset.PALWidescreen", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 576,
                                PixelAspect = PR_W_PAL,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.PALProgressiveStandard43", // Name
                        "ElromexTools.VideoFormatPreset.PALStandard", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 576,
                                PixelAspect = PR_PAL,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.PALProgressiveWidescreen169", // Name
                        "ElromexTools.VideoFormatPreset.PALWidescreen", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 576,
                                PixelAspect = PR_W_PAL,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.NTSCStandard43", // Name
                        "ElromexTools.VideoFormatPreset.NTSCStandard", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 480,
                                PixelAspect = PR_NTSC,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.NTSCWidescreen169", // Name
                        "ElromexTools.VideoFormatPreset.NTSCWidescreen", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 480,
                                PixelAspect = PR_W_NTSC,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.NTSCProgressiveStandard43", // Name
                        "ElromexTools.VideoFormatPreset.NTSCStandard", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 480,
                                PixelAspect = PR_NTSC,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.NTSCProgressiveWidescreen169", // Name
                        "ElromexTools.VideoFormatPreset.NTSCWidescreen", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 720,
                                PixelY = 480,
                                PixelAspect = PR_W_NTSC,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_24p", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_24p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)Speed_24,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_25p", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = 1,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }

                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_25p", // Name
                        "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_25p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1280,
                                PixelY = 720,
                                PixelAspect = 1,
                                FrameLength = (MTime)Speed_25,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_30p", // Name
                        "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1280,
                                PixelY = 720,
                                PixelAspect = 1,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_30p", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_30p", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = 1,
                                FrameLength = (MTime)Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Progressive,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }

                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1440x1080_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD1440x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1440,
                                PixelY = 1080,
                                PixelAspect = PR_HDV,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_50i", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_50i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_25,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.PAL,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_50p", // Name
                         "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1280,
                                 PixelY = 720,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.SideBySdie
                             }
                         },
                         VideoStandard.PAL,
                         "ElromexTools.VideoFormatPreset.3Dsuffix"
                     ),
                     new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_50p", // Name
                         "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_50p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1920,
                                 PixelY = 1080,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_50,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.SideBySdie
                             }
                         },
                         VideoStandard.PAL,
                         "ElromexTools.VideoFormatPreset.3Dsuffix"
                     ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1440x1080_60i", // Name
                        "ElromexTools.VideoFormatPreset.HD1440x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1440,
                                PixelY = 1080,
                                PixelAspect = PR_HDV,
                                FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_60i", // Name
                        "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                        "ElromexTools.VideoFormatPreset.Framerate_60i", // Framerate
                        new VideoSourceInfo{ // VideoSourceInfo
                            VideoFormat = new VideoFormat{
                                PixelX = 1920,
                                PixelY = 1080,
                                PixelAspect = PR_1_1,
                                FrameLength = (MTime)VideoFormatPresets.Speed_29_97,
                                InterlacedType = 
                                    InterlacedType.Field1Dominant,
                                StereoscopicType =
                                    StereoscopicType.SideBySdie
                            }
                        },
                        VideoStandard.NTSC,
                        "ElromexTools.VideoFormatPreset.3Dsuffix"
                    ),
                    new Preset("ElromexTools.VideoFormatPreset.HD1280x720_60p", // Name
                         "ElromexTools.VideoFormatPreset.HD1280x720", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_60p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1280,
                                 PixelY = 720,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_59_94,
                                 InterlacedType = 
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.SideBySdie
                             }
                         },
                         VideoStandard.NTSC,
                         "ElromexTools.VideoFormatPreset.3Dsuffix"
                     ),
                     new Preset("ElromexTools.VideoFormatPreset.HD1920x1080_60p", // Name
                         "ElromexTools.VideoFormatPreset.HD1920x1080", // Size
                         "ElromexTools.VideoFormatPreset.Framerate_60p", // Framerate
                         new VideoSourceInfo{ // VideoSourceInfo
                             VideoFormat = new VideoFormat{
                                 PixelX = 1920,
                                 PixelY = 1080,
                                 PixelAspect = 1,
                                 FrameLength = (MTime)VideoFormatPresets.Speed_59_94,
                                 InterlacedType =
                                     InterlacedType.Progressive,
                                 StereoscopicType =
                                    StereoscopicType.SideBySdie
                             }
                         },
                         VideoStandard.NTSC,
                         "ElromexTools.VideoFormatPreset.3Dsuffix"
                     )
            };
                // Publishes the PAL-first ordering, which is also where the static constructor's
                // initial list lands. It differs from the NTSC branch only in order: PAL SD pairs
                // come before NTSC ones, and 1920x1080 25p precedes 1280x720 25p.
                Presets = list;
                // Closes the guard with PAL. When the static constructor made this call, it
                // overwrites the value with None right after the call returns.
                _defaultStandard = OutStandard.PAL;
            }
        }
        #endregion

        /// <summary>
        /// One catalogue entry: three display strings resolved from resource keys at construction,
        /// the VideoSourceInfo whose VideoFormat is used for matching, and a VideoStandard tag.
        /// Name, Size and Framerate can only be set by the constructor. VideoSourceInfo and
        /// Standard have public setters, so assigning a different VideoSourceInfo changes which
        /// formats the entry matches and how GetPresetName and IsHighDefinition see it. Nothing
        /// shown here reads Standard.
        /// </summary>
        public class Preset
        {
            /// <summary>
            /// Translated name, followed by the translated 3D suffix for the side-by-side entries;
            /// GetPresetName returns this text. A 2D entry and its 3D copy use the same name key,
            /// so their names differ only by that suffix.
            /// </summary>
            public string Name { get; private set; }
            /// <summary>
            /// Translated size label. Entries of one resolution share a key, so all seven 1920x1080
            /// frame-rate variants show the same text.
            /// </summary>
            public string Size { get; private set; }
            /// <summary>
            /// Translated frame-rate label, chosen by key and not computed from FrameLength. For
            /// example, the 720x480 60i and 30p entries both use Speed_29_97, and only this label
            /// and their InterlacedType tell them apart.
            /// </summary>
            public string Framerate { get; private set; }
            /// <summary>
            /// Holds the VideoFormat that IsVideoFormat compares against.
            /// </summary>
            public VideoSourceInfo VideoSourceInfo { get; set; }
            /// <summary>
            /// Tag given in the fill lists: PAL for the 24p, 25p, 50i and 50p entries, NTSC for the
            /// 30p, 60i and 60p ones. It takes no part in matching.
            /// </summary>
            public VideoStandard Standard { get; set; }

            #region constructors

            /// <summary>
            /// Resolves every key through StringTranslator.GetString at once, so the stored strings
            /// keep the language active at construction and do not follow later changes; rebuilding
            /// the list is the only way this code refreshes them. nameSuffixUid defaults to null,
            /// which leaves Name as the bare translated name. The 3D entries pass the 3Dsuffix key.
            /// </summary>
            public Preset(string nameUid, string sizeUid, string framerateUid, VideoSourceInfo videoSourceInfo, VideoStandard standard, string nameSuffixUid = null)
            {
                // The name key is translated first so the suffix can be appended to the result.
                Name = StringTranslator.GetString(nameUid);
                // The suffix is concatenated directly with no separator, so any spacing must come
                // from the translated suffix text. Only a null suffix key skips this step.
                if (nameSuffixUid != null) { Name += StringTranslator.GetString(nameSuffixUid); }
                // Size and Framerate each take one lookup of their own key, independent of the
                // name and suffix.
                Size = StringTranslator.GetString(sizeUid);
                Framerate = StringTranslator.GetString(framerateUid);
                VideoSourceInfo = videoSourceInfo;
                // The tag is stored as given; the constructor does not check it against the
                // format's size or frame length.
                this.Standard = standard;
            }
            #endregion

            /// <summary>
            /// Match test used by GetPresetName and IsHighDefinition. Only the stored VideoFormat
            /// is compared; the strings and Standard are ignored.
            /// </summary>
            public bool IsVideoFormat(VideoFormat videoFormat)
            {
                // Uses VideoFormat's == operator, so whatever that operator treats as equal counts
                // as a match for this entry.
                return (this.VideoSourceInfo.VideoFormat == videoFormat);
            }
        }
    }
}
