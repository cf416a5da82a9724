using System;
using System.Windows;
using System.IO;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Class holding wave data (e.g., channel audio tracks). It provides access to
    /// the data - raw format and SonicY format - as well as to audio meter data.
    /// </summary>
    public class WaveData : IWaveData
    {
        /// <summary>
        /// Wave format descriptor of the data.
        /// </summary>
        public WaveFormat Format;
        /// <summary>
        /// PCM audio data.
        /// </summary>
        public byte[] PCMData;

        /// <summary>
        /// Wave format descriptor for audio meter data, e.g. downsampled from the full audio.
        /// </summary>
        public WaveFormat AMFormat;
        /// <summary>
        /// Audio meter data.
        /// </summary>
        public byte[] AMData;

        /// <summary>
        /// Maximum value containable in given raw audio data format, e.g. 32767 for 16 bit.
        /// </summary>
        public long MaxVal;

        //Implement ICacheRequest:
        private class MyCacheRequest : ICacheRequest, IAsyncResult
        {
            /// <summary>
            /// Every request reports a fixed id and the Completed state. Only these two members and
            /// KeepAlive work; the rest throw NotSupportedException.
            /// </summary>
            public uint RequestId { get { return 5; } }
            public CancelCacheRequestResult Cancel() { throw new NotSupportedException(); }
            public event System.EventHandler<CacheRequestStateEventArgs> StateChanged;
            public CacheRequestState State { get { return CacheRequestState.Complete; } }
            public void DisposeRequest() { throw new NotSupportedException(); }
            public bool KeepAlive { get; set; }
            public object AsyncState { get { throw new NotSupportedException(); } }
            public System.Threading.WaitHandle AsyncWaitHandle { get { throw new NotSupportedException(); } }
            public bool CompletedSynchronously { get { throw new NotSupportedException(); } }
            public bool IsCompleted { get { throw new NotSupportedException(); } }
        };
        /// <summary>
        /// This one shared instance is returned by every GetData call and passed to Target.Create,
        /// so callers cannot tell requests apart by this object.
        /// </summary>
        private MyCacheRequest _myCacheRequest = new MyCacheRequest();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ws">WAV Stream</param>
        public WaveData(WaveStream ws)
        {
            //Read the format of the WAV file into the clients' format descriptor:
            Format = ws.Format.Clone() as WaveFormat;

            //Read the audio:
            PCMData = new byte[ws.Length];
            // The whole stream is read from its start, in as many calls as it takes. The buffer is
            // a byte array, so the stream must hold no more than int.MaxValue bytes.
            ws.Seek(0, SeekOrigin.Begin);
            int readTotal = 0, readNow;
            while (readTotal < PCMData.Length && (readNow = ws.Read(PCMData, readTotal, PCMData.Length - readTotal)) > 0)
                readTotal += readNow;

            //Fill MaxVal variable:
            MaxVal = (long)Math.Pow(2, ws.Format.wBitsPerSample - 1);

            //Make the Audio meter data:
            DownSample(Format, ref PCMData, PCMData.Length, out AMFormat, ref AMData, 20 /*SamplingRate*/);
        }

        /// <summary>
        /// Replaces the stream's rate. PCMData holds per-channel peaks at SamplingRate per second,
        /// and Format is the clone with that rate. The meter data is then built from these peaks at
        /// 20 per second. MaxVal is the format's maximum, as in the other constructor.
        /// </summary>
        public WaveData(WaveStream ws, int SamplingRate)
        {
            //Read the audio:
            byte[] SrcPCMData = new byte[ws.Length];
            //I don't know why, but in many cases seeking is needed before reading!:
            ws.Seek(0, SeekOrigin.Begin);
            int readTotal = 0, readNow;
            while (readTotal < SrcPCMData.Length && (readNow = ws.Read(SrcPCMData, readTotal, SrcPCMData.Length - readTotal)) > 0)
                readTotal += readNow;

            //Make the PCM downsampled data:
            DownSample(ws.Format, ref SrcPCMData, ws.Length, out Format, ref PCMData, SamplingRate);

            //Fill MaxVal variable:
            MaxVal = (long)Math.Pow(2, Format.wBitsPerSample - 1);

            //Make the Audio meter data:
            DownSample(Format, ref PCMData, PCMData.Length, out AMFormat, ref AMData, 20);
        }

        /// <summary>
        /// Retrieves information about a WaveData.
        /// </summary>
        /// <param name="SamplesPerSec">Contains any valid value to heart the SonicY caching system</param>
        /// <param name="OutFormat">Wave format descriptor.</param>
        /// <param name="Bytes">length of the data in bytes.</param>
        /// <returns>True on success</returns>
        public bool GetInfo(double SamplesPerSec, out WaveFormat OutFormat, out int Bytes)
        {
            // A clone is handed out so the caller cannot change this object's Format.
            // SamplesPerSec is not read.
            OutFormat = Format.Clone() as WaveFormat;
            Bytes = PCMData.Length;
            return true;
        }

        /// <summary>
        /// Retrieves PCM audio data.
        /// </summary>
        /// <param name="Target">The audio data will be written to this object (cache data target).</param>
        /// <param name="OutFormat">Wave format descriptor.</param>
        /// <param name="StartSample">start sample of the audio data to be retrieved.</param>
        /// <param name="Samples">total number of samples.</param>
        /// <returns></returns>
        public ICacheRequest GetData(ICacheDataTarget Target, WaveFormat OutFormat,
            long StartSample, long Samples)
        {
            ThreadInfo ti = new ThreadInfo();
            ti.wd = this;
            ti.Target = Target;
            // Samples count whole frames. For 16-bit stereo, sample 100 starts at byte 100 * 16 /
            // 8 * 2 = 400. OutFormat is not consulted, and data is always served in Format.
            ti.Start = StartSample * Format.wBitsPerSample / 8 * Format.nChannels;
            ti.Count = Samples * Format.wBitsPerSample / 8 * Format.nChannels;

            // The copy runs on its own background thread so this call returns at once. A
            // background thread does not keep the process alive.
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(MyThread));
            t.IsBackground = true;
            t.Start(ti);
            return _myCacheRequest;
        }

        public class ThreadInfo
        {
            public WaveData wd;
            public ICacheDataTarget Target;
            public long Start;
            public long Count;
        }

        /// <summary>
        /// Waits one second, then copies Count bytes from Start and hands them to the target with
        /// Format. The range must lie inside PCMData.
        /// </summary>
        private static void MyThread(object threadParam)
        {
            ThreadInfo ti = threadParam as ThreadInfo;
            byte[] b = new byte[ti.Count];

            System.Threading.Thread.Sleep(1000);

            for (long i = 0; i < ti.Count; i++)
            {
                b[i] = ti.wd.PCMData[ti.Start + i];
            }
            ti.Target.Create(ti.wd._myCacheRequest, b, ti.wd.Format);
        }

        /// <summary>
        /// Audio ducking samples are not provided; always returns false.
        /// </summary>
        /// <param name="OutFormat">Wave format descriptor.</param>
        /// <returns></returns>
        public bool GetAudioDuckingSamples(out WaveFormat OutFormat, long StartSample, long Samples)
        {
            OutFormat = new WaveFormat(0, 0, 0);
            return false;
        }

        /// <summary>
        /// Builds a peak envelope. Each output sample holds the largest absolute value in its span
        /// of source frames, channel by channel. Only 16-bit samples are read as signed; any other
        /// width is read one unsigned byte at a time.
        /// Example: one second of 44100 Hz 16-bit stereo (176400 bytes) at 20 gives 20 frames, or
        /// 80 bytes.
        /// </summary>
        private void DownSample(WaveFormat SrcFormat, ref byte[] SrcData, long SrcDataLen,
            out WaveFormat OutFormat, ref byte[] OutData, int SamplingRate)
        {
            //Determine wave data parameters:
            OutFormat = SrcFormat.Clone() as WaveFormat;
            OutFormat.nSamplesPerSec = SamplingRate;
            long MaxPeak = 0;
            long BytesPerSample = SrcFormat.wBitsPerSample / 8;
            long Channels = SrcFormat.nChannels;
            long BytesInFrame = BytesPerSample * Channels;
            // This counts frames, not single samples: 176400 / 2 / 2 = 44100.
            long SrcSamples = SrcDataLen / Channels / BytesPerSample;
            long DstSamples = (long)((double)SrcSamples * SamplingRate / SrcFormat.nSamplesPerSec);

            //Create a new byte array:
            OutData = new byte[DstSamples * Channels * BytesPerSample];

            //Determine start and end of sample for source data:
            long SampleStart, SampleEnd, DstSample;
            // For 44100 down to 20, each output frame covers 2205 source frames. If DstSamples is
            // 0 the step is infinite, but the loops below never run and OutData stays empty.
            double SrcSampleStep = (double)SrcSamples / DstSamples;

            //Create OutData with peaks:
            //Down sample every channel separately:
            short SrcSample, MaxSample;
            for (int ch = 0; ch < Channels; ch++)
            {
                for (int dstPos = 0; dstPos < DstSamples; dstPos++)
                {
                    MaxSample = 0;
                    SampleStart = (long)(SrcSampleStep * dstPos);
                    // Turns a frame index into the byte offset of channel ch: (ch + frame *
                    // Channels) * BytesPerSample.
                    SampleStart = (ch + SampleStart * Channels) * BytesPerSample;
                    SampleEnd = (long)(SrcSampleStep * (dstPos + 1));
                    SampleEnd = (ch + SampleEnd * Channels) * BytesPerSample;
                    // Stops this channel once a span would reach past the source length. The
                    // output bytes left over stay zero.
                    if (SampleEnd > SrcDataLen) break;
                    // Steps a whole frame at a time so only this channel's samples are read.
                    for (long bytePos = SampleStart; bytePos < SampleEnd; bytePos += BytesInFrame)
                    {
                        //Calculate SrcSample from the 1 or 2 bytes:
                        if (BytesPerSample == 2)
                            SrcSample = (short)(SrcData[bytePos] | (SrcData[bytePos + 1] << 8));
                        else
                            SrcSample = SrcData[bytePos];

                        //Collect the loudest sample
                        int AbsSample = Math.Abs((int)SrcSample);
                        // The clamp is needed because the absolute value of -32768 does not fit in
                        // a short.
                        if (AbsSample > MaxSample) MaxSample = (short)Math.Min(AbsSample, short.MaxValue);
                    }
                    //Save the loudest sample in the buffer (only if it is not at the end of the stream)
                    DstSample = (ch + dstPos * Channels) * BytesPerSample;
                    if (BytesPerSample == 2)
                    {
                        // Little-endian, low byte first, matching how the source is read.
                        OutData[DstSample] = (byte)(MaxSample);
                        OutData[DstSample + 1] = (byte)(((ushort)MaxSample) >> 8);
                    }
                    else
                        OutData[DstSample] = (byte)MaxSample;
                    if (MaxSample > MaxPeak) MaxPeak = MaxSample;
                }
            }
        }

        /// <summary>
        /// i is the byte offset of a frame. Left gets channel 0 and Right the last channel read, so
        /// for mono both are the same value.
        /// </summary>
        private void GetAMSample(long i, out long Left, out long Right)
        {
            Left = Right = 0;
            for (int ch = 0; ch < AMFormat.nChannels; ch++)
            {
                if (AMFormat.wBitsPerSample == 16)
                    Right = AMData[i] | (AMData[i + 1] << 8);
                else
                    Right = AMData[i];
                if (ch == 0) Left = Right;
                i += AMFormat.wBitsPerSample / 8;
            }
        }

        double LastAMPos = 0;
        /// <summary>
        /// Position is in seconds. Returns the peak at that time. If Position moved forward by at
        /// most one second since the last call, every meter frame passed over is folded in as well,
        /// so short peaks between UI updates still show. A jump backwards, or one of more than a
        /// second, reports only the current frame.
        /// </summary>
        public bool GetAudioMeterData(double Position, out long Left, out long Right)
        {
            if (AMData == null)
            {
                Left = Right = 0;
                return false;
            }

            //Determine wave data parameters:
            long DataLen = AMData.Length;
            long Channels = AMFormat.nChannels;
            long BytesPerSample = AMFormat.wBitsPerSample / 8;
            long AMSamples = (long)(DataLen / Channels / BytesPerSample);

            //Determine sample number in AM data:
            long AmSampleIdx = (long)(Position * AMFormat.nSamplesPerSec);
            // A negative position or one past the data gives zeros and false, but is still
            // recorded as the last position.
            if (AmSampleIdx >= AMSamples || Position < 0)
            {
                Left = Right = 0;
                LastAMPos = Position;
                return false;
            }

            //Get the loudest sample:
            GetAMSample(AmSampleIdx * AMFormat.wBitsPerSample / 8 * AMFormat.nChannels, out Left, out Right);

            //Go backwards if the meter displaying time isn't consecutive anymore:
            if (Position <= LastAMPos || Position > LastAMPos + 1.0)
            {
                LastAMPos = Position;
                return true;
            }

            //Copy the data in the buffer - from the last "calculated" position to the new one (so no meter data is lost):
            long BytesPerFrame = AMFormat.nChannels * AMFormat.wBitsPerSample / 8;
            // Example at 20 per second, 16-bit stereo: last 1.0 s and now 1.5 s give bytes 84 to
            // 120, i.e. frames 21 to 30. Frame 20 was already reported on the previous call.
            long LastPos = (long)(LastAMPos * AMFormat.nSamplesPerSec + 1.0) * BytesPerFrame;
            long CurPos = (long)(Position * AMFormat.nSamplesPerSec) * BytesPerFrame;
            long l, r;
            // CurPos lies inside AMData because AmSampleIdx was checked above.
            for (long i = LastPos; i <= CurPos; i += BytesPerFrame)
            {
                GetAMSample(i, out l, out r);
                if (Left < l) Left = l;
                if (Right < r) Right = r;
            }

            LastAMPos = Position;
            return true;
        }

        /// <summary>
        /// This is the PCMData array itself, so writes through it change this object's data.
        /// </summary>
        public byte[] SamplesData { get { return PCMData; } }
    }
}
