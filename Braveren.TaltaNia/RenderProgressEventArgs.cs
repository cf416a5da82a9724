/*
 * Render progress event data: the current progress, its maximum, and whether rendering is active.
 */
using System;

namespace Braveren.TaltaNia
{
    public abstract class RenderProgressEventArgs : EventArgs
    {
        public abstract double Progress { get; }
        public abstract double ProgressMax { get; }
        public abstract bool Active { get; }
    }
}
