using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using System.Windows.Controls;
using Braveren.NGStudio.Desktop;
using DesktopNS;


namespace Braveren.NGStudio.Desktop
{
	// This class monitors for AuxInit updates. If an update occurs, a background job is added and updated with the update progress and current file name.
	// On updates indicating completion, the job is removed. 
	// 
	// For the case where the app is busy with the 'MediaManager.MediaAuxInitUpdate' event being triggered for some time
	// and the user might start thinking that the app is hanging, the class can optionally supply a MessageWindow with a 
	// cancel button, so the user can cancel the AuxInit job. For the MessageWindow to work this requires that the 'MediaManager.MediaAuxInitUpdate' event
	// is triggered off of the UI thread. The MessageWindow is shown after 2 seconds if nothing more happens on the UI thread.
	// To avoid that messing up normal progress indication on background jobs quite simple, this did not warrant additional feature in the backgroundjobs system.
	public class AuxInitStatusDisplay
	{
		/// <summary>
		/// The watchdog timer fires at 1.25 times this delay (2500 ms), so the responsiveness tick
		/// normally gets its chance first.
		/// </summary>
		const int MSG_DELAY_MS = 2000; // Delay for showing message window / adding job
		private IBackgroundJobDisplay _bgDisplay;

		/// <summary>
		/// -1 means no background job is registered; any value of 0 or more is a live job id.
		/// </summary>
		private int _jobId = -1;

		IMediaManager               _mediaManager;
		IMediaImportTracker			_importTracker;

		DispatcherTimer             _triggerDisplayTimer;

		Thread						_msgWindowThread;
		Dispatcher					_msgDispatcher;
		BlockBoxWindow              _msgWindow;
		bool                        _isShowingMsgWindow;
		
		bool                        _isUpdateInProgress;
		MediaAuxInitUpdateEventArgs _lastUpdateEventArgs;

		bool 						_isUiThreadResponsive;
		MediaAuxInitUpdateEventArgs _initialUpdateEventArgs;
		Timer						_uiThreadWatchTimer;

		public AuxInitStatusDisplay(IBackgroundJobDisplay bgDisplay)
		{
			_bgDisplay = bgDisplay;

			_mediaManager = PublicInterface.Get<IMediaManager>();
			if (_mediaManager != null)
			{
				_mediaManager.MediaAuxInitUpdate += OnAuxInitUpdate;
			}

			_importTracker = PublicInterface.Get<IMediaImportTracker>();

			_triggerDisplayTimer = new DispatcherTimer();
			_triggerDisplayTimer.Tick += OnTriggerDisplayTimerTick;
			_triggerDisplayTimer.Interval = TimeSpan.FromMilliseconds(MSG_DELAY_MS);
		}

		public void Shutdown()
		{
			if (_mediaManager != null)
			{
				_mediaManager.MediaAuxInitUpdate -= OnAuxInitUpdate;
			}

			if (_triggerDisplayTimer != null)
			{
				_triggerDisplayTimer.Tick -= OnTriggerDisplayTimerTick;
			}

			if (_msgWindow != null && _msgDispatcher != null)
			{
				_msgDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(CloseMsgWindow));
			}
		}

