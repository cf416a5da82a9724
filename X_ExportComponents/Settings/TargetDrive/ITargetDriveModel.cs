using System;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive
{
    /// <summary>
    /// The export's target folder and the space on its drive.
    /// </summary>
    public interface ITargetDriveModel : INotifyPropertyChanged
    {
        string CurrentDirectory { get; set; }
        bool LowDiscSpace { get; }
        bool NoSpace { get; }
        long UsedSize { get; }
        long ExportedSize { get; }
        long TotalSize { get; }
        string DestinationCaption { get; }
    }

    /// <summary>
    /// Asks for the file to export to: a handler shows a save dialog starting in DefaultFolder
    /// with Filter, and sets FileName and Success.
    /// </summary>
    public class SaveDialogEventArgs : EventArgs
    {
        public string Filter { get; set; }
        public string DefaultFolder { get; set; }
        public string FileName { get; set; }
        public bool Success { get; set; }
    }

    /// <summary>
    /// Asks whether an existing file may be overwritten; if not, the export takes another name.
    /// </summary>
    public class FileAlreadyExistEventArgs : EventArgs
    {
        public FileAlreadyExistEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
        public bool Overwrite { get; set; }
    }
}
