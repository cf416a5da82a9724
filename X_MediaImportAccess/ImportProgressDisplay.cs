/*
 * Mirrors an import tracker's job onto a background-job display. A job start opens a cancellable
 * display entry with a progress bar and text, progress events update that entry, and the job end
 * closes it. A cancel request on that entry is passed back to the tracker. The entry id returned
 * at start ties all later calls to the same entry. Shutdown detaches the handlers from both
 * sources.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System;
using System.IO; // Just for access to Path.GetFileName()

namespace Braveren.NGStudio
{
	public class ImportProgressDisplay
	{
		public ImportProgressDisplay(IBackgroundJobDisplay bgDisplay, IMediaImportTracker tracker)
		{
			_bgDisplay = bgDisplay;
			tracker.ImportJobStarted += new EventHandler<ImportStatusEventArgs>(OnImportJobStarted);
			tracker.ImportJobEnded += new EventHandler<ImportJobEndedEventArgs>(OnImportJobEnded);
			tracker.ImportProgressChanged += new EventHandler<ImportStatusEventArgs>(OnImportProgressChanged);
			_bgDisplay.JobCanceling += new EventHandler<BackgroundJobCancelingEventArgs>(OnDisplayJobCanceling);
			_tracker = tracker;
		}

		public void Shutdown()
		{
			_bgDisplay.JobCanceling -= new EventHandler<BackgroundJobCancelingEventArgs>(OnDisplayJobCanceling);

			if ( _tracker == null )
				return;

			_tracker.ImportJobStarted -= new EventHandler<ImportStatusEventArgs>(OnImportJobStarted);
			_tracker.ImportJobEnded -= new EventHandler<ImportJobEndedEventArgs>(OnImportJobEnded);
			_tracker.ImportProgressChanged -= new EventHandler<ImportStatusEventArgs>(OnImportProgressChanged);
		}

		void OnImportJobStarted(object sender, ImportStatusEventArgs e)
		{
			string jobDescription = StringTranslator.GetString("ANG.Importing");
			_displayJobId = _bgDisplay.StartBackgroundJob(jobDescription, "import", BackgroundJobOptions.CanCancel | BackgroundJobOptions.ShowProgressBar | BackgroundJobOptions.ShowProgressText);
		}

		void OnImportJobEnded(object sender, ImportJobEndedEventArgs e)
		{
			_bgDisplay.EndBackgroundJob(_displayJobId);
		}

		void OnImportProgressChanged(object sender, ImportStatusEventArgs e)
		{
			_bgDisplay.SetProgress(_displayJobId, e.CurrentJobPercentageCompleted);
			string fileName = Path.GetFileName(e.CurrentFile);
			// The text is item number over total file count, then the bare file name; item 3 of 10
			// for C:\Media\clip.mp4 reads "3 / 10 (clip.mp4)".
			_bgDisplay.SetProgressText(_displayJobId, e.JobItemNumber + " / " + e.JobSummary.TotalFileCount + " (" + fileName + ")");
		}

		void OnDisplayJobCanceling(object sender, BackgroundJobCancelingEventArgs e)
		{
			// The display can host other jobs, so only a cancel for the entry opened here reaches
			// the tracker.
			if ( e.JobId == _displayJobId )
				_tracker.Cancel();
		}

		IBackgroundJobDisplay _bgDisplay;
		IMediaImportTracker _tracker;
		int _displayJobId;
	}
}
