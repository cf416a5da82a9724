using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Event arguments that are part of the <c>ExportEnded</c> event (of the interface <see cref="IOperatorExport"/>).
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Only the constructor sets this, so a handler cannot change the reported progress; it can
        /// only ask for cancellation through Cancel.
        /// </summary>
        private int _progress;
  
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
        /// </summary>
        /// <param name="value">The progress value.</param>
        public ProgressEventArgs(int value)
        {
            // The value is stored as given, with no range check or clamping.
            _progress = value;
        }

        /// <summary>
        /// Gets the progress value.
        /// </summary>
        /// <value>The progress value.</value>
        public int Progress { get { return _progress; } }
       
        /// <summary>
        /// A value indicating wether the progress should be cancelled.
        /// </summary>
        /// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
        public bool Cancel { get; set; }
    }
}
