namespace Braveren.TaltaNia
{
    /// <summary>
    /// PixelAspect 
    /// </summary>
    public class PixelAspect
    {
        /// Defined pixelAspect settings
        public enum PixelAspectType { Normal, Widescreen, Custom }

        /// <summary>
        /// Custom has no display string and yields an empty string, not "Custom".
        /// </summary>
        public static string GetPixelAspectString(PixelAspectType pixelAspectType)
        {
            switch (pixelAspectType)
            {
                case PixelAspectType.Normal:
                    return "Normal";

                case PixelAspectType.Widescreen:
                    return "Widescreen";

                default:
                    return string.Empty;
            }
        }

        // [IMPORTANT] PixelAspect 
        // Here the pixelAspect value is defined as:
        //     pixelAspect = frameWidth / frameHeight;
        // and it's related to pixelWidth and pixelHeight as follows:
        //     pixelAspect = (frameWidth * pixelWidth) / (frameHeight * pixelHeight)
        public static double GetPixelAspect(PixelAspectType pixelAspectType)
        {
            // Returns frame width over frame height, e.g. 16/9 is about 1.778. Custom and unknown
            // values give 0, so callers dividing by this must check for zero first.
            switch (pixelAspectType)
            {
                case PixelAspectType.Normal:
                    return (4.0/3.0);

                case PixelAspectType.Widescreen:
                    return (16.0/9.0);
            }

            //Unknown resolution
            return 0;
        }

        public static PixelAspectType Default
        {
            get { return PixelAspectType.Widescreen; }
        }

        public static string Name
        {
            get { return "PixelAspect"; }
        }

        public static string Capture
        {
            get { return "Frame Aspect"; }
        }
    }
}
