using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    // The main system interface. After a query interface request from the runtime to this
    // object the runtime can start work. Call Start once and then Shutdown. Nothing must
    // be referenced anymore after the Shutdown call. This system object can be used as
    // a replacement for <see cref="IUnknown"/> logic when linking to the runtime.
    public interface ISystem : IPublicInterface
    {
        /// <summary>
        /// Call Start once and Shutdown once. Use IsStarted to check the current state.
        /// </summary>
        bool Start();
        bool Shutdown();
        bool IsStarted();

        /// <summary>
        /// The lifecycle events are raised in this order: started, shutting down, shut down.
        /// </summary>
        event EventHandler<EventArgs> SystemStarted;
        event EventHandler<EventArgs> SystemShuttingDown;                      // Will be raised upon Shutdown() call..
        event EventHandler<EventArgs> SystemShuttedDown;						// This event will be raised after Shutdown() has completed, so don't do too silly things..

        /// <summary>
        /// Reports render progress.
        /// </summary>
        event EventHandler<RenderProgressEventArgs> RenderProgress;
    }
}
