/*
 * List contract tied to an undo history: insert, remove, replace and move by single index or in
 * batches, plus clear.
 */
using System.Collections.Generic;
using System.Collections;

namespace SelleVan.Utilities.UndoRedo
{
    public interface IUndoableList<T> : IUndoableObject
    {
        void Insert(int index, T item);
        void Insert(IList<int> indexes, IList<T> items);
        void RemoveAt(int index);
        void RemoveAt(IList<int> indexes);
        void Replace(int index, T item);
        void Replace(int startIndex, IList<T> items);
        /// <summary>
        /// Takes the new index first and the old index second, the reverse of the usual order.
        /// </summary>
        void Move(int newIndex, int oldIndex);
        void Move(IList<int> newIndexes, IList<int> oldIndexes);
        void Clear();
    }
}
