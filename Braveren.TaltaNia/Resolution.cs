/*
 * Describes a fixed set of image resolutions and derives from each one its pixel size, its text
 * label, a pixel aspect type and a frame length type. GetFrameLengthType is built on
 * GetResolutions: a type found in the NTSC list is NTSC and anything else is PAL. Values outside
 * the enum fall back to 720x486 in GetResolution and GetResolutionString, and to Custom in
 * GetPixelAspectType.
 */
using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Plain width and height pair in pixels; as a struct it is copied on assignment, and its
    /// default value is 0 by 0.
    /// </summary>
    public struct Resolution
    {
        public Resolution( int x, int y )
        {
            PixelX = x;
            PixelY = y;
        }

        public int PixelX;
        public int PixelY;
    }

    /// <summary>
    /// ImageResolution
    /// </summary>
    public class ImageResolution
    {
        /// Defined resolution settings
        public enum ImageResolutionType
        {
            ImageResolution720x480,
            ImageResolution720x486,
            ImageResolution720x576,
            ImageResolution1280x720,
            ImageResolution1440x1080,
            ImageResolution1920x1080
        }

        public static Resolution GetResolution(ImageResolutionType resType)
        {
            // Each case returns the numbers spelled out in the enum name, for example
            // ImageResolution1440x1080 gives PixelX 1440 and PixelY 1080.
            switch (resType)
            {
                case ImageResolutionType.ImageResolution720x480:
                    return new Resolution(720, 480);

                case ImageResolutionType.ImageResolution720x486:
                    return new Resolution(720, 486);

                case ImageResolutionType.ImageResolution720x576:
                    return new Resolution(720, 576);

                case ImageResolutionType.ImageResolution1280x720:
                    return new Resolution(1280, 720);

                case ImageResolutionType.ImageResolution1440x1080:
                    return new Resolution(1440, 1080);

                case ImageResolutionType.ImageResolution1920x1080:
                    return new Resolution(1920, 1080);
            }

            //Unknown resolution
            return new Resolution(720, 486);  
        }

        public static string GetResolutionString(ImageResolutionType resType)
        {
            switch (resType)
            {
                // Labels must stay in step with GetResolution; unknown values yield "720x486"
                // there as well.
                case ImageResolutionType.ImageResolution720x480:
                    return "720x480";

                case ImageResolutionType.ImageResolution720x486:
                    return "720x486";

                case ImageResolutionType.ImageResolution720x576:
                    return "720x576";

                case ImageResolutionType.ImageResolution1280x720:
                    return "1280x720";

                case ImageResolutionType.ImageResolution1440x1080:
                    return "1440x1080";

                case ImageResolutionType.ImageResolution1920x1080:
                    return "1920x1080";
            }

            //Unknown resolution
            return "720x486";  
        }

        public static PixelAspect.PixelAspectType GetPixelAspectType(ImageResolutionType resType)
        {
            switch (resType)
            {
                // Custom has no case in PixelAspect.GetPixelAspect, so these sizes get 0 if their
                // type is passed on to it.
                case ImageResolutionType.ImageResolution720x480:
                case ImageResolutionType.ImageResolution720x486:
                case ImageResolutionType.ImageResolution720x576:
                    return PixelAspect.PixelAspectType.Custom;

                // 1280/720 and 1920/1080 both equal 16/9, the Widescreen value in
                // PixelAspect.GetPixelAspect.
                case ImageResolutionType.ImageResolution1280x720:
                case ImageResolutionType.ImageResolution1440x1080:
                case ImageResolutionType.ImageResolution1920x1080:
                    return PixelAspect.PixelAspectType.Widescreen;
            }

            //Unknown resolution
            return PixelAspect.PixelAspectType.Custom;
        }

        /// <summary>
        /// Builds a fresh NTSC list on every call and checks membership; for example 720x576 is
        /// absent there and yields PAL, while 1280x720, listed for both, yields NTSC since only the
        /// NTSC list is tested.
        /// </summary>
        public static FrameLength.FrameLengthType GetFrameLengthType(ImageResolutionType resType)
        {
            // if NTSC has this resolution, it's NTSC.
            // else, it's PAL.
            if( GetResolutions(FrameLength.FrameLengthType.NTSC).Contains(resType) )
            { 
                return FrameLength.FrameLengthType.NTSC; 
            }
            else
            {
                // Undefined enum values also land here and come out as PAL.
                return FrameLength.FrameLengthType.PAL;
            }
        }

        public static ImageResolutionType Default
        {
            // 720x486 is also the fallback of GetResolution and GetResolutionString, so unknown
            // values and the default give the same size.
            get { return ImageResolutionType.ImageResolution720x486; }
        }

        public static IList<ImageResolutionType> GetResolutions( FrameLength.FrameLengthType frameLengthType )
        {
            // A new list is made per call, so callers may change it without affecting later
            // results; an unknown frame length type returns it empty.
            IList<ImageResolutionType> resolutions = new List<ImageResolutionType>();

            switch( frameLengthType )
            {
                case FrameLength.FrameLengthType.NTSC:
                    // 1280x720, 1440x1080 and 1920x1080 appear in both lists; only the 720-wide
                    // sizes tell NTSC and PAL apart.
                    resolutions.Add( ImageResolutionType.ImageResolution720x480 );
                    resolutions.Add( ImageResolutionType.ImageResolution720x486 );
                    resolutions.Add( ImageResolutionType.ImageResolution1280x720 );
                    resolutions.Add( ImageResolutionType.ImageResolution1440x1080 );
                    resolutions.Add( ImageResolutionType.ImageResolution1920x1080 );
                    break;
                case FrameLength.FrameLengthType.PAL:
                    resolutions.Add( ImageResolutionType.ImageResolution720x576 );
                    resolutions.Add( ImageResolutionType.ImageResolution1280x720 );
                    resolutions.Add( ImageResolutionType.ImageResolution1440x1080 );
                    resolutions.Add( ImageResolutionType.ImageResolution1920x1080 );
                    break;
            }

            return resolutions;
        }

        public static string Name
        {
            get { return "Resolution"; }
        }

        public static string Capture
        {
            get { return "Resolution"; }
        }
    }
}
