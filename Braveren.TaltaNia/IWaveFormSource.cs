/*
 * Waveform access for a time range: one call asks whether data is available at a given duration
 * per pixel, the other returns it at a pixel width and height.
 */
using System;

namespace Braveren.TaltaNia
{
    /// WaveFormOptions
    [Flags]
    public enum WaveFormOptions
    {
        None = 0,
        CacheOnly = 1,

        Flags = CacheOnly
    }

    public interface IWaveFormSource
    {
        /// Query if the WaveForm is available
        bool QueryWaveForm(MTime tcIn, MTime tcDuration, MTime durationPerPixel, WaveFormOptions options);

        /// Get WaveFormData 
        bool GetWaveForm(MTime tcIn, MTime tcDuration, out IWaveForm waveData, uint widthPixel, uint heightPixel, WaveFormOptions options);
    }
}
