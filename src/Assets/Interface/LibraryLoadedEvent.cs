/*
 * Event type carrying LibraryLoadedEventArgs; it adds nothing to its base.
 */
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    public class LibraryLoadedEvent : CompositeWpfEvent<LibraryLoadedEventArgs>
    {
    }
}
