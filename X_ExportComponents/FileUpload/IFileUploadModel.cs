using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.Export.FileUpload
{
    public enum FileUploadModelState
    {
        Uploading,
        UploadCancelled,
    }

    /// <summary>
    /// An upload of library files to a web provider.
    /// </summary>
    public interface IFileUploadModel : INotifyPropertyChanged
    {
        FileUploadModelState State { get; set; }
    }
}
