// Stand-in for the native media engine, which is outside this code: its system object. Starting
// and shutting it down only raises the lifecycle events; it renders nothing, so it reports no
// render progress.
using System;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class EngineSystem : ISystem
    {
        private bool _started;

        public string Description
        {
            get { return "System"; }
        }

        public event EventHandler<EventArgs> SystemStarted;
        public event EventHandler<EventArgs> SystemShuttingDown;
        public event EventHandler<EventArgs> SystemShuttedDown;
        public event EventHandler<RenderProgressEventArgs> RenderProgress;

        /// <summary>
        /// Starts once: false when already started.
        /// </summary>
        public bool Start()
        {
            if (_started)
                return false;
            _started = true;
            Raise(SystemStarted);
            return true;
        }

        /// <summary>
        /// Shuts down once, after a Start: false otherwise.
        /// </summary>
        public bool Shutdown()
        {
            if (!_started)
                return false;
            Raise(SystemShuttingDown);
            _started = false;
            Raise(SystemShuttedDown);
            return true;
        }

        public bool IsStarted()
        {
            return _started;
        }

        private void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
