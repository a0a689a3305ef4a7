/*
 * Five editing states: editing, loading, undo/redo, outside editing, and applying a theme.
 */
namespace SelleVan.Editing.Interface
{
    public enum EditingStatus
    {
        IsInEditing,
        IsInLoading,
        IsInUndoRedo,
        IsOutEditing,
        IsInApplyingMovieTheme
    }
}
