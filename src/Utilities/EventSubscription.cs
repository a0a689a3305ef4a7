using System;

namespace SelleVan.Utilities
{
    /// <summary>
    /// One subscriber of a CompositeWpfEvent: the action and the filter that decides whether a
    /// payload reaches it. The action runs on the publisher's thread; derived subscriptions
    /// override InvokeAction to run it elsewhere.
    /// </summary>
    public class EventSubscription<TPayload> : IEventSubscription
    {
        private readonly IDelegateReference _actionReference;
        private readonly IDelegateReference _filterReference;

        public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
        {
            if (actionReference == null)
            {
                throw new ArgumentNullException("actionReference");
            }
            if (!(actionReference.Target is Action<TPayload>))
            {
                throw new ArgumentException("The action reference must refer to an Action<TPayload>.", "actionReference");
            }
            if (filterReference == null)
            {
                throw new ArgumentNullException("filterReference");
            }
            if (!(filterReference.Target is Predicate<TPayload>))
            {
                throw new ArgumentException("The filter reference must refer to a Predicate<TPayload>.", "filterReference");
            }

            _actionReference = actionReference;
            _filterReference = filterReference;
        }

        /// <summary>
        /// Null once a weakly held subscriber has been collected.
        /// </summary>
        public Action<TPayload> Action
        {
            get { return (Action<TPayload>)_actionReference.Target; }
        }

        public Predicate<TPayload> Filter
        {
            get { return (Predicate<TPayload>)_filterReference.Target; }
        }

        public SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>
        /// Returns null when the action or the filter is gone, which tells the event to drop this
        /// subscription. The action and filter are taken now, so the subscriber stays alive until
        /// the returned strategy has run.
        /// </summary>
        public virtual Action<object[]> GetExecutionStrategy()
        {
            Action<TPayload> action = this.Action;
            Predicate<TPayload> filter = this.Filter;
            if (action == null || filter == null)
            {
                return null;
            }

            return arguments =>
            {
                TPayload argument = default(TPayload);
                if (arguments != null && arguments.Length > 0 && arguments[0] != null)
                {
                    argument = (TPayload)arguments[0];
                }
                if (filter(argument))
                {
                    InvokeAction(action, argument);
                }
            };
        }

        public virtual void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            action(argument);
        }
    }
}
