using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.Export.FileUpload
{
    public enum FileUploadModelState
    {
        LoggingIn,
        LoginFailed,
        Uploading,
        UploadCancelled,
        UploadFinished,
    }

    /// <summary>
    /// An upload of library files to a web provider.
    /// </summary>
    public interface IFileUploadModel : INotifyPropertyChanged
    {
        FileUploadModelState State { get; set; }
    }
}
