/*
 * Holds the sample range, rate, bit depth and channel count of a waveform, plus its mark in and
 * out times.
 */
namespace Braveren.TaltaNia
{
    public class Wavform
    {
        public int FirstSample;
        public int SampleCount;
        public int SamplesPerSec;
        public byte BitsPerSample;
        public byte Channels;
        public MTime tMarkIn;
        public MTime tMarkOut;
    }
}
