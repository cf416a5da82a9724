/*
 * Maps each frame length setting to its length per frame as a double and to the same ratio as
 * text; any value other than NTSC and PAL falls back to the NTSC ratio, which is also the default.
 */
namespace Braveren.TaltaNia
{
    // [IMPORTANT] API used by External/inside developer:
    // Please do not remove this class/method.
    /// <summary>
    /// FrameLength
    /// </summary>
    public class FrameLength
    {
        /// Defined framelength settings
        public enum FrameLengthType 
        { 
            NTSC,
            PAL
        }

        public static double GetFrameLength(FrameLengthType frameLengthType)
        {
            switch (frameLengthType)
            {
                case FrameLengthType.NTSC:
                    // 1001 / 30000 gives about 0.033367, a little above 1/30.
                    return (1001.0 / 30000.0);

                case FrameLengthType.PAL:
                    return (1.0 / 25.0);
            }

            //Unknown frameLength
            return (1001.0 / 30000.0);
        }

        public static string GetFrameLengthString(FrameLengthType frameLengthType)
        {
            switch (frameLengthType)
            {
                case FrameLengthType.NTSC:
                    // The text mirrors the expression in GetFrameLength, so both methods must
                    // change together.
                    return "1001.0 / 30000.0";

                case FrameLengthType.PAL:
                    return "1.0 / 25.0";
            }

            //Unknown frameLength
            return "1001.0 / 30000.0";
        }

        public static FrameLengthType Default
        {
            // NTSC here matches the fallback both methods use for unknown values.
            get { return FrameLengthType.NTSC; }
        }

        public static string Name
        {
            get { return "FrameLength"; }
        }

        public static string Capture
        {
            get { return "FrameLength"; }
        }
    }
}
