/*
 * Event data for a clip insertion, carrying whether it is simulated, whether it is the insertion's
 * start, the clip ID and its track and clip indices.
 */
using System;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public class ClipInsertedEventArgs : EventArgs
    {
        public bool IsSimulating { get;private set; }
        public bool IsInsertionStart { get; private set; }
        public Braveren.TaltaNia.ID ClipId { get;private set; }
        public uint TrackIndex { get; private set; }
        public uint ClipIndex { get; private set;}
        /// <summary>
        /// The only public setter, so a handler can mark the event as dealt with; every other value
        /// is fixed by the constructor.
        /// </summary>
        public bool Handled { get; set; }
        
        /// <summary>
        /// Copies the five arguments in order; Handled starts false.
        /// </summary>
        public ClipInsertedEventArgs(bool bSimulate, bool isInsertionStart, ID clipId, uint trackIndex, uint clipIndex)
        {
            this.IsSimulating = bSimulate;
            this.IsInsertionStart = isInsertionStart;
            this.ClipId = clipId;
            this.TrackIndex = trackIndex;
            this.ClipIndex = clipIndex;
        }
    }
}
