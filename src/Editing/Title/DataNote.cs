/*
 * Each DataNote gets a process-wide integer id that can be turned back into the live instance
 * through a registry of weak references. DataNotes also form a parent/child tree whose nodes must
 * all resolve to the same undo History. Add and Remove first link or unlink the child and check
 * that its history matches. When the history's recording is started, they then log a
 * CollectionUndoUnit into its current command, and finally raise CollectionChanged. ObjectUndoUnit
 * records one property change as an old and new value and replays it by reflection. Both unit
 * types re-enter the node through reflection, so public members on derived types are used when
 * present.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using SelleVan.Common;
using SelleVan.Utilities;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing.Title
{
    /// <summary>
    /// Nothing here stores children in a list: Add and Remove only set or clear the child's parent
    /// link, record undo units and raise events.
    /// </summary>
    public class DataNote : INotifyPropertyChanged, INotifyCollectionChanged, ICloneable
    {
        /// <summary>
        /// Guards both _nextId and _itemMap. The finalizer also takes this lock, because it runs on
        /// the finalizer thread while other threads may be creating or looking up nodes.
        /// </summary>
        static readonly object _syncRoot = new object();
        /// <summary>
        /// Ids are handed out in creation order (0, 1, 2, …) and are not reused after an instance
        /// is collected.
        /// </summary>
        static int _nextId = 0;
        /// <summary>
        /// Weak references keep the registry from holding nodes alive. The finalizer removes each
        /// entry when its node is collected.
        /// </summary>
        static readonly Dictionary<int, WeakReference> _itemMap = new Dictionary<int, WeakReference>();

        int _id;

        /// <summary>
        /// Get the id of the current instance.
        /// </summary>
        public int Id { get { return _id; } }

        /// <summary>
        /// Get the DataNote instance from id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static DataNote GetFromId(int id)
        {
            // Returns null when the id was never issued, or when its node has already been
            // collected but its finalizer has not yet removed the entry.
            lock (_syncRoot)
            {
                if (_itemMap.ContainsKey(id))
                {
                    var target = _itemMap[id];
                    if (target.IsAlive)
                    {
                        return target.Target as DataNote;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Create the instance.
        /// </summary>
        public DataNote()
        {
            lock (_syncRoot)
            {
                _id = _nextId;
                ++_nextId;

                // Registration happens inside the same lock as the id increment, so two threads
                // constructing at once cannot receive the same id.
                _itemMap.Add(_id, new WeakReference(this));
            }
        }

        /// <summary>
        /// Unregisters the id so the map does not grow with dead entries.
        /// </summary>
        ~DataNote()
        {
            lock (_syncRoot)
            {
                _itemMap.Remove(_id);
            }
        }

        /// <summary>
        /// Subscriptions are forwarded to a WeakEvent container instead of a plain delegate field.
        /// Raising goes through the same container.
        /// </summary>
        private WeakEvent<PropertyChangedEventHandler> _propertyChangedEvent = new WeakEvent<PropertyChangedEventHandler>();
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                this._propertyChangedEvent.Add(value);
            }
            remove
            {
                this._propertyChangedEvent.Remove(value);
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            this._propertyChangedEvent.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        private WeakEvent<NotifyCollectionChangedEventHandler> _collectionChangedEvent = new WeakEvent<NotifyCollectionChangedEventHandler>();

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                this._collectionChangedEvent.Add(value);
            }
            remove
            {
                this._collectionChangedEvent.Remove(value);
            }
        }

        /// <summary>
        /// Raises single-item Add and Remove arguments with no index.
        /// </summary>
        protected void NotifyCollectionAdded(object item)
        {
            this._collectionChangedEvent.Raise(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        }

        protected void NotifyCollectionRemoved(object item)
        {
            this._collectionChangedEvent.Raise(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
        }

        /// <summary>
        /// Set only by DoAdded and cleared only by DoRemoved.
        /// </summary>
        DataNote _parent;

        protected DataNote Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// The child is linked and its history checked before anything is recorded. A child bound
        /// to a different history therefore throws before any undo unit is logged or any event is
        /// raised. The undo unit is recorded against this node's history, not the child's.
        /// </summary>
        protected void Add(DataNote item)
        {
            item.DoAdded(this);

            DataNote.CollectionUndoUnit.CollectionAdd(this, item);
            NotifyCollectionAdded(item);
        }

        /// <summary>
        /// The undo unit is logged after DoRemoved, so a history check that fails inside DoRemoved
        /// leaves nothing recorded.
        /// </summary>
        protected void Remove(DataNote item)
        {
            item.DoRemoved();

            DataNote.CollectionUndoUnit.CollectionRemove(this, item);
            NotifyCollectionRemoved(item);
        }

        /// <summary>
        /// Called when the current object be added in to an parent.
        /// </summary>
        /// <param name="parent">The parent which added in the current object.</param>
        protected virtual void DoAdded(DataNote parent)
        {
            // The parent must be set first, because CheckHistory starts its walk from Parent.
            _parent = parent;

            CheckHistory();
        }

        /// <summary>
        /// Called when the object be removed from an parent;
        /// </summary>
        protected virtual void DoRemoved()
        {
            // The check runs while the parent is still set. If _parent were cleared first, the
            // walk would find no ancestor and produce a null history, and a node that already
            // holds a history would then throw. _history is never cleared, so a removed node can
            // be re-added only under the same history.
            CheckHistory();

            _parent = null;
        }

        /// <summary>
        /// Clone the current object.
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            // Copies nothing: the result has a new id, no parent and no history.
            return new DataNote();
        }

        /// <summary>
        /// Walks up from Parent and stops at the first ancestor that either is the root or already
        /// has a history, then takes that ancestor's UndoHistory. That getter can run CheckHistory
        /// on the ancestor in turn, so resolution cascades upward. Example: root R holds H, child A
        /// has none, grandchild B calls this; A is not the root, A.UndoHistory runs A's check,
        /// which reaches R and returns H, and both A and B end up with H.
        /// </summary>
        void CheckHistory()
        {
            var item = this.Parent;
            History history = null;
            while (item != null)
            {
                if (item.Parent == null || item.UndoHistory != null)
                {
                    history = item.UndoHistory;
                    break;
                }

                item = item.Parent;
            }

            // Once a node has a history, it can never move under a different one, including a tree
            // that resolves to null. Example: a node bound to H and then added to a tree without
            // any history throws here.
            if (_history != null && _history != history)
            {
                throw new Exception("Can not add item to different history");
            }

            _history = history;
        }

        /// <summary>
        /// A root gets its history only by direct assignment to this field. The getter does no lazy
        /// lookup for a node without a parent.
        /// </summary>
        protected SelleVan.Utilities.UndoRedo.History _history;

        protected SelleVan.Utilities.UndoRedo.History UndoHistory
        {
            get
            {
                // A child created before its ancestors received a history resolves it on first
                // read rather than at Add time.
                if (_history == null && this.Parent != null)
                {
                    // lazy check
                    CheckHistory();
                }

                return _history;
            }
        }

        #region Undo stuff
        /// <summary>
        /// Records a single add or remove of item into collection. Undo performs the opposite
        /// operation and Redo repeats the original one.
        /// </summary>
        public class CollectionUndoUnit : IUndoUnit
        {
            enum ChangeType
            {
                Add,
                Remove
            }

            DataNote _collection;
            ChangeType _changeType;
            DataNote _item;

            /// <summary>
            /// Only the two static factories construct units, and they do so only while recording
            /// is active. A null item therefore throws here only while recording.
            /// </summary>
            private CollectionUndoUnit(ChangeType changeType, DataNote collection, DataNote item)
            {
                if (collection == null || item == null)
                {
                    throw new ArgumentException("");
                }

                _changeType = changeType;
                _collection = collection;
                _item = item;
            }

            public static void CollectionAdd(DataNote collection, DataNote item)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException("collection");
                }

                // With no history, or with the history not started, nothing is logged and the
                // change cannot be undone.
                if (collection.UndoHistory == null || !collection.UndoHistory.IsStarted)
                {
                    return;
                }

                var undoUnit = new CollectionUndoUnit(ChangeType.Add, collection, item);
                collection.UndoHistory.CurrentCommand.Add(undoUnit);
            }

            public static void CollectionRemove(DataNote collection, DataNote item)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException("collection");
                }

                if (collection.UndoHistory == null || !collection.UndoHistory.IsStarted)
                {
                    return;
                }

                var undoUnit = new CollectionUndoUnit(ChangeType.Remove, collection, item);
                collection.UndoHistory.CurrentCommand.Add(undoUnit);
            }

            /// <summary>
            /// An Add is undone by removing the item; a Remove is undone by adding it back.
            /// </summary>
            public void Undo()
            {
                switch (_changeType)
                {
                    case ChangeType.Add:
                        if (_item != null && _collection != null)
                        {
                            // Looks for a public Remove method on the collection's runtime type
                            // that accepts the item's runtime type. If a derived type exposes one,
                            // that version runs instead of only the protected base bookkeeping.
                            // Otherwise the base Remove is called directly, which the nested class
                            // is allowed to reach.
                            var m = _collection.GetType().GetMethod("Remove", new Type[] { _item.GetType() });
                            if (m != null)
                            {
                                m.Invoke(_collection, new object[] { _item });
                            }
                            else
                            {
                                _collection.Remove(_item);
                            }
                        }
                        break;
                    case ChangeType.Remove:
                        if (_item != null && _collection != null)
                        {
                            var m = _collection.GetType().GetMethod("Add", new Type[] { _item.GetType() });
                            if (m != null)
                            {
                                m.Invoke(_collection, new object[] { _item });
                            }
                            else
                            {
                                _collection.Add(_item);
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// Mirrors Undo: Add is replayed through Add and Remove through Remove, with the same
            /// reflection lookup and fallback.
            /// </summary>
            public void Redo()
            {
                switch (_changeType)
                {
                    case ChangeType.Add:
                        if (_item != null && _collection != null)
                        {
                            var m = _collection.GetType().GetMethod("Add", new Type[] { _item.GetType() });
                            if (m != null)
                            {
                                m.Invoke(_collection, new object[] { _item });
                            }
                            else
                            {
                                _collection.Add(_item);
                            }
                        }
                        break;
                    case ChangeType.Remove:
                        if (_item != null && _collection != null)
                        {
                            var m = _collection.GetType().GetMethod("Remove", new Type[] { _item.GetType() });
                            if (m != null)
                            {
                                m.Invoke(_collection, new object[] { _item });
                            }
                            else
                            {
                                _collection.Remove(_item);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Holds a target, a property name and the values before and after one assignment. Undo and
        /// Redo write those values back through the public property.
        /// </summary>
        public class ObjectUndoUnit : IUndoUnit
        {
            DataNote _target;
            string _propName;
            object _newVal;
            object _oldVal;

            private ObjectUndoUnit(DataNote target, string propName, object oldValue, object newValue)
            {
                _target = target;
                _propName = propName;
                _oldVal = oldValue;
                _newVal = newValue;
            }

            public static void SetProperty(DataNote target, string propName, object oldValue, object newValue)
            {
                if (target == null)
                {
                    throw new ArgumentNullException("target");
                }

                // Returns before the name is validated, so a null or empty propName only throws
                // while recording is active.
                if (target.UndoHistory == null || !target.UndoHistory.IsStarted)
                {
                    return;
                }

                if (propName == null)
                {
                    throw new ArgumentNullException("propName");
                }

                if (propName.Length == 0)
                {
                    throw new ArgumentException("A empty propName is not acceptable.", "propName");
                }

                // Undo and Redo call the public setter, and setters that call SetProperty would
                // otherwise log a new unit while an existing one is being replayed.
                if (!target.UndoHistory.CurrentCommand.IsInUndoRedo)
                {
                    var undoUnit = new ObjectUndoUnit(target, propName, oldValue, newValue);
                    target.UndoHistory.CurrentCommand.Add(undoUnit);
                }
            }

            /// <summary>
            /// Compares the targets by reference and the property names by ordinal string equality.
            /// </summary>
            public static bool HasSameTarget(ObjectUndoUnit changeTarget, ObjectUndoUnit changeSource)
            {
                return changeSource.Target == changeTarget.Target && string.Equals(changeSource.PropertyName, changeTarget.PropertyName);
            }

            // if actual value changes is zero, return null, else return the change which equal to the combining of p and c
            public static IUndoUnit CombineObjectChanges(ObjectUndoUnit preUnit, ObjectUndoUnit curUnit)
            {
                // Uses object.Equals, so boxed values such as longs compare by value. Example: pre
                // 5→7 followed by cur 7→5 yields null, because the net change is nothing. Pre 5→7
                // followed by cur 7→9 turns cur itself into 5→9 and returns it.
                if (object.Equals(preUnit.OldValue, curUnit.NewValue))
                {
                    // no actual result changes
                    return null;
                }

                // they are consecutive, and have the same target and property
                // change c only
                curUnit._oldVal = preUnit.OldValue;

                return curUnit;
            }

            public DataNote Target
            {
                get
                {
                    return _target;
                }
            }

            public string PropertyName
            {
                get
                {
                    return _propName;
                }
            }

            public object NewValue
            {
                get
                {
                    return _newVal;
                }
            }

            public object OldValue
            {
                get
                {
                    return _oldVal;
                }
            }

            public override string ToString()
            {
                return string.Format(
                    CultureInfo.CurrentCulture,
                    "{0}. Object: {1}, Property: {2}, New Value: {3}, Old Value: {4}",
                    "ObjectUndoUnit",
                    Target.GetType().ToString(),
                    PropertyName,
                    NewValue,
                    OldValue
                    );
            }

            public void Undo()
            {
                DoSetProperty(_oldVal);
            }

            public void Redo()
            {
                DoSetProperty(this._newVal);
            }

            private void DoSetProperty(object value)
            {
                // Resolves a public property by name on the target's runtime type and sets it with
                // no index arguments. If no such public property exists, GetProperty returns null
                // and the call fails.
                _target.GetType().GetProperty(_propName).SetValue(_target, value, null);
            }
        }
        #endregion
    }
}
