using System.Linq;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Interface for getting progress update from a DVD Export.
    /// </summary>
    public interface IDVDExportProgress
    {
        /// <summary>
        /// Called when the DVD Exporter has update to the progress.
        /// </summary>
        /// <param name="args"><see cref="UpdateEventArgs"/> identifying the progress update</param>
        void OnUpdate(UpdateEventArgs args);

        /// <summary>
        /// Called when the DVD Exporter encounters an error.
        /// </summary>
        /// <param name="args"><see cref="DisplayErrorEventArgs"/> idenfying the error</param>
        void OnDisplayError(DisplayErrorEventArgs args);

        /// <summary>
        /// Called when the DVD Exporter finished export.
        /// </summary>
        /// <param name="args"><see cref="ExportEndedEventArgs"/> identifying results of the export</param>
        void OnExportEnded(ExportEndedEventArgs args);
    }

}
