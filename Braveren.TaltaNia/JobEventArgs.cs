/*
 * Describes a job's state for handlers, with one constructor per case: a bare progression state, a
 * running percentage, or a completion status.
 */
namespace Braveren.TaltaNia
{
	using System;

	public class JobEventArgs : EventArgs
	{
		private JobProgressionState	_progressionState;
		private double				_percent;
		private bool				_abort;
		private JobCompletionStatus	_completionStatus;

        public JobEventArgs(JobProgressionState progressionState)
		{
			_progressionState = progressionState;
			_percent = 0.0;
			_abort = false;
			_completionStatus = JobCompletionStatus.None;
		}

		/// <summary>
		/// Implies InProgress; for example new JobEventArgs(42.5) gives Percent 42.5 and
		/// CompletionStatus None.
		/// </summary>
		public JobEventArgs(double percent)
		{
			_progressionState = JobProgressionState.InProgress;
			_percent = percent;
			_abort = false;
			_completionStatus = JobCompletionStatus.None;
		}

		/// <summary>
		/// Implies Completed at 100 percent; Abort starts true only when the status is Aborted,
		/// though a handler may change it later.
		/// </summary>
		public JobEventArgs(JobCompletionStatus completionStatus)
		{
			_progressionState = JobProgressionState.Completed;
			_percent = 100.0;
			_abort = (completionStatus == JobCompletionStatus.Aborted);
			_completionStatus = completionStatus;
		}

		public JobProgressionState ProgressionState
		{
			get
			{
				return _progressionState;
			}
		}

		public double Percent
		{
			get
			{
				return _percent;
			}
		}

		public bool Abort
		{
			set
			{
				_abort = value;
			}
			get
			{
				return _abort;
			}
		}

		public JobCompletionStatus CompletionStatus
		{
			get
			{
				return _completionStatus;
			}
		}
	}
}
