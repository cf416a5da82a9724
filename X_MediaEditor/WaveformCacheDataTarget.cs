/*
 * Finds the peak amplitude of a waveform slice across all channels and hands a normalization
 * factor to the model. It delivers that factor on the dispatcher of the thread that constructed
 * the target. Both Create overloads return false whatever they do.
 */
using Braveren.AppFramework;

using System;
using System.Linq;
using System.Windows.Threading;


namespace MediaEditor
{
    class WaveformCacheDataTarget : ICacheDataTarget
    {
        int _NumSamples;
            /// <summary>
        /// rufe async normalize auf, um im UI-Thread anzuzeigen.
        /// </summary>
        Dispatcher _myDispatcher;  
        ClipEditorAVModel _model;

        public WaveformCacheDataTarget(ClipEditorAVModel model, int NumSamples)
        {
            // Captures the constructing thread's dispatcher, so EndNormalize later runs on that
            // thread.
            _myDispatcher = Dispatcher.CurrentDispatcher;
            _model = model;
            _NumSamples = NumSamples;
        }


        public CacheItemCreationHints CreationHints
        {
            get { return CacheItemCreationHints.None; }
        }

        public bool NotifyNewRequest(ICacheRequest request)
        {
            return true;
        }

        public bool Create(ICacheRequest request, IntPtr buffer, object bufferDesc)
        {
            return false;
        }

        public bool Create(ICacheRequest request, byte[] buffer, object bufferDesc)
        {
            if (bufferDesc is WavCacheResult)
            {
                WavCacheResult wcr = bufferDesc as WavCacheResult;
                int h = 0;
                for (byte g = 0; g < wcr._ws.Channels; g++)
                {
                    byte[] samples = wcr._ws.GetSamples(g);

                    // Maps the requested start into the returned block and clamps it to 0..Count.
                    // For First 1000, FirstRequested 1200 and Count 500, scanning starts at index
                    // 200.
                    int startIndex = Math.Max(0, Math.Min(wcr._ws.Count, wcr._FirstRequested - wcr._ws.First));
                    int num = Math.Min(wcr._ws.Count, startIndex + _NumSamples);
                    for (int i = startIndex; i < num; i++)
                    {
                        // Measures each sample's distance from 128. The peak h is shared by all
                        // channels.
                        h = Math.Max(h, Math.Abs(samples[i] - 128));
                    }
                }
                // With a peak of 32 the factor is 2.0. A silent slice (h 0) gives 1.0, which
                // avoids a division by zero.
                double dval = h == 0 ? 1.0 : 64.0 / (double)h;
            
                if (false == _myDispatcher.CheckAccess() )
                {
                    // Invoke is synchronous, so the calling thread waits until EndNormalize has
                    // finished on the captured dispatcher.
                    _myDispatcher.Invoke(DispatcherPriority.Normal, new AsyncNormalize(DoAsyncNormalize), dval);
                }
                else
                {
                    DoAsyncNormalize(dval);
                }
            }
            return false;
        }


        public delegate void AsyncNormalize(double k);
        public void DoAsyncNormalize(double value)
        {
            _model.EndNormalize(value);
        }
    }
}
