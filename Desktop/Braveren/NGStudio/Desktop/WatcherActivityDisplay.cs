using System;
using System.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetWatcherService;


namespace Braveren.NGStudio.Desktop
{
  /// <summary>
  /// Shows watch-folder imports as a single background job and ends it after a period with no new
  /// activity.
  /// </summary>
  public class WatcherActivityDisplay
  {
    /// <summary>
    /// Used both as the first delay of the timer and as its period.
    /// </summary>
    const int _inactivityEndJobDelayMs = 3000; // 3 second
    
    IBackgroundJobDisplay        _bgDisplay;
    IAssetWatcherService         _watcherService;
    int                          _displayJobId;
    Timer                        _timer;
    bool                         _isJobRunning;

    // Will increase with every activty delivered by the watchers
    // Compared with the variable _lastTickActivityCounter inside the time function for
    // detecting if activity has occurred since last tick.
    int               _activityCounter;
    int               _lastTickActivityCounter;

    bool              _isProcessingAsset;

    /// <summary>
    /// For polling the changes in the watch folder and displaying job progress
    /// </summary>
    public WatcherActivityDisplay(IBackgroundJobDisplay bgDisplay, IAssetWatcherService watcherService)
    {
      _bgDisplay= bgDisplay;
      watcherService.WatcherActivity += OnWatcherActivity;
      _watcherService = watcherService;
    }

    /// <summary>
    /// For discarding resources and reference to the IBackgroundJobDisplay interface
    /// </summary>
    public void Shutdown()
    {
      _watcherService.WatcherActivity -= OnWatcherActivity;
    }


    /// <summary>
    /// Any activity other than processing a file only clears the busy flag. Only sources named
    /// "watchfolders" start or update the job.
    /// </summary>
    void OnWatcherActivity(object sender, AssetWatcherActivityEventArgs e)
    {
      if (e.Activity == AssetWatcherActivity.ProcessingAsset)
        _isProcessingAsset = true;
      else
      {
        _isProcessingAsset = false;
        return;
      }
      // This name is replaced before it is used, because the job is only started for watchfolders
      // sources.
      String jobName = StringTranslator.GetString("Desktop.Watcher");
      IFolderWatcher folderWatcher = e.Source as IFolderWatcher;
      if (folderWatcher != null && folderWatcher.Name == "watchfolders")
      {
        jobName = StringTranslator.GetString("Desktop.WatchFolder");
      
        // A burst of files reuses one job and only updates its progress text.
        if (!_isJobRunning)
        {
          _displayJobId = _bgDisplay.StartBackgroundJob(jobName, "watchers", BackgroundJobOptions.None | BackgroundJobOptions.InteractiveJob);
          _isJobRunning = true;
        }
        _bgDisplay.SetProgressText(_displayJobId,e.AssetDescription);
        // Each file bumps the counter so the next tick can see that activity happened.
        _activityCounter++;
        StartBackgroundJobTimer();
      }
    }

    /// <summary>
    /// If timer is not already running create one for about the time it takes for a job starts up.
    /// Fire regulary, which will end this function if user is long gone.
    /// </summary>
    void StartBackgroundJobTimer()
    {
      if (_timer == null)
      {
        _timer = new Timer(OnBackgroundTimerTick, null, _inactivityEndJobDelayMs, _inactivityEndJobDelayMs);
        // Resetting to 0 means the first tick after a restart always counts as active, because
        // _activityCounter is already at least 1.
        _lastTickActivityCounter = 0;
      }
    }

    /// <summary>
    /// Handle inactivity, which implies that background job has ended.
    /// Do nothing while filtering is ongoing.
    /// </summary>
    void OnBackgroundTimerTick(object sender)
    {
      if (_timer != null && _activityCounter == _lastTickActivityCounter)
      {
        if (!_isProcessingAsset)
        {
          _isJobRunning = false;
          _timer.Dispose();
          _timer = null;

          _bgDisplay.EndBackgroundJob(_displayJobId, null);
        }
        //else: do nothing while filtering
      }
      else
        _lastTickActivityCounter = _activityCounter;
    }

  }
}
