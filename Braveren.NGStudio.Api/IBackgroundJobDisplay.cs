/*
 * Shows background jobs. StartBackgroundJob returns an integer job ID, and every later call takes
 * that ID to address one job: description, progress, text, image, cancel and end. Cancellation,
 * dismissal and ending are reported through three events.
 */
using System;
using System.Windows.Media;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Bit flags combined with OR; for example CanCancel | ShowProgressBar is 0x05.
    /// </summary>
    [Flags]
    public enum BackgroundJobOptions
    {
        None = 0,
        CanCancel = 0x01,
        CanDismiss = 0x02,
        ShowProgressBar = 0x04,
        ShowProgressText = 0x08,
        ShowImage = 0x10,
        Shortlived = 0x20,
        Indeterminate = 0x40,
        InteractiveJob = 0x80,
        ModalTask = 0x100,
        ShowAsWarning = 0x200,
        ShowAsError = 0x400,
        AddOnTop = 0x800,
        AddAfterOtherTopTaskJobs = 0x1000
    };

    public interface IBackgroundJobDisplay : IPublicInterface
    {
        event EventHandler<BackgroundJobCancelingEventArgs> JobCanceling;
        event EventHandler<BackgroundJobDismissedEventArgs> JobDismissed;
        event EventHandler<BackgroundJobEndedEventArgs> JobEnded;

        /// <summary>
        /// The returned ID is the handle every per-job call below needs.
        /// </summary>
        int StartBackgroundJob ( string jobDescription, string category, BackgroundJobOptions options );
        void SetJobDescription ( int jobId, string description );
        void SetProgress ( int jobId, double progress );
        void SetProgressText( int jobId, string progressText );
        void SetProgressImage( int jobId, ImageSource progressImage );
        void CancelBackgroundJob ( int jobId );
        void EndBackgroundJob ( int jobId );
        /// <summary>
        /// This overload also takes a message string; the one above ends the job without one.
        /// </summary>
        void EndBackgroundJob ( int jobId, string message );
    }
}
