/*
 * Declares import target settings. Video, audio, image and project each have a target path, a
 * subfolder path and a SubfolderType. Scene detection, stop-motion mode, item asset type and the
 * snapshot location and formats sit alongside them. ResetTargetSettings and SaveChanges act on the
 * whole set.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.Api.Import;

namespace Braveren.NGStudio.Api
{
	public interface IImporterControlPanelModel : IPublicInterface
	{
		string TargetVideoPath { get; set; }
		string TargetVideoSubfolderPath { get; set; }

		string TargetAudioPath { get; set; }
		string TargetAudioSubfolderPath { get; set; }

		string TargetImagePath { get; set; }
		string TargetImageSubfolderPath { get; set; }

		string TargetProjectPath { get; set; }
		string TargetProjectSubfolderPath { get; set; }

		Import.ImportManagement.SubfolderType TargetVideoSubfolderType { get; set; }
		Import.ImportManagement.SubfolderType TargetImageSubfolderType { get; set; }
		Import.ImportManagement.SubfolderType TargetAudioSubfolderType { get; set; }
		Import.ImportManagement.SubfolderType TargetProjectSubfolderType { get; set; }

		CyriRel.SceneDetectMethod SceneDetectMethod { get; set; }

		Import.ImportManagement.StopMotionImportMode StopMotionImportMode { get; set; }

		Import.ImportManagement.ImportItemAssetType ItemAssetType { get; set; }
        
		
		/// <summary>
		/// The snapshot default name and both formats are read-only, so SnapshotPath is the only
		/// snapshot value callers can set here.
		/// </summary>
		string SnapshotFileDefaultName { get; }
		string SnapshotPath { get; set; }
		string SnapshotFormat { get; }
		string Snapshot3DFormat { get; }
		
		
		void ResetTargetSettings();

		void SaveChanges();
	}
}
