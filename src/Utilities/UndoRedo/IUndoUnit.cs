/*
 * Smallest undoable step: anything that can undo and redo itself.
 */
namespace SelleVan.Utilities.UndoRedo
{
    public interface IUndoUnit
    {
        void Undo();
        void Redo();
    }
}
