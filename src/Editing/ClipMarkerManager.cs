/*
 * Holds a clip's markers in an observable list, and Add, Remove and RemoveAll record an undo unit
 * for each change. Callers read the markers through a read-only wrapper that is made on first use.
 * The explicit interface members let undo units change the list back without recording anything.
 * The undo history is held weakly and is copied into each marker as it is added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelleVan.Utilities;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
	sealed class ClipMarkerManager : IUndoableList<ClipMarker>, IUndoableObject
	{
		public ClipMarkerManager()
		{
			_collection = new ObservableCollection<ClipMarker>();
		}

		public ReadOnlyObservableCollection<ClipMarker> ReadOnlyClipMarkers
		{
			get
			{
				// Made once and then reused; it wraps the live list, so later changes show through
				// it.
				if (_readOnlyCollection == null)
				{
					_readOnlyCollection = new ReadOnlyObservableCollection<ClipMarker>(_collection);
				}

				return _readOnlyCollection;
			}
		}

		internal void Add(ClipMarker marker)
		{
			if (marker == null)
			{
				throw new ArgumentNullException("marker");
			}

			// Appending at Count makes the recorded index the marker's real position.
			var index = _collection.Count;
			_collection.Insert(index, marker);
			marker.UndoHistory = UndoHistory;

			ListUndoUnit<ClipMarker>.ListInsert(this, marker, index);
		}


		internal void Remove(ClipMarker marker)
		{
			if (marker == null)
			{
				throw new ArgumentNullException("marker");
			}

			// A marker that is not in the list changes nothing and records no undo unit.
			var index = _collection.IndexOf(marker);
			if (index >= 0)
			{
				_collection.RemoveAt(index);
				ListUndoUnit<ClipMarker>.ListRemoveAt(this, marker, index);
			}
		}


		internal void RemoveAll()
		{
			if (_collection.Count > 0)
			{
				// The copy keeps the removed markers for the undo unit; an empty list records
				// nothing.
				var oldItems = new List<ClipMarker>(_collection);
				_collection.Clear();

				ListUndoUnit<ClipMarker>.ListClear(this, oldItems);
			}
		}


		#region IUndoableList<ClipMarker> Members

		void IUndoableList<ClipMarker>.Insert(int index, ClipMarker item)
		{
			_collection.Insert(index, item);
		}

		void IUndoableList<ClipMarker>.RemoveAt(int index)
		{
			_collection.RemoveAt(index);
		}

		void IUndoableList<ClipMarker>.Clear()
		{
			_collection.Clear();
		}

		void IUndoableList<ClipMarker>.Insert(IList<int> indexes, IList<ClipMarker> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			var count = items.Count;
			// Each index counts against the list after the earlier inserts: inserting A at 0 and
			// then C at 2 into [B] gives [A, B, C].
			for (var i = 0; i < count; ++i)
			{
				_collection.Insert(indexes[i], items[i]);
			}
		}

		void IUndoableList<ClipMarker>.Replace(int index, ClipMarker item)
		{
			throw new NotImplementedException(GetType().ToString());
		}

		void IUndoableList<ClipMarker>.Move(int newIndex, int oldIndex)
		{
			throw new NotImplementedException(GetType().ToString());
		}

		void IUndoableList<ClipMarker>.Replace(int startIndex, IList<ClipMarker> items)
		{
			throw new NotImplementedException(GetType().ToString());
		}

		void IUndoableList<ClipMarker>.RemoveAt(IList<int> indexes)
		{
			throw new NotImplementedException(GetType().ToString());
		}

		void IUndoableList<ClipMarker>.Move(IList<int> newIndexes, IList<int> oldIndexes)
		{
			throw new NotImplementedException(GetType().ToString());
		}

		#endregion

		#region IUndoableObject

		public History UndoHistory
		{
			get
			{
				// Returns null when no history was set, when null was set, or when the history has
				// been collected. Setting it does not reach markers that were already added.
				if (_undoHistory == null || !_undoHistory.IsAlive)
				{
					return null;
				}

				return _undoHistory.Target as History;
			}

			set
			{
				_undoHistory = new WeakReference(value);
			}
		}

		#endregion

		ObservableCollection<ClipMarker> _collection;
		ReadOnlyObservableCollection<ClipMarker> _readOnlyCollection;
		WeakReference _undoHistory;
	}
}
