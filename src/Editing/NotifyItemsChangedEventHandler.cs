/*
 * Item change actions numbered from Add = 0 to Reset = 4, plus an internal event delegate taking
 * NotifyItemsChangedEventArgs.
 */
namespace SelleVan.Editing
{
    public enum NotifyItemsChangedAction
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
        Move = 3,
        Reset = 4
    }

    internal delegate void NotifyItemsChangedEventHandler(object sender, NotifyItemsChangedEventArgs e);
}
