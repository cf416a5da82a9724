/*
 * Describes an audio source by its channel layout, channel count and sampling rate, held as plain
 * value fields.
 */
namespace Braveren.TaltaNia
{
    public enum AudioType
    {
        None = 0,
        Mono = 1,
        Stereo = 2,
        Surround5_1 = 3
    }

    public struct AudioSourceInfo
    {
        public AudioType SampleType;
        public uint Channels;
        public uint SamplingRate;
    }
}
