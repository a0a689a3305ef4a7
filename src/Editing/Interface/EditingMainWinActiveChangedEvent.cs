/*
 * Event type that publishes an active-state change payload through CompositeWpfEvent.
 */
using SelleVan.Utilities;

namespace SelleVan.Editing.Interface
{
    public class EditingMainWinActiveChangedEvent : CompositeWpfEvent<EditingMainWinActiveChangedEventArgs> { }
}
