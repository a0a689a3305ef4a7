/*
 * Event type carrying MusicLoadedEventArgs; it adds nothing to its base.
 */
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    public class MusicLoadedEvent : CompositeWpfEvent<MusicLoadedEventArgs>
    {
    }
}
