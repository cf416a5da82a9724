/*
 * Groups mutable output video settings; the constructor sets every numeric field to zero and both
 * enums to NotInitialized, so unset values show as zero or NotInitialized.
 */
namespace Braveren.TaltaNia
{
    public class OutputSettings
    {
        public int          ResolutionX;
        public int          ResolutionY;
        public double       AspectRatio;
        public double       OutputFrequency;
        public VInterlace   eInterlace;
        public VStereoscopic eStereoscopic;

        public OutputSettings()
        {
            ResolutionX = 0;
            ResolutionY = 0;
            AspectRatio = 0.0;
            OutputFrequency = 0.0;
            eInterlace = VInterlace.NotInitialized;
            eStereoscopic = VStereoscopic.NotInitialized;
        }
    }
}
