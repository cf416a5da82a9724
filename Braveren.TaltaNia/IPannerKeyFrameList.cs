/*
 * Keyframe list for a panner that reads X, Y, LFE and focus values at a time.
 */
namespace Braveren.TaltaNia
{
    public interface IPannerKeyFrameList : IKeyFrameList
    {
        bool GetValues(MTime time, ref double dXPos, ref double dYPos, ref double dLFE, ref double dFocus);
        uint GetFocus();
    }
}
