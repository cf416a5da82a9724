/*
 * Adapts an IWavform source to the IWaveData interface. A sample request becomes a Wavform
 * descriptor holding the output format, the sample range and any assigned marks, which GetWav then
 * serves. Info queries go through GetWavInfo. Only the second constructor sets marks.
 */
using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.ElromexTools
{
  public class Wavform2Wavedata : IWaveData
  {
    private IWavform _wf;
    private MTime _markIn;
    private MTime _markOut;

    public Wavform2Wavedata(IWavform wf)
    {
      _wf = wf;
    }

    public Wavform2Wavedata(IWavform wf, MTime markIn, MTime makrOut)
    {
      _wf = wf;
      _markIn = markIn;
      _markOut = makrOut;
    }
    #region IWaveData Members

    public ICacheRequest GetData(ICacheDataTarget Target, WaveFormat OutFormat, long StartSample, long Samples)
    {
      Wavform wav = new Wavform();
      wav.BitsPerSample = (byte)OutFormat.wBitsPerSample;
      wav.Channels = (byte)OutFormat.nChannels;
      wav.FirstSample = (int)StartSample;
      wav.SampleCount = (int)Samples;
      wav.SamplesPerSec = OutFormat.nSamplesPerSec;
      // Marks are copied only when assigned, so unset marks leave the descriptor's defaults.
      if (_markIn.IsAssigned)
        wav.tMarkIn = _markIn;
      if (_markOut.IsAssigned)
        wav.tMarkOut = _markOut;

      return _wf.GetWav(Target, wav, ThumbnailRequestOptions.tComplete, null);
    }

    public bool GetInfo(double SamplesPerSec, out WaveFormat OutFormat, out int Bytes)
    {
      Wavform wav;
      _wf.GetWavInfo(SamplesPerSec, out wav);
      OutFormat = new WaveFormat(wav.SamplesPerSec, wav.BitsPerSample, wav.Channels);
      // Example: 48000 samples at 16 bits and 2 channels gives 48000*16/8*2 = 192000 bytes.
      Bytes = wav.SampleCount * wav.BitsPerSample / 8 * wav.Channels;
      // True is returned regardless of what GetWavInfo reported.
      return true;
    }

    public byte[] SamplesData
    {
      // No sample buffer is kept here, so data is only available through GetData.
      get { return null; }
    }

    /// <summary>
    /// The engine's waveform gives no audio ducking samples.
    /// </summary>
    public bool GetAudioDuckingSamples(out WaveFormat OutFormat, long StartSample, long Samples)
    {
      // The out parameter must be assigned, so an all-zero format goes with false.
      OutFormat = new WaveFormat(0, 0, 0);
      return false;
    }

    #endregion
  }

}
