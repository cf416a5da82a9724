/*
 * Shows the list of running background jobs and the window that hosts it, and serves as the job
 * display. Callers start a job and get an id, then update its description and progress by that id
 * and finally end or cancel it. Ending or cancelling does not remove a job at once: the id is
 * queued, and a two-second dispatcher timer removes all queued jobs, raises JobEnded for each and
 * hides the window once the list is empty. The job collection is guarded by locking it, and
 * additions are made on the dispatcher. Row buttons cancel or dismiss one job; the close button
 * asks before requesting cancellation of every cancellable job.
 */
namespace DesktopNS
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;

    /// <summary>
    /// Interaction logic for BackgroundJobControl.xaml
    /// </summary>
    public partial class BackgroundJobControl : UserControl, IBackgroundJobDisplay
    {
        /// <summary>
        /// Last id handed out. It is incremented atomically, so the first job gets 1 and concurrent
        /// callers get distinct ids.
        /// </summary>
        private int _currentJobId = 0;
        /// <summary>
        /// One shared timer for all pending removals, so jobs ended within the same wait are
        /// removed in a single tick.
        /// </summary>
        private DispatcherTimer _hideTimer = null;
        /// <summary>
        /// Set by Shutdown; once true, Show does nothing, so queued ShowControl calls cannot reopen
        /// the window.
        /// </summary>
        private bool _isShuttingDown = false;

        public ObservableCollection<BackgroundJob> Jobs
        {
            get { return _jobs; }
        }

        public BackgroundJobControl()
        {
            this.InitializeComponent();
            _hideTimer = new DispatcherTimer();
            _hideTimer.Interval = TimeSpan.FromSeconds(2);
            _hideTimer.Tick += OnHideTimerTick;
            
            // Requires a main window to exist when the control is constructed. Any state change of
            // that window re-shows the panel if jobs remain.
            Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;
        }

        void MainWindow_StateChanged(object sender, EventArgs e)
        {
            int jobCount = 0;
            lock (_jobs)
            {
                jobCount = _jobs.Count;
            }
            if(jobCount > 0)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(ShowControl));
            }
        }

        void ShowControl()
        {
            if(Application.Current == null)
            {
                //case 387000 A WPFTimer don't know about the Shutdown
                return;
            }
            if(Application.Current.MainWindow == null)
            {
                //case 387000 A WPFTimer don't know about the Shutdown
                return;
            }
            // While the main window is minimized the panel stays as it is; the next state change
            // of the main window retries.
            if(Application.Current.MainWindow.WindowState != WindowState.Minimized)
            {
                this.Show();
            }
        }

        public event EventHandler<BackgroundJobCancelingEventArgs> JobCanceling;

        public event EventHandler<BackgroundJobDismissedEventArgs> JobDismissed;

        public event EventHandler<BackgroundJobEndedEventArgs> JobEnded;

        /// <summary>
        /// Returns a new id even when a pending job with the same non-empty category is reused. In
        /// that case the job is re-initialized with the new id and options and no second entry is
        /// added. Example: with a pending "Render" job of id 3, starting another "Render" job
        /// returns 4, and the list keeps one entry, which becomes id 4 once the queued Init runs.
        /// </summary>
        public int StartBackgroundJob(string jobDescription, string category, BackgroundJobOptions options)
        {
            //Check if we already have a background job with the same category
            int newJobId = System.Threading.Interlocked.Increment(ref _currentJobId);
            bool nosimilar = true;
            if (String.IsNullOrEmpty(category) == false)
            {
                BackgroundJob alreadyPendingJob = FindJob(category);
                if (alreadyPendingJob != null)
                {
                    var currentJobId = newJobId;
                    // BeginInvoke only queues the re-initialization. Until it runs, updates sent
                    // with the returned id find no job and ModifyJob ignores them.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                alreadyPendingJob.Init(currentJobId, category, options);
                            }
                        ));
                    nosimilar = false;
                }
            }
            if (nosimilar)
            {
                var task = new BackgroundJob(newJobId, category, options);
                // Set before the job is listed, so this notification reaches no handler.
                task.Description = jobDescription;

                // Jobs is modified outside main thread - create a job on dispatcher thread
                this.Dispatcher.Invoke(new Action(() =>
                    {
                    
                        // The surrounding Invoke blocks until this runs. The job is therefore
                        // listed before its id is returned, and later updates by that id find it.
                        lock (_jobs)
                        {
                            // AddOnTop wins when both flags are set.
                            if ((options & BackgroundJobOptions.AddOnTop) != 0)
                            {
                                _jobs.Insert(0, task);
                            }
                            else if ((options & BackgroundJobOptions.AddAfterOtherTopTaskJobs) != 0)
                            {
                                // Stops at the first job without AddOnTop, so the new job goes
                                // right after the leading top jobs. Example: options [AddOnTop,
                                // AddOnTop, none] give i = 2. An empty list or a list of only top
                                // jobs gives i = Count, which appends.
                                int i = 0;
                                for (; i < _jobs.Count; ++i)
                                {
                                    if ((_jobs[i].Options & BackgroundJobOptions.AddOnTop) != 0)
                                    {
                                        continue;
                                    }

                                    break;
                                }
                                _jobs.Insert(i, task);
                            }
                            else
                            {
                                _jobs.Add(task);
                            }
                        }

                    }));
            }

            // Runs for both new and reused jobs; ShowControl still skips while the main window is
            // minimized.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(ShowControl));

            return newJobId;
        }

        public void SetJobDescription(int jobId, string description)
        {
            ModifyJob(jobId, (j) => j.Description = description);
        }

        public void SetProgress(int jobId, double progress)
        {
            ModifyJob(jobId, (j) => j.ProgressValue = progress);
        }

        public void SetProgressText(int jobId, string text)
        {
            ModifyJob(jobId, (j) => j.ProgressText = text);
        }

        public void SetProgressImage(int jobId, System.Windows.Media.ImageSource progressImage)
        {
            throw new NotImplementedException();
        }

        public void CancelBackgroundJob(int jobId)
        {
            // Cancelling only relabels the job and queues its removal. The timer tick later raises
            // JobEnded, not a cancel event.
            string res = StringTranslator.GetString(@"Desktop.Background.Canceled");
            SetProgressText(jobId, res);
            DelayedHideRemoveJob(jobId);
        }

        public void EndBackgroundJob(int jobId)
        {
            string res = StringTranslator.GetString(@"Desktop.Background.Completed");
            EndBackgroundJob(jobId, res);
        }

        public void EndBackgroundJob(int jobId, string message)
        {
            // A null message keeps the current progress text; removal is delayed either way.
            if(message != null)
            {
                SetProgressText(jobId, message);
            }
            DelayedHideRemoveJob(jobId);
        }

        public string Description
        {
            get { return "BackgroundJobControl"; }
        }

        public BackgroundJobWindow OwnerWindow
        {
            get;
            set;
        }

        /// <summary>
        /// JobEnded is raised only if the job was still listed. An unknown id still leads to hiding
        /// the window when the list is empty.
        /// </summary>
        private void HideRemoveJob(int jobId)
        {
            var job = FindJob(jobId);
            if (job != null)
            {
                lock (_jobs)
                {
                    _jobs.Remove(job);
                }

                RaiseJobEnded(job.Id);
            }

            int count;
            lock (_jobs)
            {
                count = _jobs.Count;
            }
            if (count == 0)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        Hide();
                    }));
            }
        }

        private void DelayedHideRemoveJob(int jobId)
        {
            var job = FindJob(jobId);
            lock (_terminatingJobIds)
            {
                // An id may be queued twice; the second HideRemoveJob finds nothing, so JobEnded
                // is raised once per job.
                _terminatingJobIds.Add(jobId);
            }
            _hideTimer.Start();
        }

        private void OnHideTimerTick(object sender, EventArgs e)
        {
            var timer = sender as DispatcherTimer;
            // Stopping first makes each wait one-shot; the next end or cancel starts the timer
            // again.
            timer.Stop();
            RemoveTerminatingJobs();
        }

        private void RemoveTerminatingJobs()
        {
            int[] ids;
            lock (_terminatingJobIds)
            {
                // Copying and clearing under the lock means ids queued while removal runs wait for
                // the next tick instead of being dropped.
                ids = _terminatingJobIds.ToArray();
                _terminatingJobIds.Clear();
            }
            foreach (var id in ids)
            {
                HideRemoveJob(id);
            }
        }

        private void ModifyJob(int jobId, Action<BackgroundJob> action)
        {
            // Unknown ids, including those of jobs already removed, are ignored.
            var job = FindJob(jobId);
            if (job != null)
            {
                action(job);
            }
        }

        /// <summary>
        /// Returns the first job with a matching category; StartBackgroundJob calls it only with a
        /// non-empty category.
        /// </summary>
        private BackgroundJob FindJob(string category)
        {
            lock (_jobs)
            {
                foreach (var job in _jobs)
                {
                    if (job.Category == category)
                    {
                        return job;
                    }
                }
            }
            return null;
        }
        private BackgroundJob FindJob(int jobId)
        {
            lock (_jobs)
            {
                foreach (var job in _jobs)
                {
                    if (job.Id == jobId)
                    {
                        return job;
                    }
                }
            }
            return null;
        }

        private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            // If we're terminating as much jobs as there is jobs then consider that the user wants to close the control
            if (_terminatingJobIds.Count >= _jobs.Count)
            {
                // Removes queued jobs now instead of waiting for the timer tick.
                RemoveTerminatingJobs();
                return;
            }

            // Otherwise, count what's left
            int remainingCount = 0;
            lock (_jobs)
            {
                // Counts every listed job with CanCancel, including jobs already queued for
                // removal.
                remainingCount = _jobs.Where((j) => (j.Options & BackgroundJobOptions.CanCancel) != 0).Count();
            }

            // Nothing left to cancel
            if (remainingCount == 0)
            {
                this.Hide();
                return;
            }

            // Show question
            string title = StringTranslator.GetString("Desktop.Background.CanceligAskCaption");
            string body = string.Empty;
            if (remainingCount == 1)
            {
                body = StringTranslator.GetString("Desktop.Background.SingleJobCanceligAsk");
            }
            else
            {
                body = StringTranslator.GetString("Desktop.Background.MultipleJobsCanceligAsk");
            }

            // Yes is the default button, and any other answer leaves every job running. The
            // dialog's parent is OwnerWindow's owner, falling back to the main window.
            if (BraverenMessageBox.Show(OwnerWindow.Owner ?? Application.Current.MainWindow, body, title, MessageBoxButton.YesNo, MessageBoxResult.Yes) != MessageBoxResult.Yes)
            {
                return;
            }
            
            if (JobCanceling != null)
            {
                // We don't assume that all cancellable jobs will be cancelled - terminated jobs may run to the end
                lock (_jobs)
                {
                    foreach (var job in _jobs)
                    {
                        if ((job.Options & BackgroundJobOptions.CanCancel) != 0)
                        {
                            // This only raises the request; jobs stay listed until their owners
                            // end or cancel them, apart from queued ones removed below.
                            JobCanceling(this, new BackgroundJobCancelingEventArgs(job.Id));
                        }
                    }
                }
            }

            RemoveTerminatingJobs();
            // The window is hidden even if cancelled jobs are still listed; a later start or
            // main-window state change shows it again.
            this.Hide();
        }

        public void Shutdown()
        {
            _isShuttingDown = true;
            this.Hide();
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            if(JobCanceling != null)
            {
                FrameworkElement fe = sender as FrameworkElement;

                // Each row's button has that row's job as its DataContext.
                var job = fe.DataContext as BackgroundJob;
                JobCanceling(this, new BackgroundJobCancelingEventArgs(job.Id));
            }
        }

        private void OnDismissClicked(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;

            BackgroundJob job = fe.DataContext as BackgroundJob;
            // Dismissal removes the job at once, so JobEnded is raised before JobDismissed.
            HideRemoveJob(job.Id);
            if (JobDismissed != null)
            {
                JobDismissed(this,
                    new BackgroundJobDismissedEventArgs(job.Id));
            }
        }

        private void Hide()
        {
            try
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                // Tag records the last requested state as the text "Hide" or "Show".
                this.Tag = "Hide";
                OwnerWindow.Hide();
            }
            catch (InvalidOperationException)
            {
                // Hide and Show may be called after the background job control window is closed.
            }
        }

        private void Show()
        {

            //System perturbations - just don't do anything
            if(_isShuttingDown)
            {
                return;
            }

            try
            {
                OwnerWindow.Show();
                this.Visibility = System.Windows.Visibility.Visible;
                this.Tag = "Show";
            }
            catch (InvalidOperationException)
            {
                // Hide and Show may be called after the background job control window is closed.
            }
        }

        private void RaiseJobEnded(int jobId)
        {
            if (JobEnded != null)
            {
                JobEnded(this, new BackgroundJobEndedEventArgs(jobId));
            }
        }

        /// <summary>
        /// Bound by the view and guarded by locking the collection itself; additions happen on the
        /// dispatcher.
        /// </summary>
        private ObservableCollection<BackgroundJob> _jobs = new ObservableCollection<BackgroundJob>();
        /// <summary>
        /// Ids of ended or cancelled jobs waiting for the timer tick, guarded by their own lock.
        /// </summary>
        List<int> _terminatingJobIds = new List<int>();
    }
}
