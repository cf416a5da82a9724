/*
 * Event-argument types for background jobs: the base class carries an integer job ID fixed at
 * construction. The canceling, dismissed and ended subclasses add no data, so handlers tell the
 * three events apart only by argument type.
 */
using System;

namespace Braveren.NGStudio.Api
{
    public class BackgroundJobEventArgs : EventArgs
    {
        public BackgroundJobEventArgs(int jobId)
        {
            _jobId = jobId;
        }

        public int JobId
        {
            get
            {
                return _jobId;
            }
        }

        /// <summary>
        /// Assigned only in the constructor, so the ID cannot change after the event is raised.
        /// </summary>
        private int _jobId;
    }

    public class BackgroundJobCancelingEventArgs : BackgroundJobEventArgs
    {
        public BackgroundJobCancelingEventArgs(int jobId)
            : base(jobId)
        {
        }
    }

    public class BackgroundJobDismissedEventArgs : BackgroundJobEventArgs
    {
        public BackgroundJobDismissedEventArgs(int jobId)
            : base(jobId)
        {
        }
    }

    public class BackgroundJobEndedEventArgs : BackgroundJobEventArgs
    {
        public BackgroundJobEndedEventArgs(int jobId)
            : base(jobId)
        {
        }
    }
}
