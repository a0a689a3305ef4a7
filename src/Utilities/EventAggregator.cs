using System;
using System.Collections.Generic;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Hands out one instance of each event type, made on first request, so publishers and
    /// subscribers that ask for the same type meet on the same event.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase
        {
            lock (_events)
            {
                EventBase existingEvent;
                if (!_events.TryGetValue(typeof(TEventType), out existingEvent))
                {
                    existingEvent = Activator.CreateInstance<TEventType>();
                    _events[typeof(TEventType)] = existingEvent;
                }
                return (TEventType)existingEvent;
            }
        }
    }
}
