/*
 * Undoable list change kinds: insert, remove, replace, move and reset.
 */
namespace SelleVan.Utilities.UndoRedo
{
    public enum UndoListChangeType
    {
        Insert,
        Remove,
        Replace,
        Move,
        Reset
    }
}
