// Stand-in for the native media engine, which is outside this code: its voice-over recorder, the
// audio input the movie editor records narration from. There is no sound device here: the
// recording is silence, written on StopRecord as a PCM wave file of the format Init was given and
// as long as the recorder recorded (pauses not counted).
using System;
using System.Diagnostics;
using System.IO;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class VoiceOverRecorder : IVoiceOverRecorder
    {
        private readonly Stopwatch _recorded = new Stopwatch();
        private string _path;
        private ushort _channels;
        private ushort _bitDepth;
        private ushort _sampleRate;

        public string Description { get { return "VoiceOverRecorder"; } }
        public string DeviceName { get { return "Stand-in audio input"; } }
        public string InputPinName { get { return "Silence"; } }

        /// <summary>
        /// 0 on success; -1 when a recording is set up already or the format can't be written.
        /// </summary>
        public int Init(string strFilepath, ushort wChannels, ushort wBitDepth, ushort dwSampleRate)
        {
            if (_path != null || string.IsNullOrEmpty(strFilepath) || wChannels == 0 || wBitDepth % 8 != 0 || wBitDepth == 0 || dwSampleRate == 0)
                return -1;
            _path = strFilepath;
            _channels = wChannels;
            _bitDepth = wBitDepth;
            _sampleRate = dwSampleRate;
            _recorded.Reset();
            return 0;
        }

        public int StartRecord()
        {
            if (_path == null || _recorded.IsRunning)
                return -1;
            _recorded.Start();
            return 0;
        }

        public int PauseRecord()
        {
            if (!_recorded.IsRunning)
                return -1;
            _recorded.Stop();
            return 0;
        }

        public int StopRecord()
        {
            if (_path == null)
                return -1;
            _recorded.Stop();
            WriteWave(_path, (long)(_recorded.Elapsed.TotalSeconds * _sampleRate));
            return 0;
        }

        public int Uninit()
        {
            _path = null;
            return 0;
        }

        private void WriteWave(string path, long frames)
        {
            int blockAlign = _channels * _bitDepth / 8;
            long dataLength = frames * blockAlign;
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new[] { 'R', 'I', 'F', 'F' });
                writer.Write((int)(36 + dataLength));
                writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)_channels);
                writer.Write((int)_sampleRate);
                writer.Write(_sampleRate * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)_bitDepth);
                writer.Write(new[] { 'd', 'a', 't', 'a' });
                writer.Write((int)dataLength);
                writer.Write(new byte[dataLength]);
            }
        }
    }
}