		void OnTriggerDisplayTimerTick(object sender, EventArgs e)
		{
			// A tick was called, indicating that the timer could run at least this long => the UI is responsive
			_isUiThreadResponsive = true;

			lock (this)
			{
				if (_isUpdateInProgress)
				{
					_triggerDisplayTimer.Stop();
					_jobId = _bgDisplay.StartBackgroundJob(_initialUpdateEventArgs.Text, "auxinit", BackgroundJobOptions.ShowProgressBar | BackgroundJobOptions.ShowProgressText);
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread; it fires once because its period is Timeout.Infinite.
		/// </summary>
		void OnUiThreadWatchTimerTick(object state)
		{
			// When we get to here, we _have_ tried to do the normal approach with knowledge when the UI thread is responsive 
			// or not, but timing out and showing the messagewindow. However that may very well not be possible. Just show the
			// window in a separate thread, and see what happens.
			if (!_isUiThreadResponsive && _isUpdateInProgress && !_isShowingMsgWindow)
			{
				_isShowingMsgWindow = true;
				_triggerDisplayTimer.Stop(); // Disabling that one

				// The window gets its own STA thread and dispatcher so it stays responsive while
				// the main UI thread is blocked.
				_msgWindowThread = new Thread(OnMsgWindowThreadStart);
				_msgWindowThread.SetApartmentState(ApartmentState.STA);
				// A background thread does not keep the process alive if the dispatcher loop is
				// never shut down.
				_msgWindowThread.IsBackground = true;
				// Copies the caller's UI culture so the window shows the same localized text as
				// the rest of the app.
				_msgWindowThread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
				_msgWindowThread.Start();
			}

			_uiThreadWatchTimer = null;
		}

		void OnMsgWindowThreadStart(object state)
		{
			// Published before Dispatcher.Run so that update handlers can queue work to this
			// thread.
			_msgDispatcher = Dispatcher.CurrentDispatcher;

			if (_lastUpdateEventArgs != null)
			{
				_msgDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action<MediaAuxInitUpdateEventArgs>(args => UpdateMsgWindow(args)), _lastUpdateEventArgs);
			}

			// Blocks until InvokeShutdown is called from CloseMsgWindow.
			Dispatcher.Run();

			_msgDispatcher = null;
		}
		
		/// <summary>
		/// Must run on the message window thread, because the window is created and owned there.
		/// </summary>
		void UpdateMsgWindow(MediaAuxInitUpdateEventArgs e)
		{
			if (_msgWindow == null)
			{
				_msgWindow = new BlockBoxWindow();
				_msgWindow.CanCancel = true;    // Let the user cancel the job
				_msgWindow.Show();
			}

			_msgWindow.BlockBoxBar.Value = e.Percentage;
			_msgWindow.Title = e.Text;
			_msgWindow.Description = e.FileName;

			// Reaching 100 percent closes the window and also ends this thread's dispatcher loop.
			if (e.Percentage >= 100)
			{
				CloseMsgWindow();
			}
		}

		/// <summary>
		/// Closes the window only while it is flagged as showing, then stops the owning dispatcher;
		/// runs on the message window thread.
		/// </summary>
		void CloseMsgWindow()
		{
			if (_msgWindow != null && _isShowingMsgWindow)
			{
				_msgWindow.Close();
				_msgWindow = null;
				_isShowingMsgWindow = false;
			}

			if (_msgDispatcher != null)
			{
				// Attempts to shutdown the background thread running the msgWindow
				_msgDispatcher.InvokeShutdown();
			}
		}




		void OnAuxInitUpdate(object sender, MediaAuxInitUpdateEventArgs e)
		{
			// This is called from a background thread. Lock it when updating
			// to avoid writing from several threads at once
			lock (this)
			{
				HandleAuxInitUpdate(sender, e);
			}
		}

		void HandleAuxInitUpdate(object sender, MediaAuxInitUpdateEventArgs e)
		{
			// The flag lets both timer handlers know that an update sequence has not reached 100
			// percent yet.
			_isUpdateInProgress = true;

			// The fastest case here is where a job was never started (i.e. normally no messages display) 
			// and the 100% percentage indication arrives here before any other indications. 
			_lastUpdateEventArgs = e;

			// While the message window is shown, all progress goes to the window instead of the
			// background job, and the 100 percent cleanup below is skipped.
			if (_isShowingMsgWindow)
			{
				if (_msgDispatcher != null)
				{
					_msgDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action<MediaAuxInitUpdateEventArgs>(args => UpdateMsgWindow(args)), e);
				}

				if (_msgWindow != null && _msgWindow.IsCanceled)
				{
					// Cancellation is reported back through the event args, so it only takes
					// effect on the next update after the user cancels.
					e.Cancel = true;  // Tell the AuxInitiator to bail out

					if (_msgDispatcher != null)
					{
						_msgDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(CloseMsgWindow));
					}
				}

				return;
			}

			// If no message window shows and a background job is already added, we just update indicators and file name
			//
			else if (_jobId >= 0)
			{
				_bgDisplay.SetProgress(_jobId, e.Percentage);
				_bgDisplay.SetProgressText(_jobId, e.FileName);
			}


			// If there is no job running and no message window, we just start the timer to determine how responsive the app is.
			// Additionally setup the "timer" that will trigger on no response.
			//
			if (_jobId == -1 && !_isShowingMsgWindow && _uiThreadWatchTimer == null)
			{
				// Remember the most basic update event args, if the user needed time to load the messagewindow using _lastUpdateEventArgs
				// won't tell us all we need to display the message window, syncronously
				_initialUpdateEventArgs = e;
				// Cleared here and set only by a dispatcher tick, so the watchdog shows the window
				// only if the UI thread stayed blocked.
				_isUiThreadResponsive = false;

				// Now try to show the message using background job system. This message will not display if there are no responsive 
				// feedback or this message was shown in 'MSG_DELAY_MS' ms.
				_triggerDisplayTimer.Start();

				// Setup "watchdog" timer so that a message window may spawn in a separate thread
				_uiThreadWatchTimer = new Timer(OnUiThreadWatchTimerTick, null, (int)(MSG_DELAY_MS*1.25), Timeout.Infinite);
			}

			// Check if all files have been written to disk, or the import was cancelled.
			// Get here if the UI thread is not responsive or the 100% completion or cancel indication has come.
			if (e.Percentage >= 100.0)
			{
				// Disposing the watchdog on completion keeps the message window from appearing
				// after the work has finished.
				if (_uiThreadWatchTimer != null)
				{
					_uiThreadWatchTimer.Dispose();
					_uiThreadWatchTimer = null;
				}

				_triggerDisplayTimer.Stop();
				
				_isUpdateInProgress = false;
				_lastUpdateEventArgs = null;
				
				if (_jobId >= 0)
				{
					_bgDisplay.EndBackgroundJob(_jobId);
					_jobId = -1;
				}
			}
		}
	}
}
