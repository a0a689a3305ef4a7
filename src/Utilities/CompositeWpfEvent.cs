using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace SelleVan.Utilities
{
    /// <summary>
    /// An event with a payload of type TPayload. Each event class of the editor derives from it
    /// only to fix the payload type, and EditingSolution.GetEvent hands out one instance per class.
    /// Subscribers are held weakly unless keepSubscriberReferenceAlive is true, so a subscriber that
    /// is collected stops receiving the event without unsubscribing.
    /// </summary>
    public class CompositeWpfEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        /// <summary>
        /// A UIThread subscriber is called through the dispatcher of the thread it subscribes on,
        /// so it must subscribe on the UI thread, and the call runs when that dispatcher is pumped.
        /// A null filter lets every payload through.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            IDelegateReference filterReference;
            if (filter != null)
            {
                filterReference = new DelegateReference(filter, keepSubscriberReferenceAlive);
            }
            else
            {
                filterReference = new DelegateReference(new Predicate<TPayload>(delegate { return true; }), true);
            }

            EventSubscription<TPayload> subscription;
            switch (threadOption)
            {
                case ThreadOption.UIThread:
                    subscription = new DispatcherEventSubscription<TPayload>(actionReference, filterReference, Dispatcher.CurrentDispatcher);
                    break;
                case ThreadOption.BackgroundThread:
                    subscription = new BackgroundEventSubscription<TPayload>(actionReference, filterReference);
                    break;
                default:
                    subscription = new EventSubscription<TPayload>(actionReference, filterReference);
                    break;
            }

            return InternalSubscribe(subscription);
        }

        public virtual void Publish(TPayload payload)
        {
            InternalPublish(payload);
        }

        /// <summary>
        /// Removes the first subscription of this action; a delegate made again from the same
        /// method and object counts as the same action.
        /// </summary>
        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
            {
                IEventSubscription eventSubscription = FindSubscription(subscriber);
                if (eventSubscription != null)
                {
                    Subscriptions.Remove(eventSubscription);
                }
            }
        }

        private IEventSubscription FindSubscription(Action<TPayload> subscriber)
        {
            return Subscriptions.Cast<EventSubscription<TPayload>>().FirstOrDefault(subscription => subscription.Action == subscriber);
        }
    }
}
