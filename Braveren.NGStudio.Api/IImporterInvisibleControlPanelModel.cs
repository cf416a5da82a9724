/*
 * Declares further importer settings. These cover audio volume and mute, file names per import
 * kind, the current tag and collection, animation options, and capture mode. They also cover
 * duplicate and delete handling, media types, the import window rectangle and file naming. Video
 * and audio settings are passed in and returned as string lists. Last device ids are kept both by
 * DeviceType and by ImportMode.
 */
using System.Collections.Generic;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.Api.CyriRel;
using StopMotionImportMode = Braveren.NGStudio.Api.Import.ImportManagement.StopMotionImportMode;

namespace Braveren.NGStudio.Api
{
	public interface IImporterInvisibleControlPanelModel : IPublicInterface
	{
		double AudioVolume { get; set; }
		bool IsAudioMute { get; set; }

		/// <summary>
		/// AudioVolume and IsAudioMute each have their own Specified flag, which is a separate
		/// read-write property from the value itself.
		/// </summary>
		bool IsAudioVolumeSpecified { get; set; }
		bool IsAudioMuteSpecified { get; set; }
		
		string DvdBdFileName { get; set; }
		string StopMotionFileName { get; set; }
		string SnapshotFileName { get; set; }
		string CaptureFileName { get; set; }
		string ImportFileName { get; set; }

		string CurrentTag { get; set; }
		
		ImportAsAnimationMode ImportAsAnimation { get; set; }

		FrameRatePreset AnimationFrameRate { get; set; }

		bool StopCapturingOnSiganlEnds { get; set; }
		CaptureMode CaptureMode { get; set; }
		CaptureMode DefaultCaptureMode { get; }

		IgnoreDuplicationMode IgnoreDuplication { get; set; }

		ItemActions ItemAction { get; set; }

		DeleteOriginalType DeleteOriginal { get; set; }

		DeviceType LastDeviceType { get; set; }

		List<string> SelectedMediaTypesList { get; set; }

		Rect ImportWindowLastRect { get; set; }

		bool FirstTimeRunning { get; set; }

		bool DeleteOriginalItemShowNextTimeFlag { get; set; }

		/// <summary>
		/// The interval is read-write with a read-only default, the same pattern as CaptureMode and
		/// DefaultCaptureMode.
		/// </summary>
		int SceneDetectionInterval { get; set; }
		int DefaultSceneDetectionInterval { get; }

		int CaptureFormatIndex { get; set; }

		string CurrentCollection { get; set; }

		FilenameType FilenameType { get; set; }
		
		FilePrefixType FilePrefixType { get; set; }

		void ResetFilenameSettings();

		void SaveChanges();
		
		/// <summary>
		/// Serialize and Deserialize pair up by kind: video settings go in and come back as
		/// List&lt;string&gt;, and audio settings have a matching pair.
		/// </summary>
		void SerializeVideoSettings(List<string> serializeVideoSettings);

		List<string> DeserializeVideoSettings();

		void SerializeAudioSettings(List<string> serializeAudioSettings);

		List<string> DeserializeAudioSettings();

		/// <summary>
		/// The last device id has two keyings, by DeviceType and by ImportMode, each with a
		/// matching get and set.
		/// </summary>
		string GetLastDeviceID(DeviceType deviceType);
		void SetLastDeviceID(DeviceType deviceType, string deviceID);

        string GetLastDeviceID(ImportMode importMode);
        void SetLastDeviceID(ImportMode importMode, string deviceID);
	}
}
