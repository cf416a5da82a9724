using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Quarter is 0, so it is also what a zero-initialized value means.
    /// </summary>
    public enum RTDisplayQuality
    {
        DQ_Full = 1,       // Display at full resolution
        DQ_Quarter = 0,      // Display at quarter resolution
        DQ_Auto = 2        // Dynamically switches resolution it feels is best
    }
}
