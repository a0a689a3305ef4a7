/*
 * An object bound to an undo history, exposed as UndoHistory.
 */
namespace SelleVan.Utilities.UndoRedo
{
    public interface IUndoableObject
    {
        History UndoHistory { get; }
    }
}
