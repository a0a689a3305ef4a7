/*
 * Records one change to an undoable list, either a single item and index or batches of items and
 * indexes. The change can then be reversed or reapplied through the list's own Insert, RemoveAt,
 * Replace, Move and Clear. The static helpers build a unit of the right kind and add it to the
 * open command of the list's history, and they do nothing when no command is open. Each
 * constructor fills only the fields its change type needs, and Undo and Redo pick their branch by
 * which of those fields are set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using SelleVan.Common;

namespace SelleVan.Utilities.UndoRedo
    {
    public class ListUndoUnit<T> : IUndoUnit
        {
        /// <summary>
        /// The list the change was made on; Undo and Redo call back into it.
        /// </summary>
        private IUndoableList<T> _list;
        private UndoListChangeType _changeType;

        /// <summary>
        /// Depending on the type, _items holds the inserted, removed, replaced-out or cleared
        /// items, and _newItems holds the replacing items of a batch Replace.
        /// </summary>
        private IList<T> _newItems;
        private IList<T> _items;
        /// <summary>
        /// Single-item forms of the same fields: _item is the affected or old item, and _newItem is
        /// the replacing one.
        /// </summary>
        private T _newItem;
        private T _item;

        /// <summary>
        /// _index is the single or start index, and for Move it is the old position; _newIndex is
        /// the target of a single Move. The list forms hold per-item positions for batches.
        /// </summary>
        private IList<int> _newIndexes;
        private IList<int> _indexes;
        private int _newIndex;
        private int _index;

        #region Constructors

        /// <summary>
        /// Single Insert or Remove, storing the item and its position in the list.
        /// </summary>
        public ListUndoUnit(UndoListChangeType type, IUndoableList<T> list, T item, int index)
            {
            if (type != UndoListChangeType.Insert && type != UndoListChangeType.Remove)
                {
                throw new ArgumentException("The type is not Insert or Remove,", "type");
                }
            if (index < 0)
                {
                throw new ArgumentException("The index cannot be less than 0.", "index");
                }
            if (list == null || item == null)
                {
                throw new NVException("");
                }

            _changeType = type;
            _list = list;
            _item = item;
            _index = index;
            }

        /// <summary>
        /// Batch Insert or Remove. Every index is checked to be non-negative before the null
        /// checks. Both lists are kept by reference, so later changes to them also change what this
        /// unit undoes.
        /// </summary>
        public ListUndoUnit(UndoListChangeType type, IUndoableList<T> list, IList<T> items, IList<int> indexes)
            {
            if (type != UndoListChangeType.Insert && type != UndoListChangeType.Remove)
                {
                throw new ArgumentException("The type is not Insert or Remove.", "type");
                }
            foreach (int item in indexes)
                {
                if (item < 0)
                    {
                    throw new ArgumentException("The index cannot be less than 0.", "indexes");
                    }
                }
            if (list == null || items == null)
                {
                throw new ArgumentException("");
                }

            _changeType = type;
            _list = list;
            _items = items;
            _indexes = indexes;
            }

        /// <summary>
        /// Single Replace: the new item is kept for Redo and the old one for Undo, both at the same
        /// index.
        /// </summary>
        public ListUndoUnit(UndoListChangeType type, IUndoableList<T> list, T newItem, T oldItem, int index)
            {
            if (type != UndoListChangeType.Replace)
                {
                throw new ArgumentException("The type is not Replace.", "type");
                }
            if (index < 0)
                {
                throw new ArgumentException("The index cannot be less than 0.", "index");
                }
            if (list == null || newItem == null || oldItem == null)
                {
                throw new NVException("");
                }
            _changeType = type;
            _list = list;
            _newItem = newItem;
            _item = oldItem;
            _index = index;
            }

        /// <summary>
        /// Batch Replace: the old and new item lists both start at startIndex.
        /// </summary>
        public ListUndoUnit(UndoListChangeType type, IUndoableList<T> list, IList<T> newItems, IList<T> oldItems, int startIndex)
            {
            if (type != UndoListChangeType.Replace)
                {
                throw new ArgumentException("The type is not Replace.", "type");
                }
            if (startIndex < 0)
                {
                throw new ArgumentException("The index cannot be less than 0.", "startIndex");
                }
            if (list == null || newItems == null || oldItems == null)
                {
                throw new ArgumentException("");
                }
            _changeType = type;
            _list = list;
            _newItems = newItems;
            _items = oldItems;
            _index = startIndex;
            }

        /// <summary>
        /// Single Move: both positions must be non-negative, and the old one is stored in _index,
        /// so OldIndex reports it.
        /// </summary>
        public ListUndoUnit(UndoListChangeType type, IUndoableList<T> list, int newIndex, int oldIndex)
            {
            if (type != UndoListChangeType.Move)
                {
                throw new ArgumentException("The type is not Move.", "type");
                }
            if (newIndex < 0 || oldIndex < 0)
                {
                throw new ArgumentException("The index cannot be less than 0.", "newIndex");
                }
            if (list == null)
                {
                throw new ArgumentException("");
                }
            _changeType = type;
            _list = list;
            _newIndex = newIndex;
            _index = oldIndex;
            }

        /// <summary>
        /// Batch Move: both index lists are only checked for negative values and are later passed
        /// together to the list's Move.
        /// </summary>
        public ListUndoUnit(UndoListChangeType type, IUndoableList<T> list, IList<int> newIndexes, IList<int> oldIndexes)
            {
            if (type != UndoListChangeType.Move)
                {
                throw new ArgumentException("The type is not Move.", "type");
                }
            foreach (int item in newIndexes)
                {
                if (item < 0)
                    {
                    throw new ArgumentException("The index cannot be less than 0.", "newIndexes");
                    }
                }
            foreach (int item in oldIndexes)
                {
                if (item < 0)
                    {
                    throw new ArgumentException("The index cannot be less than 0.", "oldIndexes");
                    }
                }
            if (list == null)
                {
                throw new ArgumentException("");
                }
            _changeType = type;
            _list = list;
            _newIndexes = newIndexes;
            _indexes = oldIndexes;
            }

        /// <summary>
        /// Stores the items a Clear removed and builds their positions 0..n-1 so Undo can put each
        /// one back where it was. For example, three items give indexes 0, 1 and 2, and an empty
        /// list gives no indexes.
        /// </summary>
        public ListUndoUnit(UndoListChangeType type, IUndoableList<T> list, IList<T> items)
            {
            if (type != UndoListChangeType.Reset)
                {
                throw new ArgumentException("The type is not Reset.", "type");
                }
            if (list == null || items == null)
                {
                throw new ArgumentException("");
                }
            _changeType = type;
            _list = list;
            _items = items;
            _indexes = new List<int>();
            for (int i = 0; i < items.Count; i++)
                {
                _indexes.Add(i);
                }
            }
        #endregion

        #region static

        /// <summary>
        /// Nothing is recorded unless the list's history has an open, unpaused command. The
        /// constructor checks run only after that test, so an invalid type, a negative index or a
        /// null item throws only while recording is active.
        /// </summary>
        public static void ListInsert(IUndoableList<T> list, T item, int index)
            {
            if (list == null)
                {
                throw new ArgumentNullException("list");
                }
            if (list.UndoHistory == null || !list.UndoHistory.IsStarted)
                {
                return;
                }
            ListUndoUnit<T> undoUnit = new ListUndoUnit<T>(UndoListChangeType.Insert, list, item, index);
            list.UndoHistory.CurrentCommand.Add(undoUnit);
           }

        public static void ListInsert(IUndoableList<T> list, IList<T> items, IList<int> indexes)
            {
            if (list == null)
                {
                throw new ArgumentNullException("list");
                }
            if (list.UndoHistory == null || !list.UndoHistory.IsStarted)
                {
                return;
                }
            ListUndoUnit<T> undoUnit = new ListUndoUnit<T>(UndoListChangeType.Insert, list, items, indexes);

            list.UndoHistory.CurrentCommand.Add(undoUnit);
            }

        /// <summary>
        /// Takes the item that was removed, so Undo can insert it again at the same index.
        /// </summary>
        public static void ListRemoveAt(IUndoableList<T> list, T item, int index)
            {
            if (list == null)
                {
                throw new ArgumentNullException("list");
                }
            if (list.UndoHistory == null || !list.UndoHistory.IsStarted)
                {
                return;
                }
            ListUndoUnit<T> undoUnit = new ListUndoUnit<T>(UndoListChangeType.Remove, list, item, index);
            list.UndoHistory.CurrentCommand.Add(undoUnit);
            }

        public static void ListRemoveAt(IUndoableList<T> list, IList<T> items, IList<int> indexes)
            {
            if (list == null)
                {
                throw new ArgumentNullException("list");
                }
            if (list.UndoHistory == null || !list.UndoHistory.IsStarted)
                {
                return;
                }
            ListUndoUnit<T> undoUnit = new ListUndoUnit<T>(UndoListChangeType.Remove, list, items, indexes);
            list.UndoHistory.CurrentCommand.Add(undoUnit);
            }

        /// <summary>
        /// The argument order is new item first, then old, matching the Replace constructor.
        /// </summary>
        public static void ListReplace(IUndoableList<T> list, T newItem, T oldItem, int index)
            {
            if (list == null)
                {
                throw new ArgumentNullException("list");
                }
            if (list.UndoHistory == null || !list.UndoHistory.IsStarted)
                {
                return;
                }
            ListUndoUnit<T> undoUnit = new ListUndoUnit<T>(UndoListChangeType.Replace, list, newItem, oldItem, index);
            list.UndoHistory.CurrentCommand.Add(undoUnit);
            }

        public static void ListReplace(IUndoableList<T> list, IList<T> newItems, IList<T> oldItems, int index)
            {
            if (list == null)
                {
                throw new ArgumentNullException("list");
                }
            if (list.UndoHistory == null || !list.UndoHistory.IsStarted)
                {
                return;
                }
            ListUndoUnit<T> undoUnit = new ListUndoUnit<T>(UndoListChangeType.Replace, list, newItems, oldItems, index);
            list.UndoHistory.CurrentCommand.Add(undoUnit);
            }

        /// <summary>
        /// The new index comes first and the old one second; they are stored in _newIndex and
        /// _index.
        /// </summary>
        public static void ListMove(IUndoableList<T> list, int newIndex, int oldIndex)
            {
            if (list == null)
                {
                throw new ArgumentNullException("list");
                }
            if (list.UndoHistory == null || !list.UndoHistory.IsStarted)
                {
                return;
                }
            ListUndoUnit<T> undoUnit = new ListUndoUnit<T>(UndoListChangeType.Move, list, newIndex, oldIndex);
            list.UndoHistory.CurrentCommand.Add(undoUnit);
            }

        public static void ListMove(IUndoableList<T> list, IList<int> newIndexes, IList<int> oldIndexes)
            {
            if (list == null)
                {
                throw new ArgumentNullException("list");
                }
            if (list.UndoHistory == null || !list.UndoHistory.IsStarted)
                {
                return;
                }
            ListUndoUnit<T> undoUnit = new ListUndoUnit<T>(UndoListChangeType.Move, list, newIndexes, oldIndexes);
            list.UndoHistory.CurrentCommand.Add(undoUnit);
            }

        /// <summary>
        /// The items passed must be the list's contents before the clear, in order, because Undo
        /// re-inserts them at positions 0..n-1.
        /// </summary>
        public static void ListClear(IUndoableList<T> list, IList<T> items)
            {
            if (list == null)
                {
                throw new ArgumentNullException("list");
                }
            if (list.UndoHistory == null || !list.UndoHistory.IsStarted)
                {
                return;
                }
            ListUndoUnit<T> undoUnit = new ListUndoUnit<T>(UndoListChangeType.Reset, list, items);
            list.UndoHistory.CurrentCommand.Add(undoUnit);
            }
        #endregion//end of static

        /// <summary>
        /// OldIndexes and NewIndexes are formatted with their own ToString, and a null list formats
        /// as empty text.
        /// </summary>
        public override string ToString()
            {
            return string.Format(CultureInfo.CurrentCulture,
                "{0}. Type: {1}, Old Index: {2}, New Index: {3}, Old Indexes: {4}, New Indexes: {5}",
                "ListUndoUnit", this.ChangeType.ToString(), this.OldIndex, this.NewIndex, this.OldIndexes, this.NewIndexes);
            }

        #region Properties

        public UndoListChangeType ChangeType
            {
            get { return _changeType; }
            }

        public int OldIndex
            {
            get { return _index; }
            }

        public int NewIndex
            {
            get { return _newIndex; }
            }

        public IList<int> OldIndexes
            {
            get { return _indexes; }
            }

        public IList<int> NewIndexes
            {
            get { return _newIndexes; }
            }
        #endregion

        #region IUndoUnit Members

        /// <summary>
        /// Applies the inverse of the recorded change: inserted items are removed, removed items
        /// are inserted again, old items are written back, moves are reversed and cleared items are
        /// restored.
        /// </summary>
        public void Undo()
            {
            switch (_changeType)
                {
                case UndoListChangeType.Insert:
                    #region Insert
                    // Only the batch constructors set _items, so when it is unset the single-item
                    // branch runs.
                    if (_items == null)
                        {
                        _list.RemoveAt(_index);
                        }
                    else if (_items != null)
                        {
                        _list.RemoveAt(_indexes);
                        }
                    #endregion
                    break;
                case UndoListChangeType.Remove:
                    #region Remove
                    if (_items == null)
                        {
                        _list.Insert(_index, _item);
                        }
                    else if (_items != null)
                        {
                        _list.Insert(_indexes, _items);
                        }
                    #endregion
                    break;
                case UndoListChangeType.Replace:
                    #region Replace
                    // Undo writes the old item, or the old batch, back at the recorded index.
                    if (_items == null)
                        {
                        _list.Replace(_index, _item);
                        }
                    else if (_items != null)
                        {
                        _list.Replace(_index, _items);
                        }
                    #endregion
                    break;
                case UndoListChangeType.Move:
                    #region Move
                    // Only the batch Move constructor sets _newIndexes, so when it is null the
                    // single form runs. Undo passes the old index first and the new one second.
                    if (_newIndexes == null)
                        {
                        _list.Move(_index, _newIndex);
                        }
                    else
                        {
                        _list.Move(_indexes, _newIndexes);
                        }
                    #endregion
                    break;
                case UndoListChangeType.Reset:
                    #region Reset
                    // Inserts every cleared item again at its original position 0..n-1.
                    _list.Insert(_indexes, _items);
                    #endregion
                    break;
                default:
                    break;
                }
            }

        /// <summary>
        /// Reapplies the change in its original direction. For Reset this clears the whole list
        /// again, whatever the list holds by then.
        /// </summary>
        public void Redo()
            {
            switch (_changeType)
                {
                case UndoListChangeType.Insert:
                    #region Insert
                    if (_items == null)
                        {
                        _list.Insert(_index, _item);
                        }
                    else if (_items != null)
                        {
                        _list.Insert(_indexes, _items);
                        }
                    #endregion
                    break;
                case UndoListChangeType.Remove:
                    #region Remove
                    if (_items == null)
                        {
                        _list.RemoveAt(_index);
                        }
                    else if (_items != null)
                        {
                        _list.RemoveAt(_indexes);
                        }
                    #endregion
                    break;
                case UndoListChangeType.Replace:
                    #region Replace
                    // Redo tests the new-item fields, mirroring Undo's test of the old ones.
                    if (_newItems == null)
                        {
                        _list.Replace(_index, _newItem);
                        }
                    else if (_newItems != null)
                        {
                        _list.Replace(_index, _newItems);
                        }
                    #endregion
                    break;
                case UndoListChangeType.Move:
                    #region Move
                    if (_newIndexes == null)
                        {
                        // The arguments are swapped relative to Undo: new index first, then the
                        // old one.
                        _list.Move(_newIndex, _index);
                        }
                    else
                        {
                        _list.Move(_newIndexes, _indexes);
                        }
                    #endregion
                    break;
                case UndoListChangeType.Reset:
                    #region Reset
                    _list.Clear();
                    #endregion
                    break;
                default:
                    break;
                }
            }

        #endregion
        }
    }
