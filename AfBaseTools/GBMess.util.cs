using System.Threading;

namespace Braveren.AppFramework
{
    public sealed partial class GBMess
    {
        /// <summary>
        /// Ends the timing once the current thread has done the work it has queued (the UI
        /// thread: the work started with the message); at once on a thread without a queue.
        /// </summary>
        public static void DisposeOnIdle(GBMess mess)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context == null)
            {
                mess.Dispose();
                return;
            }
            context.Post(state => ((GBMess)state).Dispose(), mess);
        }
    }
}
