/*
 * NotInitialized is 0x40000000, set apart from StereoNone at zero and from the four layouts at 1
 * to 4.
 */
namespace Braveren.TaltaNia
{
    public enum VStereoscopic
    {
        NotInitialized    = 0x40000000,
        StereoNone        = 0x00000000,
        StereoSBS100      = 0x00000001,
        StereoSBS50       = 0x00000002,
        StereoTAB100      = 0x00000003,
        StereoTAB50       = 0x00000004
    }
}
