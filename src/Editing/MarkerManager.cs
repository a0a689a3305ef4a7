/*
 * Keeps an ordered list of markers and pairs each public change with an undo record from
 * ListUndoUnit, while the explicit IUndoableList members change the list and record nothing.
 * Markers live in a RangeObservableCollection, which can add or remove many items under a single
 * collection-changed event; callers see them only through a read-only wrapper. Setting the
 * manager's UndoHistory passes it to every marker it holds, and Add and AddRange pass it to new
 * markers, so marker property changes land in the same history. Trim and zoom shift or scale
 * positions, then enable only the markers that still fall inside the available duration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelleVan.Utilities.UndoRedo;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SelleVan.Editing
{
    /// <summary>
    /// ObservableCollection that can batch adds and removes: per-item collection-changed events are
    /// dropped while isInRange is set, and one summary event follows the batch. The Count and
    /// Item[] property notifications from each single Add or Remove are not suppressed.
    /// </summary>
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// flag used to indicate that we'll change a bunch of items, if we want to raise CollectionChange event, only raise one event when change done.
        /// This is by default set to true.
        /// If set to false, then add or remove range in this collection will raise no CollectionChange event.
        /// </summary>
        public bool IsNotifyCollectionChange = true;
        /// <summary>
        /// True only while an AddRange or RemoveRange loop runs; OnCollectionChanged drops every
        /// event while it is set.
        /// </summary>
        private bool isInRange;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!this.isInRange)
            {
                base.OnCollectionChanged(e);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            this.isInRange = true;
            foreach (T item in items)
            {
                this.Add(item);
            }
            this.isInRange = false;

            // When IsNotifyCollectionChange is false, the batch raises no collection-changed event
            // at all, only the per-item property notifications.
            if (IsNotifyCollectionChange)
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                // A single Add event lists every added item, so listeners receive the whole batch
                // at once.
                NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items.ToList());
                base.OnCollectionChanged(e);
            }
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            this.isInRange = true;
            foreach (T item in items)
            {
                this.Remove(item);
            }
            this.isInRange = false;

            if (IsNotifyCollectionChange)
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                // Removal is reported as Reset rather than with the removed items, so listeners
                // must re-read the whole list. Items that were not found were skipped by Remove
                // without error.
                NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                base.OnCollectionChanged(e);
            }
        }
    }


    public class MarkerManager : IUndoableList<Marker>, IUndoableObject, ICloneable
    {
        #region fields

        /// <summary>
        /// The only store of markers; outside code reaches it only through ReadOnlyMarkers and the
        /// methods of this class.
        /// </summary>
        private RangeObservableCollection<Marker> _collection;
        private ReadOnlyObservableCollection<Marker> _readOnlyCollection;
        private WeakReference _undoHistory;

        #endregion fields

        #region Constructors

        public MarkerManager()
        {
            _collection = new RangeObservableCollection<Marker>();
        }

        /// <summary>
        /// The history is set first, so each cloned marker, added through Add, is given the same
        /// history and goes through the same ListInsert call as a normal add.
        /// </summary>
        protected MarkerManager(MarkerManager cloneItem)
            : this()
        {
            this.UndoHistory = cloneItem.UndoHistory;
            foreach (Marker marker in cloneItem.ReadOnlyMarkers)
            {
                this.Add(marker.Clone() as Marker);
            }
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Created on first use and then reused. It is a live view of _collection, so later changes
        /// show through it.
        /// </summary>
        public ReadOnlyObservableCollection<Marker> ReadOnlyMarkers
        {
            get
            {
                if (_readOnlyCollection == null)
                {
                    _readOnlyCollection = new ReadOnlyObservableCollection<Marker>(_collection);
                }

                return _readOnlyCollection;
            }
        }

        public void Add(Marker marker)
        {
            if (marker == null)
                throw new ArgumentNullException("marker");

            // New markers always go at the end, and that same index is handed to ListInsert along
            // with the marker.
            int index = _collection.Count;
            _collection.Insert(index, marker);
            marker.UndoHistory = UndoHistory;

            ListUndoUnit<Marker>.ListInsert(this, marker, index);
        }

        public void AddRange(List<Marker> markers)
        {
            if (markers == null)
                throw new ArgumentNullException("markers");

            // Indexes run consecutively from the current count: with 3 markers held and 2 added,
            // the recorded indexes are 3 and 4, which is where the collection's AddRange places
            // them.
            int index = _collection.Count;

            List<int> indexes = new List<int>();

            foreach (Marker m in markers)
            {
                m.UndoHistory = UndoHistory;
                indexes.Add(index++);
            }

            _collection.AddRange(markers);

            ListUndoUnit<Marker>.ListInsert(this, markers, indexes);
        }

        /// <summary>
        /// Appends without giving the markers UndoHistory and without recording an undo unit.
        /// </summary>
        public void AddRangeEx(List<Marker> markers)
        {
            if (markers == null)
                throw new ArgumentNullException("markers");

            _collection.AddRange(markers);
        }


        public void Remove(Marker marker)
        {
            if (marker == null)
                throw new ArgumentNullException("marker");

            // The marker is found with IndexOf; a marker that is not in the list is ignored and
            // records nothing.
            int index = _collection.IndexOf(marker);
            if (index >= 0)
            {
                _collection.RemoveAt(index);

                ListUndoUnit<Marker>.ListRemoveAt(this, marker, index);
            }
        }

        public void RemoveAll()
        {
            if (_collection.Count > 0)
            {
                // The markers are copied before clearing, so the undo record keeps the markers
                // that were removed.
                List<Marker> list = new List<Marker>(this._collection);
                _collection.Clear();
                ListUndoUnit<Marker>.ListClear(this, list);
            }
        }

        /// <summary>
        /// Returns null when the manager is empty, but an empty list when markers exist and none of
        /// them has type Marker2.
        /// </summary>
        public List<Marker> GetManuallyMarkers()
        {
            if (_collection.Count > 0)
            {
                return _collection.Where(item => item.MarkerType == ClipMarkerType.Marker2).ToList();
            }

            return null;
        }

        public void RemoveAllButManually()
        {
            if (_collection.Count > 0)
            {
                // The kept markers are taken before clearing. The clear is recorded with every
                // original marker, and then each kept marker is appended again through Add, which
                // records an insert for each. The list ends up holding only the Marker2 markers,
                // in their previous order.
                var list = _collection.Where(item => item.MarkerType == ClipMarkerType.Marker2).ToList();
                var origin = new List<Marker>(this._collection);
                _collection.Clear();
                ListUndoUnit<Marker>.ListClear(this, origin);
                foreach (var item in list)
                {
                    Add(item);
                }
            }
        }

        public bool ContainManuallyMarker()
        {
            if (_collection.Count > 0)
            {
                return _collection.FirstOrDefault(item => item.MarkerType == ClipMarkerType.Marker2) != null;
            }

            return false;
        }

        public void RemoveAllEx()
        {
            if (_collection.Count > 0)
            {
                // Clears without an undo record and without touching the markers' history links.
                _collection.Clear();
            }
        }

        public bool CanRemoveAll()
        {
            return _collection.Count > 0 ? true : false;
        }
        #endregion Public methods

        /// <summary>
        /// A left trim first moves every marker back by offset. A marker stays enabled only when
        /// its position is strictly between 0 and availableDuration: at position 500 with offset
        /// 200 and duration 1000 it becomes 300 and stays enabled, while 150 becomes -50 and is
        /// disabled. Markers are never removed, and each setter change records its own undo unit.
        /// </summary>
        internal void TrimMarkers(bool isLeftTrim, long offset, long availableDuration)
        {
            foreach (Marker marker in this.ReadOnlyMarkers)
            {
                if (isLeftTrim)
                {
                    marker.Position -= offset;
                }

                if (marker.Position >= availableDuration || marker.Position <= 0)
                {
                    marker.IsEnabled = false;
                }
                else
                {
                    marker.IsEnabled = true;
                }
            }
        }

        internal void ZoomMarkers(double zoomRatio, long availableDuration)
        {
            foreach (var marker in this.ReadOnlyMarkers)
            {
                // Convert.ToInt64 rounds to the nearest value, with ties going to even: 3 times
                // 0.5 gives 2, and 5 times 0.5 also gives 2. Unlike trimming, positions exactly at
                // 0 or at availableDuration count as inside.
                marker.Position = Convert.ToInt64(marker.Position * zoomRatio);
                if (marker.Position > availableDuration || marker.Position < 0)
                {
                    marker.IsEnabled = false;
                }
                else
                {
                    marker.IsEnabled = true;
                }
            }
        }
        #region IUndoableList<Marker> Members

        /// <summary>
        /// The explicit IUndoableList members change _collection directly and record no undo units.
        /// </summary>
        void IUndoableList<Marker>.Insert(int index, Marker item)
        {
            _collection.Insert(index, item);
        }

        void IUndoableList<Marker>.RemoveAt(int index)
        {
            _collection.RemoveAt(index);
        }

        void IUndoableList<Marker>.Clear()
        {
            _collection.Clear();
        }

        void IUndoableList<Marker>.Insert(IList<int> indexes, IList<Marker> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // Items are inserted in pairs, in the given order, so each index must be valid at its
            // turn. Ascending indexes, such as those recorded by AddRange, rebuild the original
            // layout.
            for (int i = 0; i < indexes.Count; i++)
            {
                _collection.Insert(indexes[i], items[i]);
            }
        }

        void IUndoableList<Marker>.Replace(int index, Marker item)
        {
            throw new NotImplementedException(GetType().ToString());
        }

        void IUndoableList<Marker>.Move(int newIndex, int oldIndex)
        {
            throw new NotImplementedException(GetType().ToString());
        }

        void IUndoableList<Marker>.Replace(int startIndex, IList<Marker> items)
        {
            throw new NotImplementedException(GetType().ToString());
        }

        void IUndoableList<Marker>.RemoveAt(IList<int> indexes)
        {
            if (indexes == null)
                throw new ArgumentNullException("indexes");

            // All items are looked up before any is removed, so one removal does not shift the
            // indexes of the rest. They are then removed by value under a single Reset event.
            var removeItems = new List<Marker>();
            foreach (int keyIndex in indexes)
            {
                removeItems.Add(this._collection[keyIndex]);
            }
            _collection.RemoveRange(removeItems);
        }

        void IUndoableList<Marker>.Move(IList<int> newIndexes, IList<int> oldIndexes)
        {
            throw new NotImplementedException(GetType().ToString());
        }

        #endregion IUndoableList<Marker> Members

        #region IUndoableObject Members

        public History UndoHistory
        {
            get
            {
                if (_undoHistory == null || !_undoHistory.IsAlive)
                    return null;

                return _undoHistory.Target as History;
            }
            set
            {
                // The new history is pushed to every marker held now; markers added later receive
                // it from Add or AddRange.
                _undoHistory = new WeakReference(value);

                foreach (Marker marker in this._collection)
                {
                    marker.UndoHistory = value;
                }
            }
        }

        #endregion IUndoableObject Members

        #region ICloneable Members

        public object Clone()
        {
            return new MarkerManager(this);
        }

        #endregion
    }
}
