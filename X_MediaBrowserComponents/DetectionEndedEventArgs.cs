/*
 * Carries the reason a detection ended to event handlers; the reason is fixed by the constructor
 * and only readable afterwards.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    internal class DetectionEndedEventArgs : EventArgs
    {
        public DetectionEndedReason Reason
        {
            get;
            private set;
        }

        public DetectionEndedEventArgs(DetectionEndedReason reason)
        {
            Reason = reason;
        }
    }
}
