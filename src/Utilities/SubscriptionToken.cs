namespace SelleVan.Utilities
{
    /// <summary>
    /// Names one subscription of an event. Subscribe hands it out, and Unsubscribe or Contains take
    /// it back; two tokens are the same only when they are the same object.
    /// </summary>
    public class SubscriptionToken
    {
    }
}
