/*
 * Declares a recorder whose DeviceName and InputPinName are read-only; Init, StartRecord,
 * PauseRecord, StopRecord and Uninit each return an Int32.
 */
using Braveren.AppFramework;
using System;

namespace Braveren.TaltaNia
{
    [CSharpGenerator.ExportedInterface("2299EA72-DAA1-4d34-9C73-AF3CA44B411C")]
    public interface IVoiceOverRecorder : IPublicInterface
    {
        String DeviceName { get; }
        String InputPinName { get; }

        /// <summary>
        /// The sample rate is a UInt16 here, so it cannot exceed 65535; IVoiceRecorder.Init takes a
        /// UInt32 instead.
        /// </summary>
        Int32 Init(String strFilepath, UInt16 wChannels, UInt16 wBitDepth, UInt16 dwSampleRate);

        Int32 StartRecord();

        Int32 PauseRecord();

        Int32 StopRecord();

        Int32 Uninit();
    }
}
