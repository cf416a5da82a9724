using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.Export.ExportControlPanel
{
    /// <summary>
    /// What the last export wrote: a file or a folder.
    /// </summary>
    public enum ExportResult
    {
        File,
        Folder,
    }

    /// <summary>
    /// The export's settings kept in the control panel: target folders and files, autonaming and
    /// the actions after an export.
    /// </summary>
    public interface IExportControlPanelModel : INotifyPropertyChanged
    {
        bool EnableAutonaming { get; set; }
        bool TriggerAddToDatabase { get; set; }
        bool TriggerOpenResultFolder { get; set; }
        bool TriggerPCShutdown { get; set; }
        bool TriggerAcousticNotification { get; set; }
        string TargetFilePath { get; set; }
        string TempFilePath { get; set; }
        string TargetVideoFolderPath { get; set; }
        string TargetAudioFolderPath { get; set; }
        ExportResult LastExportResult { get; set; }
    }
}
