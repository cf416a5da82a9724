/*
 * Wraps the application's background job display to show one progress job for smart operations.
 * The display is fetched once at construction, and if it is absent every method does nothing.
 * JobStarted opens the job and remembers its id, ProgressChanged updates it only while it is
 * running, and JobEnded closes it. A cancel from the display is forwarded through JobCanceling and
 * stops further progress updates.
 */
using System;
using Braveren.AppFramework;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    public class ProgressDisplay
    {
        public ProgressDisplay()
        {
            _bgDisplay = PublicInterface.Get<IBackgroundJobDisplay>();
            _isReady = _bgDisplay != null;
        }

        private readonly IBackgroundJobDisplay _bgDisplay;
        /// <summary>
        /// Id returned by StartBackgroundJob and used for every later progress and end call.
        /// </summary>
        private int _displayJobId;
        private readonly bool _isReady;
        private bool _isRunning;
        private readonly string _smartProgressHeader = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart._smartProgressHeader");

        public bool IsRunning { get { return _isRunning; } }

        public void JobStarted(bool canCancel)
        {
            if (_isReady)
            {
                BackgroundJobOptions options = GetBackgroundJobOptions(canCancel);
                _displayJobId = _bgDisplay.StartBackgroundJob(_smartProgressHeader, "smart", options);

                // Only cancelable jobs subscribe to the display's cancel event, while JobEnded
                // always unsubscribes.
                if (canCancel)
                {
                    _bgDisplay.JobCanceling += OnJobCanceling;
                }
                _isRunning = true;
            }
        }

        /// <summary>
        /// Both cases show a short-lived progress bar; CanCancel is added only when it is
        /// requested.
        /// </summary>
        private BackgroundJobOptions GetBackgroundJobOptions(bool canCancel)
        {
            BackgroundJobOptions backgroundJobOptions = 0;

            if (canCancel)
            {
                backgroundJobOptions = BackgroundJobOptions.ShowProgressBar | BackgroundJobOptions.Shortlived |
                                       BackgroundJobOptions.CanCancel;
            }
            else
            {
                backgroundJobOptions = BackgroundJobOptions.ShowProgressBar | BackgroundJobOptions.Shortlived;
            }

            return backgroundJobOptions;
        }

        /// <summary>
        /// Raises this class's event first, then marks the job as not running so that later
        /// ProgressChanged calls are ignored. The job itself stays open until JobEnded is called.
        /// </summary>
        private void OnJobCanceling(object sender, BackgroundJobCancelingEventArgs e)
        {
            if (JobCanceling != null)
            {
                JobCanceling(sender, new EventArgs());
            }
            _isRunning = false;
        }

        public void ProgressChanged(double percentageCompleted, string progressMessage)
        {
            if (_isReady && _isRunning)
            {
                _bgDisplay.SetProgressText(_displayJobId, progressMessage);
                _bgDisplay.SetProgress(_displayJobId, percentageCompleted);
            }
        }

        public void JobEnded()
        {
            if (_isReady)
            {
                _bgDisplay.JobCanceling -= OnJobCanceling;

                _bgDisplay.EndBackgroundJob(_displayJobId);
                _isRunning = false;
            }
        }

        public event EventHandler JobCanceling;
    }
}
