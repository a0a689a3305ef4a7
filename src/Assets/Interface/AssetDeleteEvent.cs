/*
 * Event type whose payload is AssetDeleteEventArgs; it adds nothing to its base.
 */
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    public class AssetDeleteEvent : CompositeWpfEvent<AssetDeleteEventArgs>
    {
    }
}
