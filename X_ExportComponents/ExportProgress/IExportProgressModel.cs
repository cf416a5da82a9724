/*
 * Declares what the engine reports while an export runs: a status text, a numeric progress value,
 * the current picture's bitmap data and a link string. It also declares four events, for a login
 * query, an error display, a bitmap buffer query and the end of a transformation, which the UI
 * side handles.
 */
using System;
using System.ComponentModel;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.ExportProgress
{
    /// <summary>
    /// The progress of the running export, as the engine reports it.
    /// </summary>
    public interface IExportProgressModel : INotifyPropertyChanged
    {
        event EventHandler<QueryLoginEventArgs> QueryLogin;
        event EventHandler<DisplayErrorEventArgs> DisplayError;
        event EventHandler<TransformationFinishedEventArgs> TransformationFinished;
        event EventHandler<QueryBitmapBufferEventArgs> QueryBitmapBuffer;

        string ProgressStatus { get; }
        double ProgressValue { get; }
        BitmapData BitmapData { get; }
        string LinkToUploadedFile { get; }
    }
}
