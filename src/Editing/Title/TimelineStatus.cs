/*
 * Four timeline states: idle, loading, editing and undoing.
 */
namespace SelleVan.Editing.Title
{
    public enum TimelineStatus
    {
        InIdling,
        InLoading,
        InEditing,
        InUndoing
    }
}
