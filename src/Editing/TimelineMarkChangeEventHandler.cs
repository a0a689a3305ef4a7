/*
 * Declares the mark-in and mark-out change kinds and the delegate that handlers use for
 * TimelineMarkChangeEventArgs.
 */
namespace SelleVan.Editing
{
    public enum TimelineMarkChangeType
    {
        MarkIn,
        MarkOut,
    }

    public delegate void TimelineMarkChangeEventHandler(object sender, TimelineMarkChangeEventArgs e);
}
