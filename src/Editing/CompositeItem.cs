/*
 * Represents a timeline item that holds other visual items grouped by integer track key and
 * presents them to the timeline as one video item. Child lists live in _nestedItemsMap, and Add
 * and Remove are the paths that also set parentage, frame rate, asset references, undo records and
 * FirstFrame forwarding. The public replace, restore, insert and remove methods build on those
 * two, plus MoveNestedItemTo to keep positions. Playback speed comes from speed effects, whose
 * changes feed UpdateZoomRatio; that sets ZoomRatio, rescales offsets and raises preview and
 * changed events. Frame queries go to the single child when track 0 is the only track, otherwise
 * to a CompositeFrameProvider built from the thumbnail file.
 */
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Editing.Internal;
using SelleVan.Movie.Interface;
using SelleVan.Utilities.UndoRedo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;

namespace SelleVan.Editing
{
    /// <summary>
    /// This is a special source item which the visual item inside may have a milestone
    /// </summary>
    public class CompositeItem : SourceItem, IVideoTrackItem, IStretchableItem
    {
        /// <summary>
        /// Create a new instance of CompositeItem;
        /// </summary>
        /// <param name="parent">parent structure</param>
        /// <param name="frameRate">native frame rate</param>
        public CompositeItem(DataNode parent, double frameRate)
        {
            // Only the parent and the native frame rate are taken here; children are added later
            // through Add. Alpha color space is on by default, and ReplaceItem turns it off for
            // wrappers of MovieWizard group members.
            Parent = parent;
            _frameRate = frameRate;
            UseAlphaColorSpace = true;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="cloneItem"></param>
        protected CompositeItem(CompositeItem cloneItem)
            : base(cloneItem)
        {
            // Assigning through the ThumbnailFile setter gives the clone its own FrameSource and
            // CompositeFrameProvider instead of sharing the source item's provider.
            ThumbnailFile = cloneItem.ThumbnailFile;
            ThumbnailPos = cloneItem.ThumbnailPos;
            UseAlphaColorSpace = cloneItem.UseAlphaColorSpace;

            // Each child is cloned, reparented to the new composite and counted as a new asset
            // reference, so the copy owns a separate child tree under the same track keys.
            // Children go straight into the map, so no undo records are created for them.
            foreach (var track in cloneItem.NestedItemsMap)
            {
                var itemList = new List<VisualItem>(track.Value.Count);
                foreach (var item in track.Value)
                {
                    var newItem = item.Clone() as VisualItem;
                    newItem.Parent = this;
                    itemList.Add(newItem);
                    newItem.UpdateAssetReference(true);
                }
                _nestedItemsMap.Add(track.Key, itemList);
            }
        }

        private string _thumbnailFile;                          //asset file of the thumbnail image.
        private FrameProvider _frameProvider;                   //frame provider.
        private bool _childReplaceUpdate;                       //trigger when the child is replace.

        /// <summary>
        /// Children grouped by track key; each list's order is the item order within that track.
        /// Remove deletes a key when its list empties, which NestedItemsFrameDuration and
        /// CheckHasOneVisualNestItem rely on when they index or take Min and Max of a list.
        /// </summary>
        private Dictionary<int, List<VisualItem>> _nestedItemsMap = new Dictionary<int, List<VisualItem>>();
        /// <summary>
        /// -1 means no explicit position; any negative value makes the ThumbnailPos getter compute
        /// a default.
        /// </summary>
        private long _thumbnailPos = -1;                        //position of the thumbnail image return.
        public override string Name
        {
            get
            {
                // An empty name is replaced by the default resource string and stored in the base,
                // so later reads and IsSceneContent never see null or empty.
                if (string.IsNullOrEmpty(base.Name))
                {
                    base.Name = SelleVan.NVResources.Strings.EllemexPIP;
                }

                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        public bool IsSceneContent
        {
            // Compares against a resource string, so the result follows the current resource text;
            // the Name getter guarantees a non-empty value to call Equals on.
            get { return Name.Equals(SelleVan.NVResources.Strings.SceneContent); }
        }
 
        /// <summary>
        /// Get composite item type
        /// </summary>
        public override ItemType ItemType
        {
            get { return ItemType.CompositeItem; }
        }

        /// <summary>
        /// Get the public asset type;
        /// </summary>
        public override AssetType AssetType
        {
            get { return AssetType.CompositeObject; }
        }

        internal override AssetType SupportedEffectType
        {
            get { return AssetType.VideoEffect; }
        }

        /// <summary>
        /// Exposes the live dictionary; changes made through it skip the bookkeeping that Add and
        /// Remove perform.
        /// </summary>
        public Dictionary<int, List<VisualItem>> NestedItemsMap
        {
            get { return _nestedItemsMap; }
        }

        /// <summary>
        /// Flatten the child items
        /// </summary>
        public ReadOnlyCollection<VisualItem> NestedItems
        {
            get
            {
                // Builds a new list on each call, in dictionary enumeration order and then list
                // order; later changes to the map don't show up in a collection already returned.
                return _nestedItemsMap.SelectMany(i => i.Value).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// remove autionl audio items and links, use for mw remove background
        /// </summary>
        public void RemoveAudioItemsAndLinks()
        {
            if (_nestedItemsMap != null)
            {
                // Removal is deferred to a second pass because Remove edits the track lists and
                // can delete a dictionary entry, which would break the enumeration in progress.
                List<VisualItem> removeItemList = new List<VisualItem>();
                foreach (KeyValuePair<int, List<VisualItem>> pair in _nestedItemsMap)
                {
                    foreach (VisualItem item in pair.Value)
                    {
                        // Links are cleared on every source child, audio or not; only audio
                        // children are then removed. Remove also records undo units and drops
                        // their asset references.
                        if (item is AudioItem)
                        {
                            if ((item as SourceItem).LinkedItem != null)
                            {
                                (item as SourceItem).LinkedItem = null;
                            }
                            removeItemList.Add(item);
                        }
                        else if (item is SourceItem)
                        {
                            if ((item as SourceItem).LinkedItem != null)
                            {
                                (item as SourceItem).LinkedItem = null;
                            }
                        }
                    }
                }

                if (removeItemList.Count > 0)
                {
                    foreach (VisualItem item in removeItemList)
                    {
                        Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Replace mw aduio item. add menu use this method
        /// </summary>
        /// <param name="aItem"></param>
        public void ReplaceAudioItem(AudioItem aItem)
        {
            if (_nestedItemsMap != null)
            {
                try
                {
                    // Expects the audio slot at track key 2, index 1. A missing key or index
                    // raises an exception that the catch swallows, so the call then does nothing.
                    // The slot is written directly rather than via Add, so parent, frame rate,
                    // asset count and undo history are left as they were.
                    if (_nestedItemsMap[2][1] is AudioItem)
                    {
                        _nestedItemsMap[2][1] = aItem;
                    }
                }
                catch
                {
                    //ignore
                }
            }
        }

        /// <summary>
        /// Insert mw audio item. add menu use this method
        /// </summary>
        /// <param name="aItem"></param>
        public void InsertAudioItem(AudioItem aItem)
        {
            if (_nestedItemsMap != null)
            {
                try
                {
                    // Appends only while track 2 holds exactly one item, so the new audio lands at
                    // index 1, the slot ReplaceAudioItem reads; a missing track 2 throws inside
                    // the try and is ignored.
                    if (_nestedItemsMap[2].Count == 1)
                    {
                        _nestedItemsMap[2].Add(aItem);
                    }
                }
                catch
                {
                    //ignore
                }
            }
        }

        /// <summary>
        /// Flatten the Text child items
        /// </summary>
        public ReadOnlyCollection<VisualItem> TextItems
        {
            get
            {
                // Filters by runtime type and returns a fresh snapshot; TextItems, AudioItems and
                // PlaceholderItems share this shape.
                return _nestedItemsMap.SelectMany(i => i.Value.Where(j => j is TextItem)).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Flatten the Audio child items
        /// </summary>
        public ReadOnlyCollection<VisualItem> AudioItems
        {
            get
            {
                return _nestedItemsMap.SelectMany(i => i.Value.Where(j => j is AudioItem)).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Flatten the Placeholder child items
        /// </summary>
        public ReadOnlyCollection<VisualItem> PlaceholderItems
        {
            get
            {
                return _nestedItemsMap.SelectMany(i => i.Value.Where(j => j is PlaceholderItem)).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// whether has only one placeholder item
        /// </summary>
        public bool IsOnlyOnePlaceholderItem
        {
            get
            {
                // Counts placeholders across all tracks, so one placeholder on each of two tracks
                // gives false.
                return PlaceholderItems.Count == 1;
            }
        }

        public override long Duration
        {
            get
            {
                // Zoomed items measure from TotalFrameDuration, which the ZoomRatio setter keeps
                // at NativeMediaDuration times the ratio. The floor of 1 keeps the duration
                // positive when offsets meet or pass the length: native 300 with offsets 20 and 30
                // gives 250, with offsets 200 and 150 gives 1.
                if (IsZoomed)
                {
                    return Math.Max(1L, TotalFrameDuration - LeftOffset - RightOffset);
                }
                return Math.Max(1L, NativeMediaDuration - LeftOffset - RightOffset);
            }
        }

        internal long NestedItemsFrameDuration
        {
            get
            {
                // Spans from the earliest child start to the latest child end over all tracks,
                // gaps included. Example: track 0 with an item at 0 lasting 100 and track 1 with
                // an item at 50 lasting 150 give 200 − 0 = 200. Min and Max need every list to be
                // non-empty.
                if (_nestedItemsMap.Count > 0)
                {
                    long start = long.MaxValue;
                    long end = 0L;

                    foreach (var track in _nestedItemsMap)
                    {
                        start = Math.Min(start, track.Value.Min(item => item.StartTime));
                        end = Math.Max(end, track.Value.Max(item => item.StartTime + item.Duration));
                    }

                    return end - start;
                }

                return 0L;
            }
        }

        private FrameProvider FrameProvider
        {
            get
            {
                // Created lazily and only once a thumbnail file exists; with no thumbnail file
                // this stays null and the frame members fall back to other sources.
                if (_frameProvider == null && ThumbnailFile != null)
                {
                    _frameProvider = new CompositeFrameProvider(this);
                    _frameProvider.FrameRetrieved += OnFrameRetrieved;
                }
                return _frameProvider;
            }
        }

        internal string ThumbnailFile
        {
            get { return _thumbnailFile; }
            set
            {
                // A new file replaces both the thumbnail source and the provider; the old
                // provider's handler is detached first so its late results no longer raise
                // notifications here. Setting null keeps the previous source and provider.
                _thumbnailFile = value;
                if (_thumbnailFile != null)
                {
                    ThumbnailSource = new FrameSource(value);
                    if (_frameProvider != null)
                    {
                        _frameProvider.FrameRetrieved -= OnFrameRetrieved;
                    }
                    _frameProvider = new CompositeFrameProvider(this);
                    _frameProvider.FrameRetrieved += OnFrameRetrieved;
                }
            }
        }
        
        public override long LeftOffset
        {
            get { return base.LeftOffset; }
            set
            {
                // Outside undo/redo and outside a zoom change, each edit also updates the 1x
                // offset that the ZoomRatio setter later rescales from, rounding up: offset 30 at
                // ratio 2.0 stores 15, offset 31 stores 16.
                if (_leftOffset != value)
                {
                    base.LeftOffset = value;
                    if (UndoHistory != null && !UndoHistory.IsInUndoRedo && !_isZoomRatioChanging)
                    {
                        LeftOffset1X = (long)Math.Ceiling(_leftOffset / _zoomRatio);
                    }
                }
            }
        }

        public override long RightOffset
        {
            get { return base.RightOffset; }
            set
            {
                // Mirrors LeftOffset: the 1x right offset is ceil(offset / ratio). It is skipped
                // during undo/redo and while the ZoomRatio setter runs, so that setter's own
                // rescaled writes don't recompute the stored 1x value.
                if (_rightOffset != value)
                {
                    base.RightOffset = value;
                    if (UndoHistory != null && !UndoHistory.IsInUndoRedo && !_isZoomRatioChanging)
                    {
                        RightOffset1X = (long)Math.Ceiling(_rightOffset / _zoomRatio);
                    }

                }
            }
        }

        public override double ZoomRatio
        {
            get
            {
                return _zoomRatio;
            }
            internal set
            {
                // The Equals check also stops NaN being set over NaN from counting as a change:
                // NaN != NaN is true, but NaN.Equals(NaN) is also true.
                if (_zoomRatio != value && !_zoomRatio.Equals(value))
                {
                    // The flag stops the LeftOffset and RightOffset setters from recalculating 1x
                    // offsets while this setter writes rescaled offsets; it is cleared at the end.
                    _isZoomRatioChanging = true;

                    // The old and new ratio go into the undo history before anything else changes.
                    ObjectUndoUnit.SetProperty(this, "ZoomRatio", _zoomRatio, value);

                    //Bugfix: no increased of undo number 
                    foreach (var visualEffectItem in BasicEffects)
                    {
                        visualEffectItem.ZoomRatio = value;
                    }

                    foreach (var visualEffectItem in CustomEffects)
                    {
                        visualEffectItem.ZoomRatio = value;
                    }

                    // The old ratio is kept for the marker scale factor. For the total length,
                    // native 300 at ratio 2.0 gives TotalFrameDuration 600, truncated to a whole
                    // count.
                    var oldZoomRatio = _zoomRatio;
                    _zoomRatio = value;
                    //TotalFrameDuration follow ZoomRatio, otherwise it's not INVALID range error
                    TotalFrameDuration = (long)(NativeMediaDuration * _zoomRatio);

                    //Bugfix: because it follow speed, set offset directly will result into a wrong offset
                    //So set the offset follow the original Offset1X at first, it will calculate the right zoomRatio position.
                    if (UndoHistory != null && !UndoHistory.IsInUndoRedo)
                    {
                        // Offsets are rebuilt from the stored 1x values: left 15 at ratio 2.0
                        // becomes 30. Only changed values are written, and the offset setters skip
                        // 1x recomputation here because the flag is set.
                        long targetLeftOffset = (long)Math.Ceiling(_leftOffset1X * _zoomRatio);
                        if (_leftOffset != targetLeftOffset)
                        {
                            LeftOffset = targetLeftOffset;
                        }

                        long targetRightOffset = (long)Math.Ceiling(_rightOffset1X * _zoomRatio);
                        if (_rightOffset != targetRightOffset)
                        {
                            RightOffset = targetRightOffset;
                        }

                        // Clip markers are scaled by new over old ratio, so going from 1.0 to 2.0
                        // scales them by 2.
                        ZoomClipMarkers(value / oldZoomRatio);
                    }

                    NotifyPropertyChanged("ZoomRatio");
                    NotifyPropertyChanged("Duration");

                    // Duration notifications come after the ratio, total length and offsets are
                    // final, so listeners read consistent values.
                    NotifyDurationChanged(DurationChangedAction.Zoom);

                    _isZoomRatioChanging = false;
                }
            }
        }

        /// <summary>
        /// write this property only.
        /// </summary>
        public bool ChildReplaceUpdate
        {
            get
            {
                return _childReplaceUpdate;
            }
            internal set
            {
                // The value itself carries no meaning; UpdateChildReplace toggles it so each call
                // produces a change notification, and the toggle is recorded for undo.
                ObjectUndoUnit.SetProperty(this, "ChildReplaceUpdate", _childReplaceUpdate, value);
                _childReplaceUpdate = value;
                NotifyPropertyChanged("ChildReplaceUpdate");
            }
        }

        public long ThumbnailPos
        {
            get
            {
                // An explicit non-negative position wins; otherwise a default is derived in
                // RefTime units from frame counts.
                if (_thumbnailPos >= 0)
                {
                    return _thumbnailPos;
                }
                if (GroupType == ItemGroupType.MovieWizard)
                {
                    // Default: middle of mw group
                    long endTime = RefTime.FrameCountToDuration(this.NativeMediaDuration, FrameRate);
                    // Fallback when the group has no placeholder: half the native length.
                    long defaultPos = endTime / 2;

                    foreach (var track in _nestedItemsMap)
                    {
                        foreach (var item in track.Value)
                        {
                            // The first placeholder found in enumeration order decides the
                            // position: its start plus a third of its duration, each converted
                            // from frames. A placeholder starting at frame 60 and lasting 90
                            // frames gives the time of frame 60 plus a third of the time of 90
                            // frames.
                            if (item is PlaceholderItem)
                            {
                                // One third duration of PlaceholderItem
                                return RefTime.FrameCountToDuration(item.StartTime, FrameRate) + RefTime.FrameCountToDuration(item.Duration, FrameRate) / 3;
                            }
                        }
                    }
                    return defaultPos;
                }
                else
                {
                    // Outside MovieWizard groups the default is the middle of the native length.
                    return RefTime.FrameCountToDuration(this.NativeMediaDuration, FrameRate) / 2;
                }
            }
            set
            {
                _thumbnailPos = value;
            }
        }

        public bool UseAlphaColorSpace
        {
            get;
            set;
        }

        /// <summary>
        /// Insert a child visual item to a specified track
        /// </summary>
        /// <remarks>
        /// Not support multi track yet
        /// </remarks>
        internal void Add(int trackIndex, VisualItem item)
        {
            // Appends to the end of the track list, creating the track on first use; callers that
            // need a position call MoveNestedItemTo afterwards.
            if (_nestedItemsMap.ContainsKey(trackIndex))
            {
                _nestedItemsMap[trackIndex].Add(item);
            }
            else
            {
                var vevList = new List<VisualItem>();
                vevList.Add(item);
                _nestedItemsMap.Add(trackIndex, vevList);
            }
            // Children take this composite's frame rate and undo history, so their own edits land
            // in the same history.
            item.Parent = this;
            item.FrameRate = FrameRate;
            item.UndoHistory = UndoHistory;
            item.UpdateAssetReference(true);
            // Recorded after the insertion; the undo unit keeps the track key and the item.
            CollectionUndoUnit.CollectionAdd(this, trackIndex, item);

            // When track 0 is the composite's only track and the new item is that track's first
            // item, its FirstFrame changes are forwarded from this composite.
            var vevItem = CheckHasOneVisualNestItem();
            if (vevItem != null && vevItem == item)
            {
                (item as DataModel).PropertyChanged += item_PropertyChanged;
            }

            // FirstFrame may now resolve to a different child, so listeners are told to re-read
            // it.
            NotifyPropertyChanged("FirstFrame");
        }

        internal void Remove(VisualItem item)
        {
            // FirstOrDefault on the dictionary yields a default pair with a null list when no
            // track holds the item, so an unknown item is ignored.
            var track = _nestedItemsMap.FirstOrDefault(i => i.Value.Contains(item));
            if (track.Value != null)
            {
                // The undo unit is created before the list changes because it records the item's
                // index in its track, which Undo uses to put the item back.
                CollectionUndoUnit.CollectionRemove(this, track.Key, item);
                track.Value.Remove(item);
                if (track.Value.Count == 0)
                {
                    // Empty tracks are dropped so every remaining list has at least one item.
                    _nestedItemsMap.Remove(track.Key);
                }
                item.UpdateAssetReference(false);

                (item as DataModel).PropertyChanged -= item_PropertyChanged;
                NotifyPropertyChanged("FirstFrame");
            }
        }

        /// <summary>
        /// Replace item in the nested list
        /// </summary>
        /// <param name="oldItem">Old item</param>
        /// <param name="newItem">New item</param>
        public void ReplaceItem(VisualItem oldItem, VisualItem newItem, bool basicEffectOnly = true)
        {
            if (oldItem == null || newItem == null)
            {
                // Either argument being null throws, with the parameter name oldItem in both
                // cases.
                throw new ArgumentNullException("oldItem", "The old/new item is empty");
            }

            var track = _nestedItemsMap.FirstOrDefault(i => i.Value.Contains(oldItem));
            if (track.Value != null)
            {
                //Keep duration(!NEGetDuration())
                long durationBefore = oldItem.Duration;
                // The old length is converted to its 1x value: duration 200 at ratio 2.0 gives
                // 100.
                if (oldItem.IsZoomed)
                {
                    durationBefore = (long)(durationBefore / oldItem.ZoomRatio);
                }

                // Trim gets the gap between that 1x length and the new item's duration, e.g. 100 −
                // 150 = −50, with zero as the fourth argument.
                newItem.Trim(false, durationBefore - newItem.Duration, false, 0L);

                //Create a composite item instead
                var placeHolderComp = new CompositeItem(null, newItem.FrameRate);
                // The new item is not inserted directly: it goes inside a fresh composite with no
                // parent, a PlaceholderItem wraps that composite, and the placeholder takes the
                // old item's track.
                if (oldItem.GroupType == ItemGroupType.MovieWizard)
                {
                    //single item for MW group is original size, composite child could be any aspect.
                    placeHolderComp.UseAlphaColorSpace = false;

                    //Inherit PlaceholderItem Properties
                    if ((oldItem is PlaceholderItem) == true)
                    {
                        // The wrapper composite inherits the old placeholder's aspect ratio, which
                        // the new placeholder copies below.
                        placeHolderComp.AspectRatio = (oldItem as PlaceholderItem).AspectRatio;
                    }
                }

                //replace the old one by new one
                var placeHolder = new PlaceholderItem(placeHolderComp, newItem.StartTime, newItem.Duration, newItem.FrameRate);
                // The placeholder sits where the old item started on this composite's timeline.
                placeHolder.StartTime = oldItem.StartTime;
                placeHolder.AspectRatio = placeHolderComp.AspectRatio;

                // Inside the wrapper the new item starts at 0, since its position is now relative
                // to the wrapper.
                newItem.StartTime = 0;
                // Undo history is set before Add so the insertion inside the wrapper is recorded
                // in the same history and the child picks up that history.
                placeHolderComp.UndoHistory = UndoHistory;
                placeHolderComp.Add(0, newItem);
                // The wrapper's native length and basic effects come from its single child.
                placeHolderComp.NativeMediaDuration = newItem.NativeMediaDuration;
                placeHolderComp.BuildBasicEffects();

                placeHolder.GroupType = oldItem.GroupType;
                placeHolder.GroupID = oldItem.GroupID;

                // A placeholder's default name is carried over, using its full name when no
                // default was set.
                if (oldItem is PlaceholderItem && !string.IsNullOrEmpty((oldItem as PlaceholderItem).DefaultFullName))
                {
                    placeHolder.DefaultFullName = (oldItem as PlaceholderItem).DefaultFullName;
                }
                else if (oldItem is PlaceholderItem)
                {
                    placeHolder.DefaultFullName = (oldItem as PlaceholderItem).FullName;
                }
                
                // Add appends, so the placeholder ends up last in the track rather than at the old
                // item's index.
                Remove(oldItem);
                Add(track.Key, placeHolder);

                if (oldItem is SourceItem)
                {
                    // Transitions present on the old item are assigned to the placeholder; missing
                    // ones leave the placeholder's unchanged.
                    if ((oldItem as SourceItem).FadeInTransition != null) 
                         placeHolder.FadeInTransition = (oldItem as SourceItem).FadeInTransition;
                    if ((oldItem as SourceItem).FadeOutTransition != null) 
                        placeHolder.FadeOutTransition = (oldItem as SourceItem).FadeOutTransition;
                }

                placeHolder.CopyEffectsFrom(oldItem as SourceItem, false);

                // Toggling ChildReplaceUpdate tells listeners that a child was swapped.
                UpdateChildReplace();
            }
        }

        /// <summary>
        /// Creates a copy of the previous nested item in case of replacement caused by scene change
        /// </summary>
        public bool ReplaceNestedItem(VisualItem oldItem, VisualItem newItem)
        {
            // guard against null references

            if (oldItem == null || newItem == null)
            {
                // Nulls and items not in any track return false without changing anything.
                return false;
            }

            // find the track containing the old item

            var track = _nestedItemsMap.FirstOrDefault(i => i.Value.Contains(oldItem));

            if (track.Value == null)
            {
                return false;
            }

            // store the track index and the old item index

            int trackIndexBak = track.Key;

            // The index is kept so the new item can be moved back to the same position after Add
            // appends it.
            int itemIndexBak = track.Value.IndexOf(oldItem);

            // store the old item's duration at 1x zoom ratio

            long durationBefore = (oldItem.IsZoomed) ? (long)(oldItem.Duration / oldItem.ZoomRatio) : oldItem.Duration;

            //calcualte the new item's startTime

            newItem.StartTime = oldItem.StartTime;

            //clone leftOffset1X and RightOffset1X to new item

            long leftOffset = 0L;

            // For a placeholder, Trim receives its start time, now the old start, as the fourth
            // argument. If the old item was zoomed, the placeholder's native length becomes the
            // old native length minus the 1x offsets: 500 − 50 − 100 = 350.
            if (newItem is PlaceholderItem)
            {
                leftOffset = newItem.StartTime;

                if (oldItem.IsZoomed)
                {
                    newItem.NativeMediaDuration = oldItem.NativeMediaDuration - oldItem.LeftOffset1X - oldItem.RightOffset1X;
                }
            }

            // trim the new item to the old item's duration

            newItem.Trim(false, durationBefore - newItem.Duration, false, leftOffset);

            // remove the old item
            Remove(oldItem);

            // add the new item
            Add(trackIndexBak, newItem);

            // place it back to its old position in the same track
            MoveNestedItemTo(trackIndexBak, newItem, itemIndexBak);

            // clone source item data from the oldItem
            SourceItem oldSourceItem = oldItem as SourceItem;
            SourceItem newSourceItem = newItem as SourceItem;

            // Transitions are cloned rather than shared, and effects are copied, only when both
            // items are source items.
            if (oldSourceItem != null && newSourceItem != null)
            {
                if (oldSourceItem.FadeInTransition != null)
                {
                    newSourceItem.FadeInTransition = oldSourceItem.FadeInTransition.Clone() as TransitionItem;
                }

                if (oldSourceItem.FadeOutTransition != null)
                {
                    newSourceItem.FadeOutTransition = oldSourceItem.FadeOutTransition.Clone() as TransitionItem;
                }

                newSourceItem.CopyEffectsFrom(oldSourceItem, false);
            }

            UpdateChildReplace();
            return true;
        }

        /// <summary>
        /// Restores the previous nested item after scene change cancelled
        /// </summary>
        public bool RestoreNestedItem(VisualItem currentItem, VisualItem originalItem)
        {
            // guard against null references

            if (currentItem == null || originalItem == null)
            {
                return false;
            }

            // find the track containing the current item

            var track = _nestedItemsMap.FirstOrDefault(i => i.Value.Contains(currentItem));

            if (track.Value == null)
            {
                return false;
            }

            // store the track index and the current item index

            int trackIndexBak = track.Key;

            // Same restore pattern as ReplaceNestedItem, but the original item comes back as it
            // is, with no trimming, start time change or copied transitions and effects.
            int itemIndexBak = track.Value.IndexOf(currentItem);

            // remove the old item
            Remove(currentItem);

            // add the new item
            Add(trackIndexBak, originalItem);

            // place it back to its old position in the same track
            MoveNestedItemTo(trackIndexBak, originalItem, itemIndexBak);

            UpdateChildReplace();
            return true;
        }

        /// <summary>
        /// Remove nested item.
        /// </summary>
        /// <param name="item">The nested item to remove.</param>
        /// <returns>True if the removal succeeds, false otherwise.</returns>
        public bool RemoveNestedItem(VisualItem item)
        {
            if (item == null)
            {
                return false;
            }

            var track = _nestedItemsMap.FirstOrDefault(i => i.Value.Contains(item));

            if (track.Value == null)
            {
                return false;
            }

            //remove link from affected items
            SourceItem sourceItem = item as SourceItem;
            // The link is cleared before removal so the removed item no longer references another
            // item.
            if (sourceItem != null && sourceItem.LinkedItem != null)
            {
                sourceItem.LinkedItem = null;
            }

            Remove(item);

            UpdateChildReplace();
            return true;
        }

        /// <summary>
        /// Insert a new item into nested list
        /// </summary>
        /// <param name="trackIndex">The track index.</param>
        /// <param name="itemIndex">The item index.</param>
        /// <param name="item">The item to insert.</param>
        /// <returns>True if successed, false otherwise.</returns>
        public bool InsertNestedItem(int trackIndex, int itemIndex, VisualItem item)
        {
            if (item == null)
            {
                return false;
            }

            // Add appends, then the item moves to itemIndex; an index outside the list leaves it
            // at the end.
            Add(trackIndex, item);
            MoveNestedItemTo(trackIndex, item, itemIndex);

            UpdateChildReplace();
            return true;
        }

        private void MoveNestedItemTo(int trackIndex, VisualItem item, int itemIndex)
        {
            List<VisualItem> nestedItemList;
            if (!_nestedItemsMap.TryGetValue(trackIndex, out nestedItemList))
            {
                return;
            }

            int oldItemIndex = nestedItemList.IndexOf(item);

            // Returns silently when the track is missing, the item isn't in it, the target is
            // outside the list, or no move is needed. The bound is checked against a count that
            // still includes the item, so after removal the insert index is at most the last slot:
            // moving C in [A, B, C] to 0 gives [C, A, B].
            if (oldItemIndex < 0 || itemIndex < 0 || itemIndex >= nestedItemList.Count || oldItemIndex == itemIndex)
            {
                return;
            }

            nestedItemList.RemoveAt(oldItemIndex);
            nestedItemList.Insert(itemIndex, item);
        }

        /// <summary>
        /// Build the basic effect from the first child.
        /// </summary>
        public void BuildBasicEffects()
        {
            // Defers to the base LoadBasicEffects; ReplaceItem calls it after the wrapper gets its
            // child and native length.
            LoadBasicEffects();
        }

        /// <summary>
        /// Update "ChildReplaceUpdate" property to trigger its update effect.
        /// </summary>
        public void UpdateChildReplace()
        {
            ChildReplaceUpdate = !ChildReplaceUpdate;
        }

        /// <summary>
        /// Change the reference cound of the asset accordingly
        /// </summary>
        /// <param name="increase">True to increase, false to decrease</param>
        internal override void UpdateAssetReference(bool increase) { }

        /// <summary>
        /// Apply the result of resetting frame rate to its children
        /// </summary>
        protected override void UpdateFrameRate(double newFrameRate)
        {
            // Children follow the composite's new frame rate, matching what Add assigns to new
            // children.
            base.UpdateFrameRate(newFrameRate);
            foreach (var item in NestedItems)
            {
                item.FrameRate = newFrameRate;
            }
        }

        /// <summary>
        /// Clone it
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The copy constructor clones each child as well, so the clone does not share child
            // items.
            return new CompositeItem(this);
        }

        /// <summary>
        /// Release all resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Children are disposed only on explicit disposal, before the base releases its
                // own resources.
                foreach (var track in _nestedItemsMap)
                {
                    foreach (var item in track.Value)
                    {
                        item.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        protected override void OnEffectItemCollectionChanged(EffectItem newItem, EffectItem oldItem, EffectItemCollectionChangedType type)
        {
            switch (type)
            {
                case EffectItemCollectionChangedType.Add:
                    // Each change goes to ZoomRatioHelper with the current ratio, the speed-effect
                    // handler and UpdateZoomRatio as callbacks, before the base handles the
                    // collection change.
                    ZoomRatioHelper.AddSpeedEffect(newItem, ZoomRatio, OnSpeedEffectPropertyChanged, UpdateZoomRatio);
                    break;
                case EffectItemCollectionChangedType.Remove:
                    ZoomRatioHelper.RemoveSpeedEffect(oldItem, OnSpeedEffectPropertyChanged, UpdateZoomRatio);
                    break;
                case EffectItemCollectionChangedType.Replace:
                    ZoomRatioHelper.ReplaceSpeedEffect(newItem, oldItem, ZoomRatio, OnSpeedEffectPropertyChanged, UpdateZoomRatio);
                    break;
                default:
                    break;
            }

            base.OnEffectItemCollectionChanged(newItem, oldItem, type);
        }

        public override void RemoveAllCustomEffects()
        {
            // Only the first fast/slow-motion effect found is handled here.
            EffectItem fastSlowMotionEffectItem = CustomEffects.FirstOrDefault(item => EffectGuids.IsFastSlowMotion(item.NeeGuid));
            if (fastSlowMotionEffectItem != null)
            {
                //remove the FastSlowMotionEffectItem here so ZoomRatio is still 1, and contents updating won't be started
                fastSlowMotionEffectItem.PropertyChanged -= OnSpeedEffectPropertyChanged;
                // Its handlers are detached first, so changes during removal don't reach
                // OnSpeedEffectPropertyChanged; a visible one then resets the ratio to 1 through
                // UpdateZoomRatio with RemoveNormally.
                if (fastSlowMotionEffectItem.IsVisible)
                {
                    fastSlowMotionEffectItem.EffectProperty.PropertyChanged -= OnSpeedEffectPropertyChanged;
                    fastSlowMotionEffectItem.ZoomRatio = 1.0;
                    UpdateZoomRatio(ZoomRatioChangedType.RemoveNormally, 1.0);
                }
            }

            base.RemoveAllCustomEffects();
        }

        /// <summary>
        /// Both are raised by UpdateZoomRatio, the preview event before ZoomRatio changes and this
        /// one after, each with the old ratio and duration.
        /// </summary>
        public event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioChanged;
        public event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioPreviewChanged;
        /// <summary>
        /// Exposes the ratio read-only through IStretchableItem; the setter stays internal.
        /// </summary>
        double IStretchableItem.ZoomRatio
        {
            get { return ZoomRatio; }
        }

        #region IVideoTrackItem implementation

        public FrameSource FirstFrame
        {
            get
            {
                // Fallback order: the single child on track 0, then the provider's first frame
                // once loaded, then the thumbnail source, else null.
                var vevItem = CheckHasOneVisualNestItem();
                if (vevItem != null)
                {
                    return (vevItem as IVideoTrackItem).FirstFrame;
                }
                else if (FrameProvider != null && FrameProvider.FirstFrame != null)
                {
                    return FrameProvider.FirstFrame;
                }
                else if (ThumbnailSource != null)
                {
                    return ThumbnailSource;
                }
                else
                {
                    return null;
                }
            }
        }

        public FrameSource LastFrame
        {
            get
            {
                // Same delegation as FirstFrame, but without the thumbnail fallback.
                var vevItem = CheckHasOneVisualNestItem();
                if (vevItem != null)
                {
                    return (vevItem as IVideoTrackItem).LastFrame;
                }
                else if (FrameProvider != null)
                {
                    return FrameProvider.LastFrame;
                }
                else
                {
                    return null;
                }
            }
        }

        public ObservableCollection<FrameSource> SerialFrames
        {
            get
            {
                var vevItem = CheckHasOneVisualNestItem();
                if (vevItem != null)
                {
                    return (vevItem as IVideoTrackItem).SerialFrames;
                }
                else if (FrameProvider != null)
                {
                    return FrameProvider.SerialFrames;
                }
                else
                {
                    return null;
                }
            }
        }

        public void LoadFirstFrame(int width, int height)
        {
            // Loads go to the single child when there is one, otherwise to the provider; with
            // neither, the call does nothing. Provider results arrive later through
            // OnFrameRetrieved.
            var vevItem = CheckHasOneVisualNestItem();
            if (vevItem != null)
            {
                (vevItem as IVideoTrackItem).LoadFirstFrame(width, height);
            }
            else if (FrameProvider != null)
            {
                FrameProvider.LoadFirstFrame(width, height);
            }
        }

        public BitmapFrame GrabThumbnailDirectly(int width, int height)
        {
            // Uses a fresh provider on each call rather than the cached one, so no FrameRetrieved
            // handler is attached to it.
            return new CompositeFrameProvider(this).GetThumbnailDirectly(width, height);
        }

        public void LoadLastFrame(int width, int height)
        {
            var vevItem = CheckHasOneVisualNestItem();
            if (vevItem != null)
            {
                (vevItem as IVideoTrackItem).LoadLastFrame(width, height);
            }
            else if (FrameProvider != null)
            {
                FrameProvider.LoadLastFrame(width, height);
            }

        }

        public void LoadSerialFrames(int width, int height, long start, long span, int count)
        {
            var vevItem = CheckHasOneVisualNestItem();
            if (vevItem != null)
            {
                (vevItem as IVideoTrackItem).LoadSerialFrames(width, height, start, span, count);
            }
            else if (FrameProvider != null)
            {
                FrameProvider.LoadSerialFrames(width, height, start, span, count);
            }
        }

        #endregion

        #region Frame provider event handler

        /// <summary>
        /// Handle the frame retrieved event.
        /// </summary>
        private void OnFrameRetrieved(object sender, FrameRetrievedEventArgs e)
        {
            // Maps each frame type to the matching property notification so bindings re-read
            // FirstFrame, LastFrame or SerialFrames; other types are ignored.
            switch (e.FrameType)
            {
                case FrameType.FirstFrame:
                    NotifyPropertyChanged("FirstFrame");
                    break;
                case FrameType.LastFrame:
                    NotifyPropertyChanged("LastFrame");
                    break;
                case FrameType.SerialFrames:
                    NotifyPropertyChanged("SerialFrames");
                    break;
            }
        }

        #endregion

        private void OnSpeedEffectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Speed changes are ignored without an undo history or during undo/redo, where the
            // ZoomRatio change recorded in undo is replayed instead.
            if (UndoHistory != null && !UndoHistory.IsInUndoRedo)
            {
                bool isSpeedEffectChanged = false;
                double zoomRatio = 1.0;
                ZoomRatioChangedType zoomRatioChangedType = ZoomRatioChangedType.Modify;

                PropertySet property = sender as PropertySet;
                // A PropertySet sender carries the speed as its first double property, and the
                // ratio is its inverse: speed 2.0 gives 0.5 and speed 0.5 gives 2.0. A speed near
                // zero is skipped.
                if (property != null && property.Properties != null)
                {
                    FXPropertyDouble doubleProperty = property.Properties[0] as FXPropertyDouble;
                    if (doubleProperty != null && !doubleProperty.Value.AreClose(0.0))
                    {
                        zoomRatio = 1.0 / doubleProperty.Value;
                        isSpeedEffectChanged = true;
                    }
                }
                else if (e.PropertyName == "IsVisible")
                {
                    // A visibility toggle on an effect adds or removes its speed. When shown, the
                    // ratio comes from the effect's speed and its property set is watched; when
                    // hidden, the watch is dropped and the ratio returns to 1.0.
                    EffectItem speedEffect = sender as EffectItem;
                    if (speedEffect != null && e.PropertyName == "IsVisible")
                    {
                        if (speedEffect.IsVisible)
                        {
                            zoomRatio = 1.0 / ZoomRatioHelper.GetEffectSpeedValue(speedEffect);
                            speedEffect.EffectProperty.PropertyChanged += OnSpeedEffectPropertyChanged;
                            zoomRatioChangedType = ZoomRatioChangedType.Add;
                        }
                        else
                        {
                            speedEffect.EffectProperty.PropertyChanged -= OnSpeedEffectPropertyChanged;
                            zoomRatioChangedType = ZoomRatioChangedType.RemoveNormally;
                        }
                        isSpeedEffectChanged = true;
                    }
                }

                if (isSpeedEffectChanged)
                {
                    UpdateZoomRatio(zoomRatioChangedType, zoomRatio);
                }
            }
        }

        private void NotifyZoomRatioChanged(ZoomRatioChangedEventArgs args)
        {
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot cause a null reference.
            EventHandler<ZoomRatioChangedEventArgs> handler = ZoomRatioChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void NotifyZoomRatioPreviewChanged(ZoomRatioChangedEventArgs args)
        {
            EventHandler<ZoomRatioChangedEventArgs> handler = ZoomRatioPreviewChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void UpdateZoomRatio(ZoomRatioChangedType type, double newZoomRatio)
        {
            // Needs a VideoTrack ancestor. The change runs between BeginUpdate and EndUpdate on
            // that track and on its audio track.
            VideoTrack visualTrack = FindParent<VideoTrack>();
            visualTrack.BeginUpdate();
            visualTrack.AudioTrack.BeginUpdate();

            double oldZoomRatio = ZoomRatio;
            long oldDuration = Duration;
            // Preview listeners see the old and new ratios and the old duration before anything
            // changes; the new duration exists only for the second event.
            NotifyZoomRatioPreviewChanged(new ZoomRatioChangedEventArgs
            {
                Type = type,
                OldZoomRatio = oldZoomRatio,
                NewZoomRatio = newZoomRatio,
                OldDuration = oldDuration
            });
            // Goes through the setter, which records undo and rescales offsets and markers.
            ZoomRatio = newZoomRatio;
            NotifyZoomRatioChanged(new ZoomRatioChangedEventArgs
            {
                Type = type,
                OldZoomRatio = oldZoomRatio,
                NewZoomRatio = newZoomRatio,
                OldDuration = oldDuration,
                NewDuration = Duration
            });

            visualTrack.EndUpdate();
            visualTrack.AudioTrack.EndUpdate();
        }

        /// <summary>
        /// Get the only nested item when the composite holds a single root track.
        /// </summary>
        /// <returns></returns>
        private VisualItem CheckHasOneVisualNestItem()
        {
            // Returns the first item of track 0 only when 0 is the map's single key; other items
            // on that track are not considered, and any other layout gives null.
            if (_nestedItemsMap != null && _nestedItemsMap.Count == 1 && _nestedItemsMap.Keys.Contains(0))
            {
                return _nestedItemsMap[0][0];
            }
            else
            {
                return null;
            }
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwarded only for FirstFrame; Add attaches this handler to the single root child.
            if (e.PropertyName == "FirstFrame")
            {
                NotifyPropertyChanged("FirstFrame");
            }

        }

        #region UndoRedo
        /// <summary>
        /// The undo-able change in a CompositeItem
        /// </summary>
        private class CollectionUndoUnit : IUndoUnit
        {
            private enum ChangeType
            {
                Add,
                Remove
            }

            private CollectionUndoUnit(ChangeType changeType, CompositeItem collection, int index, VisualItem item)
            {
                // Units are private and built only by the two factory methods below.
                if (collection == null || item == null)
                {
                    throw new ArgumentException("");
                }

                _changeType = changeType;
                _collection = collection;
                _index = index;
                _item = item;
            }

            public static void CollectionAdd(CompositeItem collection, int index, VisualItem item)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException("collection");
                }
                
                // No unit is recorded unless an undo command is in progress, so changes outside a
                // command cannot be undone.
                if (collection.UndoHistory == null || !collection.UndoHistory.IsStarted)
                {
                    return;
                }

                var unit = new CollectionUndoUnit(ChangeType.Add, collection, index, item);

                collection.UndoHistory.CurrentCommand.Add(unit);
            }

            public static void CollectionRemove(CompositeItem collection, int index, VisualItem item)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException("collection");
                }
                
                if (collection.UndoHistory == null || !collection.UndoHistory.IsStarted)
                {
                    return;
                }

                var unit = new CollectionUndoUnit(ChangeType.Remove, collection, index, item);
                List<VisualItem> itemList;
                // The item's index is captured before Remove changes the list; if the track is
                // missing it stays -1, and Undo then leaves the item at the end.
                if (collection._nestedItemsMap.TryGetValue(index, out itemList))
                {
                    unit._itemIndex = itemList.IndexOf(item);
                }
                collection.UndoHistory.CurrentCommand.Add(unit);
            }

            public void Undo()
            {
                switch (_changeType)
                {
                    // Undo of an Add removes the item; undo of a Remove re-adds it at the end of
                    // its track and then moves it to the saved index.
                    case ChangeType.Add:
                        if (_item != null && _collection != null)
                        {
                            _collection.Remove(_item);
                        }

                        break;
                    case ChangeType.Remove:
                        if (_item != null && _collection != null)
                        {
                            _collection.Add(_index, _item);
                            _collection.MoveNestedItemTo(_index, _item, _itemIndex);
                        }

                        break;
                }
            }

            public void Redo()
            {
                switch (_changeType)
                {
                    // Redo replays the original call, so a redone Add appends to the end of the
                    // track.
                    case ChangeType.Add:
                        if (_item != null && _collection != null)
                        {
                            _collection.Add(_index, _item);
                        }

                        break;
                    case ChangeType.Remove:
                        if (_item != null && _collection != null)
                        {
                            _collection.Remove(_item);
                        }

                        break;
                }
            }

            /// <summary>
            /// The change type
            /// </summary>
            private ChangeType _changeType;

            /// <summary>
            /// The collection object
            /// </summary>
            private CompositeItem _collection;

            /// <summary>
            /// The modified item
            /// </summary>
            private VisualItem _item;

            /// <summary>
            /// The index of the item to add or remove
            /// </summary>
            private int _index;

            /// <summary>
            /// The position of the removed item inside its track
            /// </summary>
            private int _itemIndex = -1;
        }

        #endregion

    }
}
