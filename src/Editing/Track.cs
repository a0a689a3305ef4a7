/*
 * Keeps the ordered clips of one timeline track and carries out edits on them: insert, remove,
 * move, cut, shift, ripple delete, replace and beat snapping. Most public edits validate their
 * input, set _disableNotify, call protected workers such as InsertItems, RemoveItem, ShiftItems
 * and UpdateFollowItemsPosition, then raise one DurationChanged and run
 * UpdateForTransitionViolation to repair fade and cross transitions. The workers record list
 * changes through ListUndoUnit, and the property setters record through ObjectUndoUnit. The
 * explicit IUndoableList members apply raw list changes during undo and redo without recording
 * anything. CalcStartIndex keeps the list in start-time order, and Duration, FirstFrame and the
 * neighbour lookups rely on that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

using SelleVan.Assets;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing.Internal;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    /// <summary>
    /// Base for concrete tracks, which supply Type and SupportedItemAssetTypes. It is both the
    /// target list for list undo units and the target object for property undo units, so undo
    /// replays come back through its explicit interface members and its property setters.
    /// </summary>
    public abstract class Track : DataNode, IUndoableList<VisualItem>, IUndoableObject
    {
        /// <summary>
        /// Raised by NotifyDurationChanged with the track's current visible Duration. It is not
        /// gated by _disableNotify, so each public edit raises it once after its worker calls
        /// finish, and OnItemDurationChanged also raises it when an item reports a change.
        /// </summary>
        public event DurationChangedEventHandler DurationChanged;

        /// <summary>
        /// Raised with the clone produced by a cut, split or shift whose source item had a
        /// LinkedItem. Insert and ShiftInsert also raise it for each source item that has a
        /// BuddyItem, so the owner can create or relink the partner item.
        /// </summary>
        internal event LinkageItemChangedEventHandler LinkageItemChanged;

        /// <summary>
        /// Raised for each item that the protected workers add or remove. The raw undo replays in
        /// the IUndoableList members do not raise it.
        /// </summary>
        internal event NotifyItemsChangedEventHandler ItemsChanged;

        /// <summary>
        /// Setting null over empty, or empty over null, is ignored, so that change records no undo
        /// unit and raises no PropertyChanged. The undo unit is recorded before the field changes,
        /// so it captures both the old and the new value.
        /// </summary>
        public virtual string Name 
        {
            get
            {
                return _name;
            }

            set
            {
                if (string.IsNullOrEmpty(_name) && string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (_name != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Name", _name, value);
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Records an undo unit with the old and new height, and notifies only when the value
        /// actually differs.
        /// </summary>
        public virtual TrackHeight Height
        {
            get
            {
                return _height;
            }

            set
            {
                if (_height != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Height", _height, value);
                    _height = value;
                    NotifyPropertyChanged("Height");
                }
            }
        }

        public virtual double UserDefinedHeight
        {
            get
            {
                return _userDefinedHeight;
            }

            set
            {
                // Zero passes this check; only negative values throw, and then nothing is recorded
                // or changed.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("UserDefinedHeight", "User defined height must be bigger than 0.");
                }

                if (_userDefinedHeight != value)
                {
                    ObjectUndoUnit.SetProperty(this, "UserDefinedHeight", _userDefinedHeight, value);
                    _userDefinedHeight = value;
                    NotifyPropertyChanged("UserDefinedHeight");
                }
            }
        }

        public virtual bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                if (_isVisible != value)
                {
                    // Hiding the track first removes all its items through RemoveItem. Each
                    // removal records its own list undo unit ahead of the visibility unit. Making
                    // the track visible again does not bring the items back by itself.
                    if (!value)
                    {
                        RemoveAllItems();
                    }

                    ObjectUndoUnit.SetProperty(this, "IsVisible", _isVisible, value);
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public virtual bool IsItemsVisible
        {
            get
            {
                return _isItemsVisible;
            }

            set
            {
                if (_isItemsVisible != value)
                {
                    ObjectUndoUnit.SetProperty(this, "IsItemsVisible", _isItemsVisible, value);
                    _isItemsVisible = value;
                    NotifyPropertyChanged("IsItemsVisible");
                    // Hiding items makes Duration report 0 (see GetDuration), so the change is
                    // reported as a Remove even when items become visible again and the duration
                    // grows.
                    NotifyDurationChanged(DurationChangedAction.Remove);
                }
            }
        }

        /// <summary>
        /// Within this class only ShiftRemove reads the field, where it turns the whole ripple
        /// delete into a no-op.
        /// </summary>
        public virtual bool IsItemsLocked
        {
            get
            {
                return _isItemsLocked;
            }

            set
            {
                if (_isItemsLocked != value)
                {
                    ObjectUndoUnit.SetProperty(this, "IsItemsLocked", _isItemsLocked, value);
                    _isItemsLocked = value;
                    NotifyPropertyChanged("IsItemsLocked");
                }
            }
        }

        public abstract TrackType Type
        {
            get;
        }

        public ReadOnlyObservableCollection<VisualItem> ReadOnlyItems
        {
			get
			{
                // Created on first read and then cached, so callers share one wrapper over the
                // same ItemCollection and see its changes live.
                if (_readonlyItems == null)
                {
                    _readonlyItems = new ReadOnlyObservableCollection<VisualItem>(_items);
                }

				return _readonlyItems;
			}
		}

        /// <summary>
        /// Returns the first item's start, or 0 when the track is hidden or empty. It reads index 0
        /// and relies on the list being kept in start order.
        /// </summary>
        public virtual long FirstFrame
        {
            get
            {
                return GetFirstFrame(false);
            }
        }

        /// <summary>
        /// Same as FirstFrame, but it also reports 0 while the items are hidden.
        /// </summary>
        public virtual long FirstSourceFrame
        {
            get
            {
                return GetFirstFrame(true);
            }
        }

        /// <summary>
        /// Returns the end time of the last item, so it measures from time 0 rather than from
        /// FirstFrame. It is 0 when the track or its items are hidden or the list is empty. For
        /// items [0,100) and [150,250) it is 250.
        /// </summary>
        public virtual long Duration
        {
            get
            {
                return GetDuration(false);
            }
        }

        /// <summary>
        /// Ignores IsItemsVisible, but still reports 0 for a hidden track or an empty list.
        /// </summary>
        public virtual long DurationWithInvisibleItems
        {
            get
            {
                return GetDuration(true);
            }
        }

        public virtual double FrameRate
        {
            get
            {
                return _frameRate;
            }

            set
            {
                // Rates of zero or below are ignored, as are values DoubleUtilities considers
                // close to the current one, so assigning the same rate again does nothing. The
                // change is not recorded for undo.
                if (value > 0 && !DoubleUtilities.AreMoreClose(_frameRate, value))
                {
                    // _disableNotify only silences UpdateForTransitionViolation. Item changes made
                    // while each item takes the new rate therefore trigger no transition repair;
                    // one DurationChanged and one repair run afterwards.
                    _disableNotify = true;
                    _frameRate = value;
                    foreach (var item in _items)
                    {
                        item.FrameRate = value;
                    }
                    _disableNotify = false;
                    NotifyDurationChanged(DurationChangedAction.Replace);
                    UpdateForTransitionViolation();
                }
            }
        }

        /// <summary>
        /// Gets the items slot.
        /// </summary>
        public ObservableCollection<VisualItem> Items
        {
            // Exposes the live, writable collection. Edits made through it pass through
            // ItemCollection's TrackHelper hook, but they record no undo units and raise neither
            // DurationChanged nor ItemsChanged.
            get { return _items; }
        }

        /// <summary>
        /// CutItem sets this around the clone, trim and insert of a cut, and clears it before
        /// refreshing the cross source. When CutItem returns early the flag is not touched.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        internal bool IsInCutting
        {
            get;
            set;
        }

        /// <summary>
        /// Looked up through FindParent on every read instead of being cached. InsertItem and
        /// VerifyInsertItem read IsAllowedToInsert from it for video tracks, and Insert calls
        /// NotifyLimitationObjects on it.
        /// </summary>
        internal Timeline OwnerTimeline 
        {
            get 
            { 
                return FindParent<Timeline>(); 
            } 
        }

        /// <summary>
        /// Bit flags. Move, ShiftInsert and Replace accept an item when its AssetType shares at
        /// least one bit with this value; Replace also accepts placeholders.
        /// </summary>
        public abstract SelleVan.Assets.Interface.AssetType SupportedItemAssetTypes
        {
            get;
        }

        /// <summary>
        /// True only inside Replace, between the start of the swap and the final notifications.
        /// Handlers that react to the intermediate remove and insert can use it to tell a
        /// replacement from a plain edit.
        /// </summary>
        public bool IsInReplacing
        {
            get
            {
                return _isInReplacing;
            }
        }

        #region helper class
        /// <summary>
        /// The concrete list behind Items. Each change raised by the base collection, and each
        /// Clear, is routed to TrackHelper.ProcessItemCollectionChanged with the track, the added
        /// items and the removed items.
        /// </summary>
        class ItemCollection : ObservableCollection<VisualItem>
        {
            #region Constructor

            public ItemCollection(Track track)
            {
                Track = track;
            }

            #endregion // Constructor

            #region Overrides

            /// <summary>
            /// Clear raises a Reset that carries no old items, so the current contents are passed
            /// as the old items here, before the base clears them. The Reset that follows then
            /// reaches OnCollectionChanged with no item lists.
            /// </summary>
            protected override void ClearItems()
            {
                TrackHelper.ProcessItemCollectionChanged(Track, null, this);
                base.ClearItems();
            }

            /// <summary>
            /// The added and removed lists are forwarded before the base raises CollectionChanged,
            /// so the helper's bookkeeping is finished by the time subscribers and bound views
            /// update.
            /// </summary>
            protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Move:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Reset:
                        TrackHelper.ProcessItemCollectionChanged(Track, e.NewItems, e.OldItems);
                        break;

                    default:
                        break;
                }

                base.OnCollectionChanged(e);
            }

            #endregion // Overrides

            #region Private Properties

            private Track Track { get; set; }

            #endregion // Private Properties
        }
        #endregion helper class

        #region fields
        private string _name;
        private TrackHeight _height = TrackHeight.Medium;
        private double _userDefinedHeight;
        /// <summary>
        /// Default rate used until FrameRate is assigned. New composite items built in Replace take
        /// the track's current rate.
        /// </summary>
        private double _frameRate = 29.97;
        private bool _isVisible = true;
        private bool _isItemsVisible = true;
        private bool _isItemsLocked;
        
        /// <summary>
        /// Read only by UpdateForTransitionViolation. Public edits set it around their worker calls
        /// so that transition repair waits until the whole edit is done.
        /// </summary>
        private bool _disableNotify;
        private ItemCollection _items;
        private ReadOnlyObservableCollection<VisualItem> _readonlyItems;
        /// <summary>
        /// Set when InsertItem or VerifyInsertItem finds a video track whose timeline disallows
        /// inserts. Insert reports it once to the timeline and clears it; other callers leave it
        /// set until a later Insert.
        /// </summary>
        private bool _bNotifyLimitationObjects;

        /// <summary>
        /// Set by BeginUpdate and cleared by EndUpdate. It is a plain flag, not a counter, so a
        /// nested EndUpdate also ends the suppression for the outer caller.
        /// </summary>
        private bool _isInUpdating;

        // The undo history instance. we use weak reference because we don't want to
        // hold the 'History' object instance refcounted.
        private WeakReference _undoHistory;    

        // The flag to indicates whether we are in replacing items.
        private bool _isInReplacing;
        #endregion fields

        #region constructor
        /// <summary>
        /// _items is assigned only here, so the rest of the class uses it without null checks.
        /// </summary>
        protected Track(string name)
        {
            _name = name;
            _items = new ItemCollection(this);
        }

        public SelleVan.Utilities.UndoRedo.History UndoHistory
        {
            get
            {
                // Returns null when no history was set or the history has been collected.
                // UpdateForTransitionViolation then skips its repairs, and Replace hands that null
                // on to the new composite item.
                if (_undoHistory == null || !_undoHistory.IsAlive)
                {
                    return null;
                }

                return _undoHistory.Target as SelleVan.Utilities.UndoRedo.History;
            }

            set
            {
                _undoHistory = new WeakReference(value);
            }
        }
        #endregion constructor

        #region public methods
        /// <summary>
        /// Lets callers make bindings to IsItemsLockEnabled re-read their value without changing
        /// any state here.
        /// </summary>
        public void NotifyLockEnabled()
        {
            NotifyPropertyChanged("IsItemsLockEnabled");
        }

        /// <summary>
        /// Re-snaps the video and image items that overlap beatAudioItem to its beat markers. The
        /// scan runs backwards from the last item: items outside the audio range are kept and
        /// remembered in prev, and overlapping ones are removed and gathered in their original
        /// order. Removal and re-insertion go through RemoveItem and InsertItem directly, so only
        /// one DurationChanged and one transition repair happen, at the end. Returns null when
        /// nothing overlaps; otherwise returns the snapped items plus any followers shifted after
        /// them.
        /// </summary>
        public List<VisualItem> ReadjustToBeatMarkers(AudioItem beatAudioItem)
        {
            List<VisualItem> beatTimelineLockItems = new List<VisualItem>();            
            List<AudioItem> beatAS = new List<AudioItem>();
            beatAS.Add(beatAudioItem);
            int insertIndex = -1;
            bool isShiftRight = false;
            int fCount = _items.Count;
            VisualItem prev = null;
            for (int i = fCount - 1; i >= 0; i--)
            {
                VisualItem vi = _items[i];
                if (!(vi is VideoItem) && !(vi is ImageItem))
                {
                    continue;
                }

                // Touching ranges do not count as overlap: an item that ends exactly at the audio
                // start, or starts exactly at its end, is kept.
                if (vi.StartTime + vi.Duration <= beatAudioItem.StartTime || vi.StartTime >= (beatAudioItem.StartTime + beatAudioItem.Duration))
                {
                    prev = vi;
                    continue;
                }
                beatTimelineLockItems.Insert(0, vi);
                RemoveItem(vi, TrackOperateMode.General);
                // The first overlapping item met is the one with the highest index. If the nearest
                // later kept item started exactly at its end, the followers are treated as
                // abutting and are moved so they stay abutting. Example: items [0,100), [100,200)
                // and [200,300) with audio [0,150): the third item is kept as prev, the second
                // overlaps at index 1, and 200 == 100 + 100, so isShiftRight is set.
                if (insertIndex == -1)
                {
                    insertIndex = i;
                    if (i != fCount - 1 && prev != null && prev.StartTime == vi.StartTime + vi.Duration)
                    {
                        isShiftRight = true;
                    }
                }
            }

            if (beatTimelineLockItems.Count > 0)
            {
                bool haveInvalidBeatMarkers;
                IList<VisualItem> emptySpaceItems;

                List<VisualItem> movedItems = AudioBeatRuleHelper.RebuildItemsBySnapToBeatMarker(0, beatTimelineLockItems, beatAS, out haveInvalidBeatMarkers, out emptySpaceItems, false);
                int lastInsertIndex = -1;
                for (int i = 0; i < movedItems.Count; i++)
                {
                    VisualItem item = movedItems[i];
                    // InsertItem returns -1 when it refuses an item, so the maximum keeps the
                    // highest index at which a snapped item was placed.
                    lastInsertIndex = Math.Max(InsertItem(item, TrackOperateMode.General), lastInsertIndex);
                }
                if (isShiftRight)
                {
                    //when edit the audio duration, follow items should have been shift right
                    long shiftLength = 0;
                    {
                        if (lastInsertIndex >= 0 && lastInsertIndex < _items.Count - 1)
                        {
                            // The shift is the end of the last snapped item minus the start of the
                            // item after it. If the snapped item now ends at 230 and the next
                            // starts at 200, followers move by +30. A negative value pulls them
                            // left when the snapped items got shorter.
                            shiftLength = _items[lastInsertIndex].StartTime + _items[lastInsertIndex].Duration - _items[lastInsertIndex + 1].StartTime;
                        }
                    }

                    for (int i = lastInsertIndex + 1; i < _items.Count; i++)
                    {
                        // A linked item is carried along only when it starts at the same time as
                        // its video item, which keeps aligned pairs aligned; offset pairs keep
                        // their linked start.
                        if ((_items[i] is VideoItem) && ((_items[i] as VideoItem).LinkedItem != null) && ((_items[i] as VideoItem).LinkedItem.StartTime == _items[i].StartTime))
                        {
                            (_items[i] as VideoItem).LinkedItem.StartTime += shiftLength;
                        }

                        _items[i].SetNewStartTime(_items[i].StartTime + shiftLength);
                        movedItems.Add(_items[i]);
                    }
                }
                NotifyDurationChanged(DurationChangedAction.Move);
                UpdateForTransitionViolation();
                return movedItems;
            }
            return null;
        }

        /// <summary>
        /// Same snapping as ReadjustToBeatMarkers, but for a caller-chosen list and any number of
        /// audio items. Only the last entry of adjustItems is checked for an abutting follower, so
        /// the list is expected in track order. Re-insertion uses Overlay when VerifyInsertItem
        /// accepts the item and Insert otherwise, so a snapped item that would swallow its
        /// neighbour pushes the rest right instead.
        /// </summary>
        public List<VisualItem> ReadjustToRhythm(List<VisualItem> adjustItems,List<AudioItem> audioItem, long startTime)
        {            
            bool isShiftRight = false;
            int fCount = adjustItems.Count;
            for (int i = 0; i < fCount; i++)
            {
                VisualItem vi = adjustItems[i];
                if (i == fCount-1)
                {
                    int index = _items.IndexOf(vi);
                    // index + 1 is read only when the item is not last. For example, a last
                    // adjusted item ending at 400 while the next track item starts at 400 sets
                    // isShiftRight.
                    if (index < _items.Count - 1 && _items[index+1].StartTime == vi.StartTime + vi.Duration)
                    {
                        isShiftRight = true;
                    }
                }

                RemoveItem(vi, TrackOperateMode.General);
            }

            if (adjustItems.Count > 0)
            {
                bool haveInvalidBeatMarkers;
                IList<VisualItem> emptySpaceItems;

                List<VisualItem> movedItems = AudioBeatRuleHelper.RebuildItemsBySnapToBeatMarker(0, adjustItems, audioItem, out haveInvalidBeatMarkers, out emptySpaceItems, false);
                int lastInsertIndex = -1;
                for (int i = 0; i < movedItems.Count; i++)
                {
                    VisualItem item = movedItems[i];
                    lastInsertIndex = Math.Max(InsertItem(item, VerifyInsertItem(item) ? TrackOperateMode.Overlay : TrackOperateMode.Insert), lastInsertIndex);
                }
                // The shift is applied only when a snapped item landed before the end of the list,
                // so that an abutting follower exists to measure against.
                if (isShiftRight && lastInsertIndex >= 0 && lastInsertIndex < _items.Count - 1)
                {
                    //when edit the audio duration, follow items should have been shift right
                    long shiftLength = 0;
                    {                      
                        shiftLength = _items[lastInsertIndex].StartTime + _items[lastInsertIndex].Duration - _items[lastInsertIndex + 1].StartTime;                      
                    }

                    for (int i = lastInsertIndex + 1; i < _items.Count; i++)
                    {
                        if ((_items[i] is VideoItem) && ((_items[i] as VideoItem).LinkedItem != null) && ((_items[i] as VideoItem).LinkedItem.StartTime == _items[i].StartTime))
                        {
                            (_items[i] as VideoItem).LinkedItem.StartTime += shiftLength;
                        }

                        _items[i].SetNewStartTime(_items[i].StartTime + shiftLength);
                        movedItems.Add(_items[i]);
                    }
                }
                NotifyDurationChanged(DurationChangedAction.Move);
                UpdateForTransitionViolation();
                return movedItems;
            }
            return null;
        }

        /// <summary>
        /// Inserts an item given track position.
        /// </summary>
        /// <param name="item">The item to insert.</param>
        /// <param name="mode">The mode of track operation.</param>
        public void Insert(VisualItem item, TrackOperateMode mode)
        {
            // Passing -1 as the start time leaves the item's own StartTime untouched, because
            // InsertItems only applies an offset when startTime is above 0.
            var items = new List<VisualItem>();
            items.Add(item);
            Insert(items, -1, mode);
        }

        /// <summary>
        /// Inserts an item group given track position.
        /// </summary>
        /// <param name="items">The item group to insert.</param>
        /// <param name="startTime">The specified start time to insert.</param>
        /// <param name="mode">The mode of track operation.</param>
        public void Insert(IList<VisualItem> items, long startTime, TrackOperateMode mode)
        {
            // An empty list is rejected with the same ArgumentNullException as a null one.
            if ((items == null) || (items.Count == 0))
            {
                throw new ArgumentNullException("items", "The items are null or empty");
            }

            if (!IsVisible)
            {
                throw new InvalidOperationException("The track is invisible!");               
            }

            _disableNotify = true;
            // A startTime above 0 is added to each item's StartTime, which changes the passed
            // items themselves. Passing -1 as shiftDuration lets Insert mode compute the gap from
            // the items' own span.
            InsertItems(items, startTime, -1, mode); 
            _disableNotify = false;
            NotifyDurationChanged(DurationChangedAction.Add);

            // Every source item on the track that has a BuddyItem gets a linkage notification, not
            // only the inserted ones, so the owner can resync all pairs after the edit.
            foreach (var item in Items)
            {
                SourceItem si = item as SourceItem;
                if (si != null && si.BuddyItem != null)
                {
                    NotifyLinkageItemChanged(si);
                }
            }

            UpdateForTransitionViolation();
            
            // Set by InsertItem when a video track refused an item. The timeline is told once per
            // Insert call and the flag is then cleared.
            if (_bNotifyLimitationObjects)
            {
                OwnerTimeline.NotifyLimitationObjects();
                _bNotifyLimitationObjects = false;
            }
        }

        /// <summary>
        /// Remove an item from track given track position.
        /// </summary>
        /// <param name="item">The item to remove</param>
        /// <param name="mode">The mode of track operation.</param>
        /// <param name="changeDuration">The flag indicating if we should change the duration</param>
        /// <returns>True on succeeded</returns>
        public bool Remove(VisualItem item, TrackOperateMode mode, bool changeDuration = true)
        {
            // Wraps the single item so the list overload performs the checks and notifications.
            List<VisualItem> items = new List<VisualItem>(1);
			items.Add(item);
			return Remove(items, mode, changeDuration);
        }

        /// <summary>
        /// Returns false as soon as RemoveItems reports an item that is not on the track. In that
        /// case no DurationChanged is raised and no transition repair runs.
        /// </summary>
        public bool Remove(IList<VisualItem> items,
			TrackOperateMode mode, bool changeDuration = true)
        {
            if ((items == null) || (items.Count == 0))
            {
                throw new ArgumentNullException("items", "The items are null or empty");
            }

            if (!IsVisible)
            {
                throw new InvalidOperationException("The track is invisible!");
            }

            _disableNotify = true;
            if (RemoveItems(items, mode))
            {
                _disableNotify = false;
				// Passing changeDuration as false suppresses only DurationChanged; the transition
				// repair still runs.
				if (changeDuration)
				{
					NotifyDurationChanged(DurationChangedAction.Remove);
				}

                UpdateForTransitionViolation();

                _disableNotify = false;
                return true;
            }

            _disableNotify = false;
            return false;
        }

        /// <summary>
        /// Removes all items.
        /// </summary>
        public void RemoveAll()
        {
            // Unlike the IsVisible setter path, this public entry refuses a hidden track. Items
            // are removed from the last one down, each with its own undo unit, and no
            // DurationChanged is raised.
            if (!IsVisible)
            {
                throw new InvalidOperationException("The track is invisible!");
            }

            RemoveAllItems();
        }

        /// <summary>
        /// Moves the specified item to new place.
        /// </summary>
        /// <param name="fromTrack">From Track.</param>
        /// <param name="item">The item to be moved.</param>
        /// <param name="moveOffset">The move offset.</param>
        /// <param name="mode">The track mode.</param>
        public void Move(Track fromTrack, VisualItem item, long moveOffset, TrackOperateMode mode)
        {
            // The single-item form always moves the item rather than copying it.
            List<VisualItem> items = new List<VisualItem>(1);
            items.Add(item);
            Move(fromTrack, items, moveOffset, mode, false);
        }

        /// <summary>
        /// Moves the specified items to new place.
        /// </summary>
        /// <param name="fromTrack">From Track.</param>
        /// <param name="items">The items to be moved.</param>
        /// <param name="moveOffset">The move offset.</param>
        /// <param name="mode">The track mode.</param>
        /// <param name="sourceCopy">when item and target track is different,the flag of source item is copy.</param>
        public void Move(Track fromTrack, IList<VisualItem> items, long moveOffset, TrackOperateMode mode, bool sourceCopy = false)
        {
            if ((items == null) || (items.Count == 0))
            {
                throw new ArgumentNullException("items", "The items are null or empty");
            }

            // An item passes when its AssetType shares a flag with SupportedItemAssetTypes. One
            // unsupported item rejects the whole move before anything changes.
            if (!items.All(item => (item.AssetType & this.SupportedItemAssetTypes) != SelleVan.Assets.Interface.AssetType.Empty))
            {
                throw new NotSupportedException("Not all the items are supported by this track.");
            }

            if (!IsVisible)
            {
                throw new InvalidOperationException("The track is invisible!");
            }

            _disableNotify = true;
            // MoveItems may call fromTrack.Remove, which runs that track's own notifications and
            // transition repair separately from this one.
            MoveItems(fromTrack, items, moveOffset, mode, sourceCopy);
            _disableNotify = false;
            NotifyDurationChanged(DurationChangedAction.Move);
            UpdateForTransitionViolation();
        }

        /// <summary>
        /// Cuts the specified item at the specified time.
        /// </summary>
        /// <param name="item">The item to be cut.</param>
        /// <param name="cutTime">The time to cut.</param>
        public void Cut(VisualItem item, long cutTime)
        {
            // No visibility or null checks are made here. CutItem returns false for a null item,
            // an item not on this track, or a cut time at or outside the item's bounds, and
            // nothing is notified in those cases.
            _disableNotify = true;
            bool bRes = CutItem(item, cutTime);
            _disableNotify = false;

            if (bRes)
            {
                NotifyDurationChanged(DurationChangedAction.Add);
                UpdateForTransitionViolation();
            }
        }

        /// <summary>
        /// Shifts the items after the specified start time.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="shiftOffset">The shifted time.</param>
        public void Shift(long startTime, long shiftOffset)
        {
            // Items starting at or after startTime move by shiftOffset, and an item straddling
            // startTime is split first. No argument, lock or visibility checks are made.
            _disableNotify = true;
            ShiftItems(startTime, shiftOffset, null);
            _disableNotify = false;
            NotifyDurationChanged(DurationChangedAction.Move);
            UpdateForTransitionViolation();
        }

        /// <summary>
        /// Shift insert items.
        /// </summary>
        /// <param name="items">items.</param>
        /// <param name="shiftStart">The start time to shift.</param>
        /// <param name="shiftDuration">The shift time.</param>
        public void ShiftInsert(IList<VisualItem> items, long shiftStart, long shiftDuration)
        {
            if ((items == null) || (items.Count == 0))
            {
                throw new ArgumentNullException("items", "The items are null or empty!");
            }

            if (!items.All(item => (item.AssetType & this.SupportedItemAssetTypes) != SelleVan.Assets.Interface.AssetType.Empty))
            {
                throw new NotSupportedException("Not all the items are supported by this track.");
            }

            if (!IsVisible)
            {
                throw new InvalidOperationException("The track is invisible!");
            }

            _disableNotify = true;
            // With no explicit shiftDuration, the gap equals the inserted span from the first
            // item's start to the last item's end. For example, items at 100–160 and 200–250 open
            // a gap of 150 at shiftStart. This assumes the items are in start order.
            long _sDuration = (shiftDuration > 0) ? shiftDuration : (items[items.Count - 1].StartTime + items[items.Count - 1].Duration - items[0].StartTime);
            ShiftItems(shiftStart, _sDuration, items);
            foreach (var item in items)
            {
                // General mode is enough here because the gap is already open and the inserted
                // items themselves were excluded from the shift.
                InsertItem(item, TrackOperateMode.General);
            }
            _disableNotify = false;

            NotifyDurationChanged(DurationChangedAction.Add);

            foreach (var item in Items)
            {
                SourceItem si = item as SourceItem;
                if (si != null && si.BuddyItem != null)
                {
                    NotifyLinkageItemChanged(si);
                }
            }

            UpdateForTransitionViolation();            
        }

        /// <summary>
        /// Shift move items.
        /// </summary>
        /// <param name="fromTrack">clip source track.</param>
        /// <param name="items">items.</param>
        /// <param name="shiftStart">The start time to shift.</param>
        /// <param name="shiftDuration">The shift time.</param>
        /// <param name="excludedItems">excluded items.</param>
        /// <param name="sourceCopy">copy source items, default value = false.</param>
        public void ShiftMove(Track fromTrack, IList<VisualItem> items, long moveOffset, long shiftStart, long shiftDuration, IList<VisualItem> excludedItems, bool sourceCopy =  false)
        {
            // Unlike Move, this checks neither asset types nor visibility.
            if ((items == null) || (items.Count == 0))
            {
                throw new ArgumentNullException("items", "The items are null or empty");
            }
            _disableNotify = true;

            // The gap is at least the moved span. A shiftStart of 0 or below opens it where the
            // first item will land, which is its start plus moveOffset. Example: items spanning
            // 100–180 with moveOffset 50, shiftStart 0 and shiftDuration 0 open 80 units at 150.
            long _sDuration = items[items.Count - 1].StartTime + items[items.Count - 1].Duration - items[0].StartTime;
            ShiftItems((shiftStart > 0) ? shiftStart : ((moveOffset + items[0].StartTime)), (shiftDuration > _sDuration) ? shiftDuration : _sDuration, excludedItems);

            // remove item
            if (!sourceCopy)
            {
                if ((fromTrack == null) || (this == fromTrack))
                {
                    this.RemoveItems(items, TrackOperateMode.General);
                }
                else
                {                    
                    fromTrack.Remove(items, TrackOperateMode.General);
                }
            }
            else 
            {
                // The copies are SourceItem clones that replace the list, so the originals stay
                // where they are and only the clones are offset and inserted.
                IList<VisualItem> temps = new List<VisualItem>();
                foreach (VisualItem vi in items)
                {
                    SourceItem si = vi.Clone() as SourceItem;
                    temps.Add(si);
                }
                items = temps;
            }
            
            // insert item
            // adjust the target start time of the items when moving is taking place
            foreach (VisualItem visualItem in items)
            {
                visualItem.StartTime = visualItem.StartTime + moveOffset;
            }

            this.InsertItems(items, -1, -1, TrackOperateMode.General);

            _disableNotify = false;
            NotifyDurationChanged(DurationChangedAction.Move);
            UpdateForTransitionViolation();
        }

        /// <summary>
        /// Ripple-deletes the window [startTime, startTime + offset): content inside it is cut away
        /// and everything after it moves left by offset. Each item falls into one case: it ends
        /// before the window, its tail overlaps the window, it spans the window, it lies inside it,
        /// its head overlaps it, or it lies after it. Does nothing while items are locked.
        /// </summary>
        public void ShiftRemove(long startTime, long offset)
        {
            if (_isItemsLocked)
            {
                return;
            }
            
            _disableNotify = true;
            for (int i = 0; i < _items.Count; i++)
            {
                VisualItem vi = _items[i];
                long _eTime = vi.StartTime + vi.Duration;
                if (_eTime <= startTime)
                {
                    //nothing
                }
                else if (vi.StartTime < startTime && _eTime > startTime && _eTime <= startTime + offset)
                {
                    // When the tail overlaps the window, the tail delta startTime - end is
                    // negative. With window [100,150), an item [50,120) gets -20 and then ends at
                    // 100.
                    vi.Trim(false, startTime - _eTime, false);
                }
                else if (vi.StartTime < startTime && _eTime > startTime + offset)
                {
                    // When the item spans the whole window, the original keeps [start, startTime)
                    // and a clone keeps the part after the window. For window [100,150) and item
                    // [50,200), the original's tail delta is -100 and the clone's head delta is
                    // 150 - 50 = 100, with start 150. The loop then reaches the clone at i + 1,
                    // and the last case moves it to 100.
                    VisualItem viClone = vi.Clone() as VisualItem;
                    vi.Trim(false, startTime - _eTime, false);
                    viClone.Trim(true, startTime + offset - vi.StartTime, false);
                    viClone.StartTime = startTime + offset;
                    _items.Insert(i + 1, viClone);
                    ListUndoUnit<VisualItem>.ListInsert(this, viClone, i + 1);
                    SourceItem _siVi = vi as SourceItem;
                    if (_siVi != null && _siVi.LinkedItem != null)
                    {
                        NotifyLinkageItemChanged(viClone as SourceItem);
                    }
                }
                else if (vi.StartTime >= startTime && _eTime <= (startTime + offset))
                {
                    // An item fully inside the window is removed, and i steps back because the
                    // next item now sits at this index.
                    RemoveItem(vi, TrackOperateMode.General);
                    --i;
                }
                else if (vi.StartTime >= startTime && vi.StartTime < (startTime + offset))
                {
                    // When the head overlaps the window, the head is trimmed by the covered part
                    // and the item starts at startTime. With window [100,150), an item starting at
                    // 120 gets a head delta of 30 and then starts at 100.
                    long prevSTime = vi.StartTime;
                    vi.Trim(true, startTime + offset - prevSTime, false);
                    vi.StartTime = startTime;
                }
                else if (vi.StartTime >= startTime + offset)
                {
                    vi.StartTime -= offset;
                }
            }
            _disableNotify = false;
            NotifyDurationChanged(DurationChangedAction.Move);
            UpdateForTransitionViolation();
        }
        
        /// <summary>
        /// Replaces the specified old item with the new item.
        /// </summary>
        /// <param name="oldItem">The old item.</param>
        /// <param name="newItem">The new item.</param>
        /// <param name="basicEffectOnly">if set to <c>true</c> [basic effect only].</param>
        /// <param name="removeLinkedAudio">if set to <c>true</c> [remove linked audio].</param>
        public void Replace(VisualItem oldItem, VisualItem newItem, bool basicEffectOnly = true, bool removeLinkedAudio = false)
        {
            if ((oldItem == null) || (newItem == null))
            {
                throw new ArgumentNullException("oldItem", "The old/new item is empty");
            }

            // Placeholders are accepted as replacements even when their asset type does not match
            // the track.
            if ((newItem.AssetType & SupportedItemAssetTypes) == AssetType.Empty &&
                !(newItem is PlaceholderItem))
            {
                throw new ArgumentException("The item is not supported in this track.", "item");
            }

            this._isInReplacing = true;
            _disableNotify = true;
            // Replacing a placeholder wraps the new item in a fresh CompositeItem inside a new
            // PlaceholderItem. The slot therefore stays a placeholder and keeps its group, aspect
            // ratio, zoom and name.
            if (oldItem is PlaceholderItem)
            {
                long duration = oldItem.Duration;
                if (oldItem.IsZoomed)
                {
                    // A zoomed slot is measured at 1x. Duration 300 with ZoomRatio 1.5 gives 200,
                    // and the new item's tail is adjusted by 200 minus its own duration before it
                    // is wrapped.
                    duration = (long)(duration / oldItem.ZoomRatio);
                }
                newItem.Trim(false, duration - newItem.Duration, false);

                CompositeItem cItem = new CompositeItem(null, FrameRate);
                if (oldItem.GroupType == ItemGroupType.MovieWizard)
                {
                    cItem.UseAlphaColorSpace = false;
                    cItem.AspectRatio = (oldItem as PlaceholderItem).AspectRatio;
                }
                PlaceholderItem pItem = new PlaceholderItem(cItem, newItem.StartTime, newItem.Duration, newItem.FrameRate);
                pItem.ZoomRatio = oldItem.ZoomRatio;

                pItem.StartTime = oldItem.StartTime;
                pItem.AspectRatio = cItem.AspectRatio;
                pItem.OriginalAR = oldItem.OriginalAR;
                // Inside the composite the new item starts at 0, while the placeholder carries the
                // timeline position.
                newItem.StartTime = 0;
                cItem.UndoHistory = this.UndoHistory;
                cItem.Add(0, newItem);
                cItem.NativeMediaDuration = newItem.NativeMediaDuration;
                cItem.BuildBasicEffects();
                pItem.GroupType = oldItem.GroupType;
                pItem.GroupID = oldItem.GroupID;
                if (!string.IsNullOrEmpty((oldItem as PlaceholderItem).DefaultFullName))
                {
                    pItem.DefaultFullName = (oldItem as PlaceholderItem).DefaultFullName;
                }
                else
                {
                    pItem.DefaultFullName = (oldItem as PlaceholderItem).FullName;
                }
                this.ReplaceItem(oldItem, pItem, basicEffectOnly);
                // ReplaceItem may leave the placeholder at a different length than the old slot,
                // for example when zoom is involved, so a final tail trim restores the old
                // duration.
                if (oldItem.Duration != pItem.Duration)
                {
                    pItem.Trim(false, oldItem.Duration - pItem.Duration, false);
                }
            }
            else
            {
                // For other items the gap to the following item is remembered and restored
                // afterwards. Example: old [0,100), follower at 120, padding 20. If the
                // replacement leaves the follower 10 after the new end, deltaTime is -10 and the
                // followers move by +10, back to a gap of 20.
                long origPaddingTime = 0;
                VisualItem followItem = GetNextItem(oldItem);
                if (followItem != null)
                {
                    origPaddingTime = followItem.StartTime - oldItem.StartTime - oldItem.Duration;
                }

                long duration = oldItem.Duration;
                if (oldItem.IsZoomed)
                {
                    duration = (long)(duration / oldItem.ZoomRatio);
                }
                newItem.Trim(false, duration - newItem.Duration, false);
                this.ReplaceItem(oldItem, newItem, basicEffectOnly, removeLinkedAudio);

                // check if the padding time is changed
                if (oldItem.Duration != newItem.Duration)
                {
                    newItem.Trim(false, oldItem.Duration - newItem.Duration, false);
                }
                int pos = _items.IndexOf(newItem);
                VisualItem nItem = GetNextItem(newItem);
                if (nItem != null)
                {
                    long newPaddingTime = nItem.StartTime - newItem.StartTime - newItem.Duration;
                    long deltaTime = newPaddingTime - origPaddingTime;

                    IList<VisualItem> list = new List<VisualItem>();
                    for (int i = pos + 1; i < _items.Count(); ++i)
                    {
                        list.Add(_items[i]);
                    }
                    // The followers move through MoveItems on this same track in Insert mode, so
                    // they are removed and re-inserted with undo units rather than just given new
                    // start times.
                    this.MoveItems(this, list, -deltaTime, TrackOperateMode.Insert);
                }
            }
            
            _disableNotify = false;
            this._isInReplacing = false;
            NotifyDurationChanged(DurationChangedAction.Replace);
            UpdateForTransitionViolation();
        }

        /// <summary>
        /// Neighbours are found by list position, not by time. An item that is not on the track
        /// gives null from both lookups.
        /// </summary>
        public VisualItem GetPreviousItem(VisualItem item)
        {
            int index = _items.IndexOf(item);
            if (index > 0)
            {
                return _items[index - 1];
            }
            return null;
        }

        public VisualItem GetNextItem(VisualItem item)
        {
            int index = _items.IndexOf(item);
            if ((index >= 0) && (index < (_items.Count - 1)))
            {
                return _items[index + 1];
            }
            return null;
        }

        public VisualItem GetLastItem()
        {
            if (_items.Count > 0)
            {
                return _items[_items.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// Holds back transition repair between calls, so a batch of edits gets one repair at
        /// EndUpdate. Other notifications still fire.
        /// </summary>
        public void BeginUpdate()
        {
            _isInUpdating = true;
        }

        public void EndUpdate()
        {
            _isInUpdating = false;
            UpdateForTransitionViolation();
        }
        #endregion public methods

        #region protected methods
        /// <summary>
        /// Inserts the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="mode">The mode of track operation.</param>
        /// <returns>The position index that the item has been inserted.</returns>
        protected virtual int InsertItem(VisualItem item, TrackOperateMode mode)
        {
            // When a video track's timeline disallows inserts, the item is dropped, the limitation
            // flag is set, and -1 is returned like any refused insert.
            if ((this.Type == TrackType.Video) && (!OwnerTimeline.IsAllowedToInsert))
            {
                _bNotifyLimitationObjects = true;
                return -1;
            }

            // In General mode CalcStartIndex gives -1 when the start falls inside an existing
            // item; the item is then not inserted. Otherwise UpdateFollowItemsPosition runs before
            // this insert's undo unit is recorded, so any split it makes is recorded first.
            int index = CalcStartIndex(item.StartTime, mode);
            if (index >= 0)
            {
                _items.Insert(index, item);
                UpdateFollowItemsPosition(index, mode);
                ListUndoUnit<VisualItem>.ListInsert(this, item, index);
                NotifyItemsChanged(new NotifyItemsChangedEventArgs(NotifyItemsChangedAction.Add, item));
            }

            return index;
        }

        /// <summary>
        /// Verify item to be inserted.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>If the insert operation is succeeded.</returns>
        protected virtual bool VerifyInsertItem(VisualItem item)
        {
            // Reports true, meaning go ahead with Overlay, when the timeline limit applies. The
            // later InsertItem then refuses the item and sets the flag.
            if ((this.Type == TrackType.Video) && (!OwnerTimeline.IsAllowedToInsert))
            {
                _bNotifyLimitationObjects = true;
                return true;
            }

            // Decides whether an Overlay insert fits. It returns false when the item starts no
            // later than the item before its slot, or when it ends at or past the end of the item
            // it lands in front of. Example: items [0,100) and [200,300), new item at 150 lasting
            // 200: the slot is 1 and 350 >= 300, so the result is false and ReadjustToRhythm uses
            // Insert.
            int index = CalcStartIndex(item.StartTime, TrackOperateMode.Overlay);
            if ((index >= 0) && (index < _items.Count))
            {
                if ((index != 0) && (item.StartTime <= _items[index - 1].StartTime))
                {
                    return false;
                }

                if ((item.StartTime + item.Duration) >= (_items[index].StartTime + _items[index].Duration))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Insert items.
        /// </summary>
        /// <param name="items">items.</param>
        protected virtual void InsertItems(IList<VisualItem> items, long startTime, long shiftDuration, TrackOperateMode mode)
        {
            //  when the user insert items at any position
            if (startTime > 0)
            {
                // A positive startTime makes the items' StartTime values offsets from it; 0 or -1
                // leaves them as they are.
                foreach (var item in items)
                {
                    item.StartTime += startTime;
                }
            }
            
            // shift items right if insert mode
            if (TrackOperateMode.Insert == mode)
            {
                // In Insert mode the gap is opened once for the whole group, with the group itself
                // excluded. The items are then placed in General mode so they are not shifted
                // again one by one. Span example: the first item at 100 and the last at 200
                // lasting 50 give 150.
                long _sDuration = (shiftDuration > 0) ? shiftDuration : (items[items.Count - 1].StartTime + items[items.Count - 1].Duration - items[0].StartTime);
                ShiftItems(items[0].StartTime, _sDuration, items);
                mode = TrackOperateMode.General;
            }
            foreach (var item in items)
            {
                InsertItem(item, mode);
            }
        }

        /// <summary>
        /// Removes the item from the list.
        /// </summary>
        /// <param name="item">The item to remove</param>
        /// <param name="mode">The mode of track operation.</param>
        protected virtual bool RemoveItem(VisualItem item, TrackOperateMode mode)
        {
            // A cross fade-in that ends exactly at the removed item's start is handed to the
            // previous item as its fade-out. Otherwise its cross source is remembered so that its
            // effect durations can be refreshed once the item is gone. Returns false and changes
            // nothing when the item is not on the track.
            int index = _items.IndexOf(item);
            if (index >= 0)
            {
                SourceItem crossSource = null;
                //check the adjacent SourceItem when cross, then change the fade out transition item to another SourceItem
                SourceItem si = item as SourceItem;
                if (si != null)
                {
                    SourceItem prevSi = GetPreviousItem(item) as SourceItem;
                    TransitionItem ti = si.FadeInTransition;
                    if ((prevSi != null) && (ti != null) && TransitionType.Cross == ti.TransitionType)
                    {
                        if ((ti.StartTime + ti.Duration) == item.StartTime)
                        {
                            ti.CrossItem = null;
                            ti.TransitionType = TransitionType.FadeOut;
                            prevSi.FadeOutTransition = ti;
                            si.FadeInTransition = null;
                        }
                        else
                        {
                            crossSource = ti.CrossItem;
                        }
                    }
                }
                _items.RemoveAt(index);
                ListUndoUnit<VisualItem>.ListRemoveAt(this, item, index);      
                if (crossSource != null)
                {
                    crossSource.UpdateEffectsDuration();
                }

                // Insert mode closes the gap: items starting at or after the removed item's start
                // move left by its duration, and an item straddling that time is split by
                // ShiftItems.
                if (TrackOperateMode.Insert == mode)
                {
                    ShiftItems(item.StartTime, -item.Duration, null);
                }

                NotifyItemsChanged(new NotifyItemsChangedEventArgs(NotifyItemsChangedAction.Remove, item));
                return true;
            }
            return false;
        }


        /// <summary>
        /// Enumerable.All stops at the first item that RemoveItem reports missing, so later items
        /// in the list are not attempted.
        /// </summary>
        protected virtual bool RemoveItems(IList<VisualItem> items, TrackOperateMode mode)
        {
            return items.All(item => RemoveItem(item, mode));
        }


        /// <summary>
        /// The order of steps matters. In Insert mode the destination gap is opened first at the
        /// landing time, excluding the moved items. The items then leave their source and are
        /// re-inserted in General mode so they are not shifted twice. Within the same track removal
        /// uses General mode, so the old place stays empty. From another track the caller's mode
        /// goes to that track's Remove, so Insert mode closes the gap there. With sourceCopy the
        /// originals stay and clones move.
        /// </summary>
        protected virtual void MoveItems(Track fromTrack, IList<VisualItem> items, long moveOffset, 
            TrackOperateMode mode, bool sourceCopy = false)
        {
            // shift items left if move mode
            if (TrackOperateMode.Insert == mode)
            {
                long _sDuration = items[items.Count - 1].StartTime + items[items.Count - 1].Duration - items[0].StartTime;
                ShiftItems((moveOffset + items[0].StartTime), _sDuration, items);
            }

            // remove item
            if (!sourceCopy)
            {
                if ((fromTrack == null) || (this == fromTrack))
                {
                    RemoveItems(items, TrackOperateMode.General);                    
                }
                else
                {
                    fromTrack.Remove(items, mode);
                }
            }
            else
            {
                IList<VisualItem> temps = new List<VisualItem>();
                foreach (VisualItem vi in items)
                {
                    temps.Add(vi.Clone() as VisualItem);
                }
                items = temps;
            }

            // insert item
            // adjust the target start time of the items when moving is taking place
            foreach (VisualItem visualItem in items)
            {
                // The offset is applied to the item objects themselves, so the caller's items (or
                // the clones) end up with their new times.
                visualItem.StartTime = visualItem.StartTime + moveOffset;
            }

            InsertItems(
                items,
                -1,
                -1,
                mode != TrackOperateMode.Insert ? mode : TrackOperateMode.General);
        }

        /// <summary>
        /// Splits an item at cutTime into two adjacent items. The original keeps the head and loses
        /// its fade-out. The clone keeps the tail, loses its fade-in, and becomes the next item's
        /// cross partner. Example: item [100,300) cut at 180: the original gets a tail delta of 180
        /// - 300 = -120, and the clone gets a head delta of 180 - 100 = 80 and starts at 180.
        /// </summary>
        protected virtual bool CutItem(VisualItem item, long cutTime)
        {
            if ((item != null) && _items.Contains(item))
            {
                // Cutting exactly at either edge would leave an empty part, so those times are
                // refused.
                if ((cutTime <= item.StartTime) || (cutTime >= (item.StartTime + item.Duration)))
                {
                    return false;
                }

                IsInCutting = true;
                int index = _items.IndexOf(item);
                VisualItem newItem = item.Clone() as VisualItem;
                // modify the fade transition related
                SourceItem si = item as SourceItem;
                if ((si != null) && (si.FadeOutTransition != null))
                {
                    si.FadeOutTransition = null;
                }

                SourceItem newSi = newItem as SourceItem;
                if ((newSi != null) && (newSi.FadeInTransition != null))
                {
                    newSi.FadeInTransition = null;
                }

                SourceItem crossSource = null;
                SourceItem nSi = GetNextItem(item) as SourceItem;
                if ((nSi != null) && 
                    (nSi.FadeInTransition != null) &&
                    (TransitionType.Cross == nSi.FadeInTransition.TransitionType) &&
                    (nSi.FadeInTransition.CrossItem  == (item as SourceItem)))
                {
                    nSi.FadeInTransition.CrossItem = (newItem as SourceItem);
                    crossSource = nSi.FadeInTransition.CrossItem;
                }

                // The end is read before the trim, because afterwards item.StartTime +
                // item.Duration no longer gives the old end.
                long prevSEndTime = item.StartTime + item.Duration;

                item.Trim(false, cutTime - prevSEndTime, false);
                newItem.Trim(true, cutTime - item.StartTime, false);
                newItem.StartTime = cutTime;

                _items.Insert(index + 1, newItem);
                ListUndoUnit<VisualItem>.ListInsert(this, newItem, index + 1);

                SourceItem _siItem = item as SourceItem;
                if (_siItem != null && _siItem.LinkedItem != null)
                {
                    NotifyLinkageItemChanged(newItem as SourceItem);
                }

                NotifyItemsChanged(new NotifyItemsChangedEventArgs(NotifyItemsChangedAction.Add, newItem));
                IsInCutting = false;
                if (crossSource != null)
                {
                    crossSource.UpdateEffectsDuration();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens or closes a gap at startTime, skipping any item in excludedItems. An item that
        /// strictly straddles startTime is split: the clone holding its tail is inserted right
        /// after it and starts at startTime, and the loop then reaches it and shifts it like any
        /// later item. Example: item [100,300), startTime 180, offset 50: the original gets tail
        /// delta -120, the clone gets head delta 80, starts at 180 and then moves to 230. Items
        /// ending at or before startTime stay where they are.
        /// </summary>
        protected virtual void ShiftItems(long startTime, long shiftOffset, IList<VisualItem> excludedItems)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                VisualItem vi = Items[i];
                if (excludedItems != null && excludedItems.Contains(vi))
                {
                    continue;
                }

                if (startTime > vi.StartTime && startTime < vi.StartTime + vi.Duration)
                {
                    VisualItem newItem = vi.Clone() as VisualItem;
                    // The next item's cross transition pointed at the tail of the split item, so
                    // it is redirected to the clone that now holds that tail.
                    SourceItem nSi = i == (Items.Count - 1) ? null : Items[i + 1] as SourceItem;
                    if ((nSi != null) && (nSi.FadeInTransition != null) && (TransitionType.Cross == nSi.FadeInTransition.TransitionType) &&
                        (nSi.FadeInTransition.CrossItem == (vi as SourceItem)))
                    {
                        nSi.FadeInTransition.CrossItem = (newItem as SourceItem);
                    }
                    newItem.Trim(true, startTime - vi.StartTime, false);
                    newItem.StartTime = startTime;

                    _items.Insert(i + 1, newItem);
                    ListUndoUnit<VisualItem>.ListInsert(this, newItem, i + 1);

                    SourceItem _siItem = vi as SourceItem;
                    if (_siItem != null && _siItem.LinkedItem != null)
                    {
                        NotifyLinkageItemChanged(newItem as SourceItem);
                    }

                    long deltaTime = startTime - (vi.StartTime + vi.Duration);
                    vi.Trim(false, deltaTime, false);                    
                    NotifyItemsChanged(new NotifyItemsChangedEventArgs(NotifyItemsChangedAction.Add, newItem));
                }
                else if (vi.StartTime >= startTime)
                {
                    vi.StartTime += shiftOffset;
                }
            }
        }
        #endregion protected methods

        #region private method
        
        /// <summary>
        /// Swaps oldItem for newItem at the same start time, carrying over its transitions, the
        /// next item's cross link and its effects. When a zoomed slot is filled by a placeholder
        /// with a positive OriginalAR, the old item is removed in Insert mode, which closes its
        /// gap, and the placeholder is inserted in Insert mode at the end, which reopens the gap at
        /// the new length. Otherwise removal and insertion use General mode. Nothing happens when
        /// oldItem is not on the track.
        /// </summary>
        private void ReplaceItem(VisualItem oldItem, VisualItem newItem, bool basicEffectOnly = true, bool removeLinkedAudio = false)
        {
            SourceItem nSi = GetNextItem(oldItem) as SourceItem;
            TransitionItem trans = null;
            if ((nSi != null) && (nSi.FadeInTransition != null) && 
                (nSi.FadeInTransition.TransitionType == TransitionType.Cross) &&
                (nSi.FadeInTransition.CrossItem == oldItem))
            {
                trans = nSi.FadeInTransition;
            }

            bool isInsertForward = oldItem.IsZoomed && (newItem is PlaceholderItem) && newItem.OriginalAR > 0;
            if (RemoveItem(oldItem, isInsertForward ? TrackOperateMode.Insert : TrackOperateMode.General))
            {
                newItem.StartTime = oldItem.StartTime;
                // deltaValue is the old duration at 1x minus the new duration, and it is applied
                // to the new item's tail. Old 300 at ZoomRatio 1.5 with a new item of 150 gives
                // 200 - 150 = 50.
                long deltaValue = (oldItem.IsZoomed ? (long)(oldItem.Duration / oldItem.ZoomRatio) : oldItem.Duration) - newItem.Duration;
                long nativeMediaStart = 0;
                bool isSourceType = true;
                // if the new item is placeholder, update nativeMediaDuration in trim sync
                if (newItem is PlaceholderItem)
                {
                    isSourceType = false;
                    nativeMediaStart = newItem.StartTime;
                    if (oldItem.IsZoomed)
                    {
                        newItem.NativeMediaDuration = oldItem.NativeMediaDuration - oldItem.LeftOffset1X - oldItem.RightOffset1X;
                    }
                }
                newItem.Trim(false, deltaValue, false, nativeMediaStart);
                
                // Non-forward replacements are inserted here; the forward case waits until
                // transitions and effects have been copied.
                if (!isInsertForward)
                {
                    this.InsertItem(newItem, TrackOperateMode.General);
                }

                SourceItem srcItem = oldItem as SourceItem;
                SourceItem newSrcItem = newItem as SourceItem;
                if (srcItem != null && newSrcItem != null)
                {
                    if (srcItem.FadeInTransition != null)
                    {
                        // check the transition value
                        TransitionItem ti = srcItem.FadeInTransition;
                        // For source replacements, a fade-in longer than the new item is cut to
                        // the item's length; placeholders keep the transition unchanged.
                        if ((ti.Duration > newSrcItem.Duration) && isSourceType)
                        {
                            ti.Duration = newSrcItem.Duration;
                        }
                        newSrcItem.FadeInTransition = ti;
                    }

                    if (srcItem.FadeOutTransition != null)
                    {
                        // check the transition value
                        TransitionItem ti = srcItem.FadeOutTransition;
                        // A fade-out that no longer ends at the new item's end is realigned. When
                        // it is longer than a source replacement it is clamped to cover the whole
                        // item; otherwise it is moved so it ends at the new end with its old
                        // length.
                        if ((ti.StartTime + ti.Duration) != (newSrcItem.StartTime + newSrcItem.Duration))
                        {
                            if ((ti.Duration > newSrcItem.Duration) && isSourceType)
                            {
                                ti.StartTime = newSrcItem.StartTime;
                                ti.Duration = newSrcItem.Duration;
                            }
                            else
                            {
                                ti.StartTime = newSrcItem.StartTime + newSrcItem.Duration - srcItem.FadeOutTransition.Duration;
                            }
                        }
                        newSrcItem.FadeOutTransition = ti;
                    }

                    // This runs only when both items are source items, so a cross link is not
                    // rebound to a non-source replacement.
                    if (trans != null)
                    {
                        trans.CrossItem = newSrcItem;
                        nSi.FadeInTransition = trans;
                    }

                    // copy the effects only for Source Item
                    newSrcItem.CopyEffectsFrom(srcItem, basicEffectOnly);
                }

                if (isInsertForward)
                {
                    this.InsertItem(newItem, TrackOperateMode.Insert);
                }
            }
        }

        /// <summary>
        /// Removes from the end, so each removal is recorded at the last index. General mode means
        /// nothing is shifted, and no DurationChanged or transition repair is raised here.
        /// </summary>
        protected virtual void RemoveAllItems()
        {
            while (Items.Count > 0)
            {
                RemoveItem(Items[Items.Count - 1], TrackOperateMode.General);
            }
        }

        /// <summary>
        /// Fixes the neighbours of the item just inserted at index, according to the mode. General
        /// trims the new item's tail so it ends where the next item starts. Insert splits a
        /// previous item that the new item lands inside, places that item's remainder after the new
        /// one, and pushes every later item right by the new item's duration. Any other mode
        /// overlays: the new item cuts into the previous one, keeps any remainder after itself, and
        /// trims or removes later items it covers.
        /// </summary>
        protected virtual void UpdateFollowItemsPosition(int index, TrackOperateMode mode)
        {
            long sInsertTime = _items[index].StartTime;
            long sInsertDuration = _items[index].Duration; 
            if (mode == TrackOperateMode.General)
            {
                // if it's at the middle of one item
                if ((index + 1 < _items.Count) && (_items[index].StartTime + _items[index].Duration) > _items[index + 1].StartTime) 
                {
                    // Example: a new item [100,250) placed before an item at 200 gives deltaValue
                    // = 150 - 100 = 50, and the tail trim of -50 makes it end at 200.
                    long deltaValue = _items[index].Duration - (_items[index + 1].StartTime - _items[index].StartTime);
                    _items[index].Trim(false, -deltaValue, false);
                }
            }
            else if (TrackOperateMode.Insert == mode)
            {
                int followIndex = index + 1;
                if (index > 0)
                {
                    long prevEndTime = _items[index - 1].StartTime + _items[index - 1].Duration;
                    if (sInsertTime < prevEndTime)
                    {
                        // split the previous item and put its tail behind the inserted item
                        VisualItem newItem = _items[index - 1].Clone() as VisualItem;
                        // Example: previous item [0,200), insert at 120 lasting 50. The previous
                        // tail is trimmed by -(200 - 120) = -80 so it ends at 120. The clone's
                        // head delta is 200 - 80 = 120, which leaves 80, and the clone starts at
                        // 170. followIndex skips the clone, so it is not shifted again.
                        long deltaValue = _items[index - 1].Duration - (_items[index].StartTime - _items[index - 1].StartTime);
                        _items[index - 1].Trim(false, -deltaValue, false);

                        SourceItem nSi = GetNextItem(_items[index]) as SourceItem;
                        if ((nSi != null) &&
                            (nSi.FadeInTransition != null) &&
                            (TransitionType.Cross == nSi.FadeInTransition.TransitionType) &&
                            (nSi.FadeInTransition.CrossItem == (_items[index - 1] as SourceItem)))
                        {
                            nSi.FadeInTransition.CrossItem = (newItem as SourceItem);
                        }

                        newItem.Trim(true, newItem.Duration - (prevEndTime - sInsertTime), false);
                        newItem.StartTime = sInsertTime + sInsertDuration;
                        _items.Insert(index + 1, newItem);
                        ListUndoUnit<VisualItem>.ListInsert(this, newItem, index + 1);

                        SourceItem _siItem = _items[index - 1] as SourceItem;
                        if (_siItem != null && _siItem.LinkedItem != null)
                        {
                            NotifyLinkageItemChanged(newItem as SourceItem);
                        }
                        followIndex++;
                    }
                }

                // shift the following items right
                for (; followIndex < _items.Count; followIndex++)
                {
                    // Every item after the inserted one, and after the clone if there is one,
                    // moves right by the inserted duration, even an item that was already clear of
                    // it.
                    _items[followIndex].StartTime += sInsertDuration;
                }
            }
            else
            {
                if (index > 0)
                {
                    long prevEndTime = _items[index - 1].StartTime + _items[index - 1].Duration;
                    if (sInsertTime < prevEndTime)
                    {
                        VisualItem newItem = null;
                        // There is a remainder to keep only when the inserted item ends inside the
                        // previous one. Example: previous item [0,300), insert at 100 lasting 50.
                        // The previous item now ends at 100, and the clone gets a head delta of
                        // 150 - 0 = 150 and starts at 150, holding [150,300).
                        if (sInsertTime + sInsertDuration < prevEndTime)
                        {
                            // if it's insert at the middle of one item
                            newItem = _items[index - 1].Clone() as VisualItem;
                            SourceItem nSi = GetNextItem(_items[index]) as SourceItem;
                            if ((nSi != null) && 
                                (nSi.FadeInTransition != null) &&
                                (TransitionType.Cross == nSi.FadeInTransition.TransitionType) &&
                                (nSi.FadeInTransition.CrossItem == (_items[index - 1] as SourceItem)))
                            {
                                nSi.FadeInTransition.CrossItem = (newItem as SourceItem);
                            }
                        }

                        VisualItem prevItem = _items[index - 1];
                        long deltaValue = prevItem.Duration - (_items[index].StartTime - prevItem.StartTime);
                        prevItem.Trim(false, -deltaValue, false);

                        if (newItem != null)
                        {
                            long previousStartTime = newItem.StartTime;
                            newItem.Trim(true, sInsertTime + sInsertDuration - previousStartTime, false);
                            newItem.StartTime = sInsertTime + sInsertDuration;
                            _items.Insert(index + 1, newItem);
                            ListUndoUnit<VisualItem>.ListInsert(this, newItem, index);

                            SourceItem _siItem = prevItem as SourceItem;
                            if (_siItem != null && _siItem.LinkedItem != null)
                            {
                                NotifyLinkageItemChanged(newItem as SourceItem);
                            }
                            NotifyItemsChanged(new NotifyItemsChangedEventArgs(NotifyItemsChangedAction.Add, newItem));
                        }
                    }
                }

                //if it's in the middle of other items, it must clip or remove it
                IList<VisualItem> removeItems = new List<VisualItem>();
                IList<int> removeIndexes = new List<int>();
                // The scan stops at the first item starting at or after the inserted end. An item
                // that starts under the inserted item but runs past its end has its head trimmed
                // so that it starts at that end. Items ending within the inserted range are
                // collected for removal.
                for (int i = index + 1; i < _items.Count; i++)
                {
                    if (_items[i].StartTime >= (sInsertTime + sInsertDuration))
                    {
                        break;
                    }

                    if (_items[i].StartTime >= sInsertTime && (_items[i].StartTime < (sInsertTime + sInsertDuration)) &&
                        (_items[i].StartTime + _items[i].Duration) > (sInsertTime + sInsertDuration))
                    {
                        long prevStartTime = _items[i].StartTime;
                        _items[i].Trim(true, sInsertTime + sInsertDuration - prevStartTime, false);
                        _items[i].StartTime = sInsertTime + sInsertDuration;
                        break;
                    }
                    else if ((_items[i].StartTime + _items[i].Duration) <= (sInsertTime + sInsertDuration))
                    {
                        removeItems.Add(Items[i]);
                        removeIndexes.Add(i - 1);
                    }
                }

                // A removed item with a mutual link loses it in both directions, so its partner no
                // longer points at it. The removals are recorded as one undo unit and reported in
                // one ItemsChanged.
                foreach (var item in removeItems)
                {
                    if (item is SourceItem)
                    {
                        SourceItem si = item as SourceItem;
                        if ((si != null) && (si.LinkedItem != null) && (si.LinkedItem.LinkedItem == si))
                        {
                            si.LinkedItem.LinkedItem = null;
                            si.LinkedItem = null;
                        }
                    }
                    _items.Remove(item);
                }

                if (removeIndexes.Count > 0)
                {
                    ListUndoUnit<VisualItem>.ListRemoveAt(this, removeItems, removeIndexes);
                    NotifyItemsChanged(new NotifyItemsChangedEventArgs(NotifyItemsChangedAction.Remove, null, removeItems));
                }
            }
        }

        /// <summary>
        /// Finds the list position for an item starting at startTime, given a list in start order.
        /// An empty list gives 0. In General mode the result is -1 when startTime falls inside an
        /// item, including exactly at its start. Otherwise it is the index of the first item
        /// starting later, or Count when startTime is past the last end. Other modes never return
        /// -1, and an equal start goes before that item. Example with items [0,100) and [150,250):
        /// in General, 120 gives 1, 50 gives -1 and 300 gives 2; in Overlay, 150 gives 1.
        /// </summary>
        private int CalcStartIndex(long startTime, TrackOperateMode mode)
        {
            int startIndex = -1, count = _items.Count;
            if (0 == count)
            {
                startIndex = 0;
            }
            else
            {
                int i;
                for (i = 0; i < count; i++)
                {
                    VisualItem vi = _items[i];
                    if (mode == TrackOperateMode.General && (startTime >= vi.StartTime) && (startTime < (vi.StartTime + vi.Duration)))
                    {
                        break;
                    }
                    else if (startTime < vi.StartTime || (mode != TrackOperateMode.General && startTime == vi.StartTime))
                    {
                        startIndex = i;
                        break;
                    }
                }

                if (i >= count)
                {
                    if (mode != TrackOperateMode.General || (startTime >= (_items[count - 1].StartTime + _items[count - 1].Duration)))
                    {
                        startIndex = count;
                    }
                }
            }

            return startIndex;
        }
        #endregion private methods

        #region internal methods
        /// <summary>
        /// The event carries 0 and the track's current Duration, so it reports the visible end,
        /// which is 0 when the track is hidden.
        /// </summary>
        protected void NotifyDurationChanged(DurationChangedAction action)
        {
            if (DurationChanged != null)
            {
                DurationChangedEventArgs e = new DurationChangedEventArgs(action, 0, this.Duration);
                DurationChanged(this, e);
            }
        }

        /// <summary>
        /// Handler for an item's own duration event. It repeats the item's action and runs
        /// transition repair, which _disableNotify holds back during track edits.
        /// </summary>
        internal void OnItemDurationChanged(object sender, DurationChangedEventArgs e)
        {
            NotifyDurationChanged(e.Action);
            UpdateForTransitionViolation();
        }

        protected void NotifyLinkageItemChanged(SourceItem sourceItem)
        {
            if (LinkageItemChanged != null)
            {
                LinkageItemChanged(this, new LinkageItemChangedEventArgs(sourceItem));
            }
        }

        private void NotifyItemsChanged(NotifyItemsChangedEventArgs e)
        {
            if (ItemsChanged != null)
            {
                ItemsChanged(this, e);
            }
        }

        /// <summary>
        /// isSourceOnly adds the item-visibility check, which is the only difference between
        /// FirstSourceFrame and FirstFrame.
        /// </summary>
        private long GetFirstFrame(bool isSourceOnly)
        {
            if (!IsVisible || (isSourceOnly && !IsItemsVisible) || (_items.Count == 0))
            {
                return 0;
            }

            return _items[0].StartTime;
        }

        /// <summary>
        /// Measures to the end of the last item in list order, not to the largest end among all
        /// items.
        /// </summary>
        private long GetDuration(bool withInvisibleItems)
        {
            if (!IsVisible || (!withInvisibleItems && !IsItemsVisible) || (_items.Count == 0))
            {
                return 0;
            }

            VisualItem vi = _items[_items.Count - 1];
            return (vi.StartTime + vi.Duration);
        }

        /// <summary>
        /// Repairs fade and cross transitions after an edit so that each one matches its
        /// neighbours. It runs only when no edit or batch is in progress and an undo history exists
        /// and has started, so its changes can be recorded. For each source item it first fixes the
        /// fade-in, then the fade-out against the next item. vList holds the transitions already
        /// changed in this pass, so a transition seen from both of its items is adjusted at most
        /// once.
        /// </summary>
        protected void UpdateForTransitionViolation()
        {
            if (this._disableNotify || this._isInUpdating ||  this.UndoHistory == null || !this.UndoHistory.IsStarted)
            {
                return;
            }

            IList<TransitionItem> vList = new List<TransitionItem>(this._items.Count);

            // 1) we first handle transition-in of source item.
            for (int i = 0; i < _items.Count; i++)
            {
                var srcItem = _items[i] as SourceItem;
                if (srcItem == null)
                {
                    continue;
                }

                if (srcItem.FadeInTransition != null)
                {
                    // find a correct transition.
                    var prevSi = (i == 0) ? null : _items[i - 1] as SourceItem;
                    if (srcItem.FadeInTransition.TransitionType == TransitionType.Cross)
                    {
                        bool isChangedToFadeIn = false;

                        // case 1: it is the first one, change the transition type to fade-int!
                        if (srcItem.FadeInTransition.StartTime == srcItem.StartTime)
                        {
                            // if the previous item is null OR it is not adjacent, change it into the FadeIn.
                            if ((prevSi == null) || (prevSi != null && prevSi.StartTime + prevSi.Duration != srcItem.StartTime))
                            {
                                // When a cross that starts at the item's start has no previous
                                // item, or the previous item leaves a gap, there is nothing to
                                // cross from. It becomes a plain fade-in, and its old cross source
                                // refreshes its effect durations before the link is cleared.
                                if (!vList.Contains(srcItem.FadeInTransition))
                                {
                                    srcItem.FadeInTransition.TransitionType = TransitionType.FadeIn;
                                    if (srcItem.FadeInTransition.CrossItem != null)
                                    {
                                        srcItem.FadeInTransition.CrossItem.UpdateEffectsDuration();
                                        srcItem.FadeInTransition.CrossItem = null;
                                    }
                                    vList.Add(srcItem.FadeInTransition);
                                    isChangedToFadeIn = true;
                                }
                            }
                        }

                        if (!isChangedToFadeIn)
                        {
                            // case 2: if the previous item is not adjacent, change it into FadeOut!
                            if ((prevSi != null) && (prevSi.StartTime + prevSi.Duration != srcItem.StartTime))
                            {
                                // With a gap before the item, a cross that ends exactly at the
                                // previous item's end is handed back to that item as a fade-out;
                                // otherwise the cross is dropped.
                                if (!vList.Contains(srcItem.FadeInTransition))
                                {
                                    // adjust the fade out transition
                                    if (prevSi.StartTime + prevSi.Duration == srcItem.FadeInTransition.StartTime + srcItem.FadeInTransition.Duration)
                                    {
                                        prevSi.FadeOutTransition = srcItem.FadeInTransition;
                                        prevSi.FadeOutTransition.TransitionType = TransitionType.FadeOut;
                                        srcItem.FadeInTransition = null;
                                        vList.Add(prevSi.FadeOutTransition);
                                    }
                                    else
                                    {
                                        srcItem.FadeInTransition = null;
                                    }
                                }
                            }
                            else if (!vList.Contains(srcItem.FadeInTransition) && srcItem.FadeInTransition.CrossItem != prevSi)
                            {
                                // cross item not matched prev item, transition invalid.
                                srcItem.FadeInTransition = null;
                            }
                        }
                    }
                    else if (srcItem.FadeInTransition.TransitionType == TransitionType.FadeIn)
                    {
                        // A plain fade-in next to an abutting previous item that has no fade-out
                        // becomes a cross from that item, unless its AudioFadeType is FadeIn.
                        if ((prevSi != null) &&
                            (prevSi.FadeOutTransition == null) &&
                            (prevSi.StartTime + prevSi.Duration == srcItem.StartTime)  &&
                            !vList.Contains(srcItem.FadeInTransition) &&
                            (srcItem.FadeInTransition.AudioFadeType != AudioFadeType.FadeIn))
                        {
                            srcItem.FadeInTransition.CrossItem = prevSi;
                            srcItem.FadeInTransition.TransitionType = TransitionType.Cross;
                            vList.Add(srcItem.FadeInTransition);
                        }
                    }
                }

                // 2) we then handle transition-out of source item.
                var nextSi = (i == (_items.Count - 1)) ? null : _items[i + 1] as SourceItem;
                if (nextSi != null)
                {
                    // Mirror case: a fade-out ending exactly where an abutting next item without a
                    // fade-in starts becomes that item's cross fade-in, unless its AudioFadeType
                    // is FadeOut.
                    if ((srcItem.FadeOutTransition != null) && 
                        (nextSi.FadeInTransition == null) && 
                        (nextSi.StartTime == srcItem.FadeOutTransition.StartTime+ srcItem.FadeOutTransition.Duration) &&
                        !vList.Contains(srcItem.FadeOutTransition) &&
                        (srcItem.FadeOutTransition.AudioFadeType != AudioFadeType.FadeOut))
                    {
                        nextSi.FadeInTransition = srcItem.FadeOutTransition;
                        nextSi.FadeInTransition.CrossItem = srcItem;
                        nextSi.FadeInTransition.TransitionType = TransitionType.Cross;
                        srcItem.FadeOutTransition = null;
                        vList.Add(nextSi.FadeInTransition);
                    }

                    if (nextSi.FadeInTransition != null)
                    {
                        // The next item's fade-in may not start before this item's own fade-in
                        // ends, or before this item starts, so its head is trimmed to that
                        // boundary. Example: this fade-in covers [100,130) and the next fade-in
                        // starts at 120, which gives a head delta of 10.
                        if ((srcItem.FadeInTransition != null) && nextSi.FadeInTransition.StartTime < (srcItem.FadeInTransition.StartTime + srcItem.FadeInTransition.Duration) && !vList.Contains(nextSi.FadeInTransition))
                        {
                            // found the violation, trim it.
                            nextSi.FadeInTransition.Trim(true, srcItem.FadeInTransition.StartTime + srcItem.FadeInTransition.Duration - nextSi.FadeInTransition.StartTime, false);
                            vList.Add(nextSi.FadeInTransition);
                        }
                        else if (nextSi.FadeInTransition.StartTime < srcItem.StartTime && !vList.Contains(nextSi.FadeInTransition))
                        {
                            // found the violation, trim it.
                            nextSi.FadeInTransition.Trim(true, srcItem.StartTime - nextSi.FadeInTransition.StartTime, false);
                            vList.Add(nextSi.FadeInTransition);
                        }
                    }
                }
            }
        }
		
		#endregion internal methods
		
		#region IUndoable
        /// <summary>
        /// Undo and redo replays apply the list change directly. They record no new undo units and
        /// raise no ItemsChanged, but DurationChanged is raised and TrackHelper still sees the
        /// change through ItemCollection.
        /// </summary>
        void IUndoableList<VisualItem>.Insert(int index, VisualItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            _items.Insert(index, item);
            NotifyDurationChanged(DurationChangedAction.Add);
        }

        /// <summary>
        /// Indexes are applied in order, so they must be ascending final positions for the items to
        /// land where they were recorded.
        /// </summary>
        void IUndoableList<VisualItem>.Insert(IList<int> indexes, IList<VisualItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            int count = items.Count;
            for (int i = 0; i < count; ++i)
            {
                _items.Insert(indexes[i], items[i]);
            }
            NotifyDurationChanged(DurationChangedAction.Add);
        }

        void IUndoableList<VisualItem>.RemoveAt(int index)
        {
            _items.RemoveAt(index);
            NotifyDurationChanged(DurationChangedAction.Remove);
        }

        /// <summary>
        /// Removal runs from the last listed position down, so with ascending indexes the earlier
        /// positions stay valid. Removing [1,3] takes index 3 first, then index 1.
        /// </summary>
        void IUndoableList<VisualItem>.RemoveAt(IList<int> indexes)
        {
            for (int i = indexes.Count - 1; i >= 0; --i)
            {
                _items.RemoveAt(indexes[i]);
            }
            NotifyDurationChanged(DurationChangedAction.Remove);
        }

        void IUndoableList<VisualItem>.Replace(int index, VisualItem item)
        {
            _items[index] = item;
            NotifyDurationChanged(DurationChangedAction.Replace);
        }

        void IUndoableList<VisualItem>.Replace(int startIndex, IList<VisualItem> items)
        {
            int count = items.Count;
            for (int i = 0; i < count; ++i)
            {
                _items[startIndex + i] = items[i];
            }
            NotifyDurationChanged(DurationChangedAction.Replace);
        }

        /// <summary>
        /// The item is removed before it is inserted, so newIndex is a position in the list after
        /// the item has been taken out.
        /// </summary>
        void IUndoableList<VisualItem>.Move(int newIndex, int oldIndex)
        {
            VisualItem item = Items[oldIndex];
            _items.RemoveAt(oldIndex);
            _items.Insert(newIndex, item);
            NotifyDurationChanged(DurationChangedAction.Move);
        }

        /// <summary>
        /// The counts must match. All the items are taken out first and then inserted in the order
        /// of newIndexes.
        /// </summary>
        void IUndoableList<VisualItem>.Move(IList<int> newIndexes, IList<int> oldIndexes)
        {
            if (newIndexes.Count != oldIndexes.Count)
            {
                throw new ArgumentOutOfRangeException("newIndexes", "The count of newIndexes & the count of oldIndexex must be the same");
            }
            int count = newIndexes.Count;
            IList<VisualItem> items = new List<VisualItem>();
            for (int i = 0; i < count; ++i)
            {
                items.Add(Items[oldIndexes[0]]);
                _items.RemoveAt(oldIndexes[0]);
            }
            for (int i = 0; i < count; ++i)
            {               
                _items.Insert(newIndexes[i], items[i]);
            }
            NotifyDurationChanged(DurationChangedAction.Move);
        }

        void IUndoableList<VisualItem>.Clear()
        {
            // ItemCollection.ClearItems detaches the items (events, asset references, counts).
            _items.Clear();
            NotifyDurationChanged(DurationChangedAction.Replace);
        }
        #endregion IUndoable
    }
}
