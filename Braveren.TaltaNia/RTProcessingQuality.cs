using Braveren.AppFramework;


namespace Braveren.TaltaNia
{
    /// <summary>
    /// PQ_High is 0, so it is the default value.
    /// </summary>
    public enum RTProcessingQuality
    {
        PQ_High, // High audio processing quality: Use floating point processing.
        PQ_Mid, // Mid-Level audio processing quality: Use 32-bit integer processing.
        PQ_Low  // Low audio processing quality: Most efficient processing. Usually fast CPU overload-avoidance
    }
}
