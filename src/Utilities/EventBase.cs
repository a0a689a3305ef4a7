using System;
using System.Collections.Generic;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Keeps the subscriptions of one event. Publishing first drops the subscriptions whose
    /// subscriber is gone, then runs the others in the order they subscribed.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<IEventSubscription> _subscriptions = new List<IEventSubscription>();

        protected ICollection<IEventSubscription> Subscriptions
        {
            get { return _subscriptions; }
        }

        protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
        {
            if (eventSubscription == null)
            {
                throw new ArgumentNullException("eventSubscription");
            }

            eventSubscription.SubscriptionToken = new SubscriptionToken();
            lock (_subscriptions)
            {
                _subscriptions.Add(eventSubscription);
            }
            return eventSubscription.SubscriptionToken;
        }

        /// <summary>
        /// The strategies are collected under the lock and run outside it, so a handler may
        /// subscribe or unsubscribe while the event is being published.
        /// </summary>
        protected virtual void InternalPublish(params object[] arguments)
        {
            List<Action<object[]>> executionStrategies = PruneAndReturnStrategies();
            foreach (Action<object[]> executionStrategy in executionStrategies)
            {
                executionStrategy(arguments);
            }
        }

        private List<Action<object[]>> PruneAndReturnStrategies()
        {
            List<Action<object[]>> returnList = new List<Action<object[]>>();

            lock (_subscriptions)
            {
                for (int i = 0; i < _subscriptions.Count; )
                {
                    Action<object[]> executionStrategy = _subscriptions[i].GetExecutionStrategy();
                    if (executionStrategy == null)
                    {
                        _subscriptions.RemoveAt(i);
                    }
                    else
                    {
                        returnList.Add(executionStrategy);
                        i++;
                    }
                }
            }

            return returnList;
        }
    }
}
