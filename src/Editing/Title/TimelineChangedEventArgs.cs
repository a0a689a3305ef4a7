/*
 * Declares the delegate for handlers that receive TimelineChangedEventArgs when a timeline
 * changes.
 */
namespace SelleVan.Editing.Title
{
    public delegate void TimelineChangedEventHandler(object sender, TimelineChangedEventArgs e);
}
