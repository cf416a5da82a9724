/*
 * Event arguments for timeline trimming. Both types take all their values in the constructor and
 * expose them through private setters, so handlers cannot change them.
 */
using System;
using AF = Braveren.AppFramework;
using AM = Braveren.TaltaNia;
using AA = Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    public class SetTrimPointEventArgs : EventArgs
    {
        public AM.MTime Position { get; private set; }

        /// <summary>
        /// Unsigned, so a track index can never be negative; no upper bound is checked here.
        /// </summary>
        public uint TrackIndex { get; private set; }

        public bool KeepExistingTrimPoints { get; private set; }

        public SetTrimPointEventArgs(AM.MTime position, uint trackIndex, bool keepExistingTrimPoints)
        {
            this.Position = position;
            this.TrackIndex = trackIndex;
            this.KeepExistingTrimPoints = keepExistingTrimPoints;
        }
    }

    public class DoTrimEventArgs : EventArgs
    {
        public AM.MTime FocusPosition { get; private set; }

        /// <summary>
        /// Paired with FocusPosition; both are MTime values from the caller, and this class applies
        /// no checks or conversions to them.
        /// </summary>
        public AM.MTime TrimmedTime { get; private set; }

        public uint TrackIndex { get; private set; }

        public EditActionType ActionType { get; private set; }

        public DoTrimEventArgs(AM.MTime focusPosition, AM.MTime trimmedTime, uint trackIndex, EditActionType actionType)
        {
            this.FocusPosition = focusPosition;
            this.TrimmedTime = trimmedTime;
            this.TrackIndex = trackIndex;
            this.ActionType = actionType;
        }
    }
}
