/*
 * Event type carrying StartChangeSkinEventArgs; it adds nothing to its base.
 */
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    public class StartChangeSkinEvent : CompositeWpfEvent<StartChangeSkinEventArgs>
    {
    }
}
