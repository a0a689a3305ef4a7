namespace SelleVan.Utilities
{
    /// <summary>
    /// Names one subscription of an event; Subscribe hands it out.
    /// </summary>
    public class SubscriptionToken
    {
    }
}
