/*
 * Event type carrying MovieOptionApplyChangedEventArgs; it adds nothing to its base.
 */
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    public class MovieOptionApplyChangedEvent : CompositeWpfEvent<MovieOptionApplyChangedEventArgs>
    {
    }
}
