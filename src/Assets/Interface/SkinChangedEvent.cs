/*
 * Event type carrying SkinChangedEventArgs; it adds nothing to its base.
 */
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    public class SkinChangedEvent : CompositeWpfEvent<SkinChangedEventArgs>
    {
    }
}
