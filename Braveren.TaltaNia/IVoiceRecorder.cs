/*
 * Declares a recorder like IVoiceOverRecorder, but it has Release instead of Uninit and a UInt32
 * sample rate. It adds volume get and set calls, an input level reading and audio meter start and
 * stop calls.
 */
using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    [CSharpGenerator.ExportedInterface("A97791F4-DB30-44b7-8C52-5B8B714ADE28")]
    public interface IVoiceRecorder : IPublicInterface
    {
        /// <summary>
        /// Both names have setters here, unlike the read-only names on IVoiceOverRecorder.
        /// </summary>
        String DeviceName { get; set; }
        String InputPinName { get; set; }

        Int32 Init(String file_path, UInt16 channels, UInt16 bit_depth, UInt32 sample_rate);

        Int32 Release();

        Int32 StartRecord();

        Int32 PauseRecord();

        Int32 StopRecord();

        Double GetAudioInputLevel();

        void SetVolumeLevel(Double level);

        Double GetVolumeLevel();

        void StartAudioMeter();

        void StopAudioMeter();
    }
}
