// Stand-in for the audio mixer services that the desktop's audio/video inspector asks for the
// name of the default recording device. It reads the first wave-in device of Windows (winmm); a
// failing winmm call throws MixerException.
using System;
using System.Runtime.InteropServices;

namespace Braveren.TaltaNia.AudioMixerServices
{
    public enum MixerType
    {
        In
    }

    /// <summary>
    /// The device behind a mixer.
    /// </summary>
    public class MixerDetail
    {
        public MixerDetail(string mixerName)
        {
            MixerName = mixerName;
        }

        public string MixerName { get; private set; }
    }

    public class MixerException : Exception
    {
        public MixerException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The mixer of the default recording (In) device.
    /// </summary>
    public class Mixer
    {
        private readonly MixerType _type;

        public Mixer(MixerType type)
        {
            _type = type;
        }

        /// <summary>
        /// The default recording device, or null when there is none.
        /// </summary>
        public MixerDetail DeviceDetail
        {
            get
            {
                uint count = waveInGetNumDevs();
                if (count == 0)
                    return null;

                WAVECAPS caps = new WAVECAPS();
                uint size = (uint)Marshal.SizeOf(typeof(WAVECAPS));
                uint result = waveInGetDevCaps(UIntPtr.Zero, ref caps, size);
                if (result != 0)
                    throw new MixerException(string.Format("Reading the caps of the default {0} device failed ({1})", _type, result));
                return new MixerDetail(caps.szPname);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WAVECAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint dwFormats;
            public ushort wChannels;
            public ushort wReserved1;
            public uint dwSupport;
        }

        [DllImport("winmm.dll")]
        private static extern uint waveInGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Unicode, EntryPoint = "waveInGetDevCapsW")]
        private static extern uint waveInGetDevCaps(UIntPtr deviceId, ref WAVECAPS caps, uint size);
    }

    public static class AudioControl
    {
        /// <summary>
        /// The name to show for a device: winmm cuts device names to 31 characters and may pad
        /// them, so the name is shown trimmed.
        /// </summary>
        public static string GetAudioSourceFriendlyName(string mixerName)
        {
            return mixerName == null ? string.Empty : mixerName.Trim();
        }
    }
}
