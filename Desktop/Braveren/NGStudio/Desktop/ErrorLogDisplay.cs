/*
 * Turns warnings and errors reported to the error handler into dismissable entries in a
 * background-job display, merging repeats into one entry. The constructor subscribes to the
 * handler's entry-added event and the display's job-ended event, and Shutdown removes both
 * subscriptions. A new entry that matches an open one only raises that entry's count in its
 * progress text. Otherwise a new modal job starts, and a warning's job is ended by a 5-second
 * timer. When the display reports a job ended, its record is dropped, so a later identical entry
 * opens a fresh job.
 */
using System.Collections.Generic;
using System;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.Desktop
{
	class ErrorEntryJob
	{
		public ErrorEntry ErrorEntry { get; set; }
		public int JobId { get; set; }
		public int Count { get; set; }
	}

	/// <summary>
	/// Src to display Error/Warning in BackgroundJobDisplay.
	/// </summary>
	public class ErrorLogDisplay
	{
		private IBackgroundJobDisplay _bgDisplay;
		private IErrorHandler _errorHandler;
		private Dispatcher _dispatcher;
		/// <summary>
		/// Static, so all instances share it; it keeps each job key distinct and only advances when
		/// a new job is created.
		/// </summary>
		private static int _errorEntryIndex = 0;

		/// <summary>
		/// Open jobs checked for duplicates; records leave only through OnJobEnded.
		/// </summary>
		private List<ErrorEntryJob> _currentErrorJobs = new List<ErrorEntryJob>();

		#region Construction

		public ErrorLogDisplay(IBackgroundJobDisplay bgDisplay, Dispatcher dispatcher)
		{
			_bgDisplay = bgDisplay;
			_errorHandler = PublicInterface.Get<IErrorHandler>();
			_errorHandler.ErrorEntryAdded += OnErrorEntryAdded;
			_bgDisplay.JobEnded += OnJobEnded;
			_dispatcher = dispatcher;
		}

		public void Shutdown()
		{
			_errorHandler.ErrorEntryAdded -= OnErrorEntryAdded;
			_bgDisplay.JobEnded -= OnJobEnded;
		}
		#endregion

		private void OnErrorEntryAdded(object sender, ErrorHandlerEventArgs e)
		{
			// Entries of any other error type are ignored.
			if (e.Entry.errorType == ErrorType.ErrorTypeWarning ||
				e.Entry.errorType == ErrorType.ErrorTypeError)
			{
				// check for existing error/count error.
				foreach (ErrorEntryJob job in _currentErrorJobs)
				{
					// Type, text and caption must all match; a third identical warning shows as
					// "text (3)".
					if (job.ErrorEntry.errorType == e.Entry.errorType &&
						job.ErrorEntry.errorText == e.Entry.errorText &&
						job.ErrorEntry.caption == e.Entry.caption)
					{
						job.Count += 1;
						_bgDisplay.SetProgressText(job.JobId, string.Format("{0} ({1})", e.Entry.errorText, job.Count));
						// Returning here skips creating a second job and a second timer.
						return;
					}
				}

				string caption = e.Entry.caption;
				if (string.IsNullOrEmpty(caption))
				{
					caption = StringTranslator.GetString("Desktop.ErrorLogDisplay.Caption");
				}

				// add to job display 
				var jobOptions = BackgroundJobOptions.ModalTask | BackgroundJobOptions.CanDismiss;
				if (e.Entry.errorType == ErrorType.ErrorTypeError)
				{
					jobOptions |= BackgroundJobOptions.ShowAsError;
				}
				else
				{
					jobOptions |= BackgroundJobOptions.ShowAsWarning;
				}
				// Keys run "errorlog0", "errorlog1", and so on.
				int jobId = _bgDisplay.StartBackgroundJob(caption, "errorlog" + _errorEntryIndex, jobOptions);
				_bgDisplay.SetProgressText(jobId, e.Entry.errorText);
				_currentErrorJobs.Add(new ErrorEntryJob { ErrorEntry = e.Entry, JobId = jobId, Count = 1 });

				// auto close warning after 5 sec
				if (e.Entry.errorType == ErrorType.ErrorTypeWarning)
				{
					// This timer fires once after 5 seconds and then stops itself, so
					// EndBackgroundJob is called only once for this id.
					DispatcherTimer timer = new DispatcherTimer(
						TimeSpan.FromSeconds(5),
						DispatcherPriority.Normal,
						delegate(object s, EventArgs args)
						{
							((DispatcherTimer)s).Stop();
							_bgDisplay.EndBackgroundJob(jobId, "");
						},
						_dispatcher);
					timer.Start();
				};

				_errorEntryIndex++;
			}
		}

		private void OnJobEnded(object sender, BackgroundJobEndedEventArgs e)
		{
			_currentErrorJobs.RemoveAll(errorJob => errorJob.JobId == e.JobId);
		}
	}
}
