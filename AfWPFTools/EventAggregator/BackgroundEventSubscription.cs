/*
 * Runs each delivered event action on a thread-pool thread, so InvokeAction returns at once and
 * the publishing thread does not wait for the handler.
 */
using System;
using System.Threading;

namespace Braveren.AppFramework.WPF.EventAggregator
{
    public class BackgroundEventSubscription<TPayload> : EventSubscription<TPayload>
    {
        public BackgroundEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference) 
            : base(actionReference, filterReference)
        {
        }

        public override void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            // The action runs later on a pool thread, so an exception it throws never reaches the
            // caller of InvokeAction.
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                action.Invoke(argument);
            });
        }
    }
}
