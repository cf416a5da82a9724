using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF.EventAggregator
{
    /// <summary>
    /// Where a subscriber's action runs: on the publishing thread, on the UI thread, or on a
    /// thread-pool thread.
    /// </summary>
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// One event object per event type, shared by everyone who asks for it; GetInstance gives the
    /// application's aggregator.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private static readonly EventAggregator _instance = new EventAggregator();
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public static IEventAggregator GetInstance()
        {
            return _instance;
        }

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    /// <summary>
    /// Holds a delegate strongly, or weakly so that the subscriber can be collected.
    /// </summary>
    public interface IDelegateReference
    {
        Delegate Target { get; }
    }

    public class DelegateReference : IDelegateReference
    {
        private readonly Delegate _delegate;
        private readonly WeakReference _targetReference;
        private readonly MethodInfo _method;
        private readonly Type _delegateType;

        public DelegateReference(Delegate target, bool keepReferenceAlive)
        {
            if (keepReferenceAlive || target.Target == null)
            {
                _delegate = target;
            }
            else
            {
                _targetReference = new WeakReference(target.Target);
                _method = target.Method;
                _delegateType = target.GetType();
            }
        }

        /// <summary>
        /// Null once a weakly held subscriber has been collected.
        /// </summary>
        public Delegate Target
        {
            get
            {
                if (_delegate != null)
                {
                    return _delegate;
                }
                object target = _targetReference.Target;
                return target != null ? Delegate.CreateDelegate(_delegateType, target, _method) : null;
            }
        }
    }

    /// <summary>
    /// One subscriber: its action and an optional filter on the payload.
    /// </summary>
    public class EventSubscription<TPayload>
    {
        private readonly IDelegateReference _actionReference;
        private readonly IDelegateReference _filterReference;

        public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
        {
            _actionReference = actionReference;
            _filterReference = filterReference;
        }

        public Action<TPayload> Action
        {
            get { return (Action<TPayload>)_actionReference.Target; }
        }

        public Predicate<TPayload> Filter
        {
            get { return _filterReference != null ? (Predicate<TPayload>)_filterReference.Target : null; }
        }

        /// <summary>
        /// Returns false when the subscriber is gone, so the event can drop the subscription.
        /// </summary>
        public bool Deliver(TPayload argument)
        {
            Action<TPayload> action = Action;
            if (action == null || (_filterReference != null && Filter == null))
            {
                return false;
            }
            Predicate<TPayload> filter = Filter;
            if (filter == null || filter(argument))
            {
                InvokeAction(action, argument);
            }
            return true;
        }

        public virtual void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            action(argument);
        }
    }

    /// <summary>
    /// Runs the action on the dispatcher it was subscribed with.
    /// </summary>
    public class DispatcherEventSubscription<TPayload> : EventSubscription<TPayload>
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference, Dispatcher dispatcher)
            : base(actionReference, filterReference)
        {
            _dispatcher = dispatcher;
        }

        public override void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            _dispatcher.BeginInvoke(action, argument);
        }
    }

    public abstract class EventBase
    {
    }

    /// <summary>
    /// An event with a payload that publishers raise and subscribers receive through the
    /// aggregator.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<EventSubscription<TPayload>> _subscriptions = new List<EventSubscription<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            IDelegateReference filterReference = filter != null ? new DelegateReference(filter, keepSubscriberReferenceAlive) : null;

            EventSubscription<TPayload> subscription;
            switch (threadOption)
            {
                case ThreadOption.UIThread:
                    subscription = new DispatcherEventSubscription<TPayload>(actionReference, filterReference, UIDispatcher());
                    break;
                case ThreadOption.BackgroundThread:
                    subscription = new BackgroundEventSubscription<TPayload>(actionReference, filterReference);
                    break;
                default:
                    subscription = new EventSubscription<TPayload>(actionReference, filterReference);
                    break;
            }

            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
        }

        /// <summary>
        /// The application's dispatcher, or this thread's when there is no application. Kept out
        /// of Subscribe, so that a subscription on another thread option does not load WPF.
        /// </summary>
        private static Dispatcher UIDispatcher()
        {
            return Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(subscription => Equals(subscription.Action, action));
            }
        }

        public void Publish(TPayload payload)
        {
            EventSubscription<TPayload>[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToArray();
            }

            foreach (EventSubscription<TPayload> subscription in subscriptions)
            {
                if (!subscription.Deliver(payload))
                {
                    lock (_subscriptions)
                    {
                        _subscriptions.Remove(subscription);
                    }
                }
            }
        }
    }
}
