namespace Braveren.AppFramework
{
    /// <summary>
    /// What the waveform cache delivers for a request: the samples it holds (which may begin
    /// before the requested sample) and the first sample that was asked for.
    /// </summary>
    public class WavCacheResult
    {
        public WavCacheResult(WavSamples samples, int firstRequested)
        {
            _ws = samples;
            _FirstRequested = firstRequested;
        }

        public WavSamples _ws;
        public int _FirstRequested;
    }

    /// <summary>
    /// A block of waveform samples, one byte array per channel, starting at sample First.
    /// </summary>
    public class WavSamples
    {
        private readonly byte[][] _channels;

        public WavSamples(int first, int count, byte[][] channels)
        {
            First = first;
            Count = count;
            _channels = channels;
        }

        public int First { get; private set; }

        public int Count { get; private set; }

        public int Channels
        {
            get { return _channels.Length; }
        }

        public byte[] GetSamples(byte channel)
        {
            return channel < _channels.Length ? _channels[channel] : null;
        }
    }
}
