/*
 * Composite undo unit that takes added units and exposes a name and an undo/redo flag.
 */
using System;

namespace SelleVan.Utilities.UndoRedo
{
    public interface IUndoCommand : IUndoUnit
    {
        void Add(IUndoUnit undoUnit);
        bool IsInUndoRedo { get; }
        String Name { get; }
    }
}
