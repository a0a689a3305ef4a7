using System;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Defines a contract for subscription/unsubscription of actions.
    /// </summary>
    public interface IEventSubscription
    {
        /// <summary>
        /// Gets the <see cref="SubscriptionToken"/>
        /// </summary>
        SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>
        /// Returns the <see cref="Action{TPayload}"/> subscribed.
        /// </summary>
        /// <returns>The <see cref="Action{TPayload}"/> subscribed.</returns>
        Action<object[]> GetExecutionStrategy();
    }
}
