/*
 * Declares an event type derived from CompositeWpfEvent whose payload is
 * BackgroundRenderResetedEventArgs.
 */
namespace SelleVan.Preview.Interface
{
    public class BackgroundRenderResetedEvent : SelleVan.Utilities.CompositeWpfEvent<BackgroundRenderResetedEventArgs>
    {
    }
}
