namespace SelleVan.Utilities
{
    /// <summary>
    /// Allows publishing and subscribing to a named event.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Returns an instance of an event type.
        /// </summary>
        /// <typeparam name="TEventType">The type of event to get. This must inherit <see cref="EventBase"/>."/></typeparam>
        /// <returns>An instance of an event object of type <typeparamref name="TEventType"/>.</returns>
        TEventType GetEvent<TEventType>() where TEventType : EventBase;
    }
}
