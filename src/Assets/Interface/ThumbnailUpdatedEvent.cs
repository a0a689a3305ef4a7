/*
 * Event type carrying ThumbnailUpdatedEventArgs; it adds nothing to its base.
 */
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    public class ThumbnailUpdatedEvent : CompositeWpfEvent<ThumbnailUpdatedEventArgs>
    {
    }
}
