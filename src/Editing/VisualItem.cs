/*
 * Holds an item's placement on the timeline as long time values: start, duration, left and right
 * offsets into the media, native media length and total frame duration. It also holds name,
 * selection, grouping, asset id and clip markers. Most setters follow one pattern: return if the
 * value is unchanged, pass the old and new values to ObjectUndoUnit.SetProperty, store, then raise
 * PropertyChanged, plus DurationChanged for timing values. Trim and TrimEx run a virtual
 * implementation between OnPreTrim and OnPostTrim, which mute DurationChanged, fix up markers and
 * then raise one event. UpdateFrameRate rescales every timing value by the ratio of new to old
 * rate.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Movie.Interface;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    /// <summary>
    /// This is a base class of editing items in storyboard and timeline.
    /// </summary>
    public abstract class VisualItem : DataNode, IUndoableObject, ICloneable, IDisposable, IMovieItem
    {
        #region Constructor & Dispose

        /// <summary>
        /// Leaves the defaults in place: frame rate 29.97, zoom 1.0, zero times and no asset.
        /// </summary>
        protected VisualItem()
        {
        }

        /// <summary>
        /// Create an item with media asset. If not call <see cref="VisualItem.Dispose()"/>, garbage collection will handle the disposing.
        /// </summary>
        /// <param name="assetID"></param>
        /// <param name="startTime">The start time in timeline</param>
        /// <param name="duration">The duration in timeline</param>
        protected VisualItem(AssetId assetID, long startTime, long duration, double frameRate)
        {
            _assetID = assetID;

            _startTime = startTime;
            _frameRate = frameRate;
            // For a duration of zero or less, _duration stays 0 and the native and total durations
            // stay unset, because the Duration setter's clamp to 1 is bypassed. The two durations
            // are assigned through virtual property setters, so their notifications fire, and any
            // override runs before a derived constructor body.
            if (duration > 0)
            {
                _duration = duration;
                NativeMediaDuration = _duration;
                TotalFrameDuration = NativeMediaDuration;
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        protected VisualItem(VisualItem visualItem)
        {
            // The copy shares the source's AssetId reference. Selection, the black-edge flag and
            // the explicit thumbnail are not copied, and the ItemID initializer gives the copy a
            // new id.
            _assetID = visualItem.AssetID;

            // should we add ref here?
            _startTime = visualItem.StartTime;
            _duration = visualItem.Duration;
            _nativeMediaDuration = visualItem.NativeMediaDuration;
            _totalFrameDuration = visualItem.TotalFrameDuration;
            _name = visualItem.Name;
            _description = visualItem.Description;
            _leftOffset = visualItem.LeftOffset;
            _leftOffset1X = visualItem.LeftOffset1X;
            _rightOffset = visualItem.RightOffset;
            _rightOffset1X = visualItem.RightOffset1X;

            // The copy takes the source's history and Parent without being added anywhere, so it
            // resolves undo recording the same way the source does.
            UndoHistory = visualItem.UndoHistory;
            this.Parent = visualItem.Parent;
            _groupType = visualItem.GroupType;
            _groupID = visualItem.GroupID;
            _frameRate = visualItem.FrameRate;
            _zoomRatio = visualItem._zoomRatio;
            _originalAspectratio = visualItem.OriginalAR;

            // Reading ClipMarkerManager on the source creates an empty manager there if it had
            // none. The copy receives a clone only when markers exist; otherwise its own getter
            // creates one later.
            if (visualItem.ClipMarkerManager.ReadOnlyMarkers.Count > 0)
            {
                // copy markers
                _clipMarkerManager = (MarkerManager)visualItem.ClipMarkerManager.Clone();
            }
        }

        /// <summary>
        /// Dispose(bool) runs with true and then finalization is suppressed. Derived types release
        /// their resources by overriding Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Clone Functions

        public abstract object Clone();

        #endregion

        #region Properties

        public virtual string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // String comparison is by value, so assigning an equal string records nothing and
                // raises nothing.
                if (_name != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Name", _name, value);
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public virtual AssetType AssetType
        {
            get
            {
                // An item with no asset reports AssetType.None and never touches the asset.
                if (this.AssetID != null)
                {
                    return this.AssetID.Type;
                }
                else
                {
                    return AssetType.None;
                }
            }
        }

        public virtual FrameSource ThumbnailSource
        {
            get
            {
                // Preference order is an explicitly set image, then the media asset's thumbnail,
                // then the effect asset's thumbnail. Null is returned when none of these exists.
                if (null != _image)
                {
                    return _image;
                }
                else if (null != this.MediaAsset)
                {
                    return this.MediaAsset.ThumbnailSource;
                }
                else if (null != this.EffectAsset)
                {
                    return this.EffectAsset.ThumbnailSource;
                }
                else
                {
                    return null;
                }
            }

            // Records no undo unit and raises PropertyChanged even when the same image is assigned
            // again.
            internal set
            {
                _image = value;
                NotifyPropertyChanged("ThumbnailSource");
            }
        }

        public virtual bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (value != _isSelected)
                {
                    ObjectUndoUnit.SetProperty(this, "IsSelected", _isSelected, value);
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public virtual long StartTime
        {
            get
            {
                return _startTime;
            }

            set
            {
                // Negative values are reported through Trace.Assert and then clamped, so -5 is
                // stored as 0.
                if (value < 0)
                {
                    Trace.Assert(value >= 0, "Start time must be large than 0.");
                    value = 0;
                }

                if (_startTime != value)
                {
                    ObjectUndoUnit.SetProperty(this, "StartTime", _startTime, value);
                    _startTime = value;
                    NotifyPropertyChanged("StartTime");
                    // Moving the start also raises DurationChanged, whose arguments carry the
                    // current Duration.
                    NotifyDurationChanged(DurationChangedAction.Replace);
                }
            }
        }

        public virtual long Duration
        {
            get
            {
                return _duration;
            }

            set
            {
                // The stored duration is always at least 1: 0 or -3 becomes 1. The clamped value,
                // not the raw input, is what the undo unit records.
                long newDuration = value;
                if (value <= 0)
                {
                    newDuration = 1;
                }

                if (_duration != newDuration)
                {
                    ObjectUndoUnit.SetProperty(this, "Duration", _duration, newDuration);
                    _duration = newDuration;
                    NotifyPropertyChanged("Duration");
                    NotifyDurationChanged(DurationChangedAction.Replace);
                }
            }
        }

        public virtual long LeftOffset
        {
            get
            {
                return _leftOffset;
            }

            set
            {
                // Offsets are not clamped and may go negative. Only StartTime and Duration are
                // range-checked.
                if (_leftOffset != value)
                {
                    var oldOffset = _leftOffset;
                    ObjectUndoUnit.SetProperty(this, "LeftOffset", _leftOffset, value);
                    _leftOffset = value;
                    NotifyPropertyChanged("LeftOffset");
                    NotifyPropertyChanged("Duration");
                    NotifyDurationChanged(DurationChangedAction.Replace);
                }
            }
        }

        public virtual long LeftOffset1X
        {
            get
            {
                return _leftOffset1X;
            }

            // The 1X offsets record undo units but raise no change notifications.
            internal set
            {
                if (_leftOffset1X != value)
                {
                    ObjectUndoUnit.SetProperty(this, "LeftOffset1X", _leftOffset1X, value);
                    _leftOffset1X = value;
                }
            }
        }

        public virtual long RightOffset
        {
            get
            {
                return _rightOffset;
            }

            set
            {
                if (_rightOffset != value)
                {
                    ObjectUndoUnit.SetProperty(this, "RightOffset", _rightOffset, value);
                    _rightOffset = value;
                    NotifyPropertyChanged("RightOffset");
                    NotifyPropertyChanged("Duration");
                    NotifyDurationChanged(DurationChangedAction.Replace);
                }
            }
        }

        public virtual long RightOffset1X
        {
            get
            {
                return _rightOffset1X;
            }

            internal set
            {
                if (_rightOffset1X != value)
                {
                    ObjectUndoUnit.SetProperty(this, "RightOffset1X", _rightOffset1X, value);
                    _rightOffset1X = value;
                }
            }
        }

        public virtual string Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (_description != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Description", _description, value);
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public virtual double OriginalAR
        {
            get
            {
                return _originalAspectratio;
            }
            set
            {
                // There is no equality check, so every assignment records a unit and raises a
                // notification even when the ratio is unchanged.
                ObjectUndoUnit.SetProperty(this, "OriginalAR", _originalAspectratio, value);
                _originalAspectratio = value;
                NotifyPropertyChanged("OriginalAR");
            }
        }

        public virtual double FrameRate
        {
            get
            {
                return _frameRate;
            }

            internal set
            {
                // Ignores rates that are not positive or that DoubleUtilities.AreMoreClose treats
                // as equal to the current rate. UpdateFrameRate repeats this check because derived
                // types can call it directly.
                if (value > 0.0 &&
                    !DoubleUtilities.AreMoreClose(_frameRate, value))
                {
                    UpdateFrameRate(value);
                }
            }
        }

        public virtual long NativeMediaDuration
        {
            get
            {
                return _nativeMediaDuration;
            }

            // Raises a Duration notification instead of one named after this property, so
            // listeners of Duration refresh when the media length changes.
            internal set
            {
                if (_nativeMediaDuration != value)
                {
                    ObjectUndoUnit.SetProperty(this, "NativeMediaDuration", _nativeMediaDuration, value);
                    _nativeMediaDuration = value;
                    NotifyPropertyChanged("Duration");
                    NotifyDurationChanged(DurationChangedAction.Replace);
                }
            }
        }

        public virtual long TotalFrameDuration
        {
            get
            {
                return _totalFrameDuration;
            }

            // This public setter records no undo unit, unlike the other timing setters.
            set
            {
                if (_totalFrameDuration != value)
                {
                    _totalFrameDuration = value;
                    NotifyPropertyChanged("Duration");
                    NotifyDurationChanged(DurationChangedAction.Replace);
                }
            }
        }

        protected bool IsFrameRateChanging
        {
            get
            {
                return _isFrameRateChanging;
            }
            set
            {
                _isFrameRateChanging = value;
            }
        }

        public event DurationChangedEventHandler DurationChanged;

        /// <summary>
        /// The manager is created on first read and takes the history current at that moment. A
        /// manager assigned through the setter, or cloned in the copy constructor, keeps whatever
        /// history it already had.
        /// </summary>
        public MarkerManager ClipMarkerManager
        {
            get
            {
                if (_clipMarkerManager == null)
                {
                    _clipMarkerManager = new MarkerManager();
                    _clipMarkerManager.UndoHistory = this.UndoHistory;
                }

                return _clipMarkerManager;
            }

            set
            {
                _clipMarkerManager = value;
            }
        }

        public ItemGroupType GroupType
        {
            get
            {
                return _groupType;
            }
            set
            {
                if (this._groupType != value)
                {
                    ObjectUndoUnit.SetProperty(this, "GroupType", _groupType, value);
                    this._groupType = value;
                    this.NotifyPropertyChanged("GroupType");
                }
            }
        }

        public bool IsRidBlackEdge
        {
            get
            {
                return _isRidBlackEdge;
            }
            set
            {
                if (_isRidBlackEdge != value)
                {
                    ObjectUndoUnit.SetProperty(this, "IsRidBlackEdge", _isRidBlackEdge, value);
                    _isRidBlackEdge = value;
                    NotifyPropertyChanged("IsRidBlackEdge");
                }
            }
        }

        public Guid GroupID
        {
            get
            {
                return _groupID;
            }

            // There is no change check, so assigning the same Guid still records a unit and
            // notifies.
            set
            {
                ObjectUndoUnit.SetProperty(this, "GroupID", _groupID, value);
                _groupID = value;
                NotifyPropertyChanged("GroupID");
            }
        }

        /// <summary>
        /// Each instance, including one made by the copy constructor, gets a fresh ItemId.
        /// </summary>
        ItemId _itemID = ItemId.NewID();
        public virtual ItemId ItemID
        {
            get
            {
                return _itemID;
            }
        }

        public virtual ItemType ItemType
        {
            get
            {
                return ItemType.VisualItem;
            }
        }

        public AssetId AssetID
        {
            get
            {
                return _assetID;
            }

            internal set
            {
                _assetID = value;
            }
        }

        /// <summary>
        /// The MediaAsset is immutable through the life of the item. It is
        /// assigned at construction and never changes.
        /// </summary>
        internal IMediaAsset MediaAsset
        {
            get
            {
                if (this.AssetID != null)
                {
                    return this.AssetID.MediaAsset;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The EffectAsset is immutable through the life of the item. It is
        /// assigned at construction and never changes.
        /// </summary>
        internal IEffectAsset EffectAsset
        {
            get
            {
                if (this.AssetID != null)
                {
                    return this.AssetID.EffectAsset;
                }
                else
                {
                    return null;
                }
            }
        }

        protected double _frameRate = 29.97;
        protected double _zoomRatio = 1.0;

        /// <summary>
        /// Internal, with no undo unit and no notification. Clip markers are not rescaled here;
        /// ZoomClipMarkers does that separately.
        /// </summary>
        public virtual double ZoomRatio
        {
            get
            {
                return _zoomRatio;
            }
            internal set
            {
                _zoomRatio = value;
            }
        }

        public bool IsZoomed
        {
            get
            {
                // Double.Epsilon is the smallest positive double, so this is effectively an exact
                // comparison with 1.0. Exactly 1.0 gives false, while 1.0000001 gives true.
                return Math.Abs(ZoomRatio - 1.0) > Double.Epsilon;
            }
        }

        protected bool _isZoomRatioChanging = false;

        #endregion

        #region Public functions

        /// <summary>
        /// 设定开始时间，use this function when we want to change item's start time
        /// otherwise use the StartTime property
        /// </summary>
        public void SetNewStartTime(long startTime)
        {
            // Uses the same clamp and undo recording as the StartTime setter, but raises no
            // DurationChanged.
            if (startTime < 0)
            {
                Trace.Assert(startTime >= 0, "Start time must be large than 0.");
                startTime = 0;
            }

            if (_startTime != startTime)
            {
                ObjectUndoUnit.SetProperty(this, "StartTime", _startTime, startTime);
                _startTime = startTime;
                NotifyPropertyChanged("StartTime");
            }
        }

        /// <summary>
        /// When a placeholder offset is given, it is set on the item only while OnPostTrim runs and
        /// is reset to 0 right after. This code treats the item as a SourceItem in that case.
        /// </summary>
        public void Trim(bool leftTrim, long offset, bool isOverwrite = false, long templatePlaceHolderOffset = 0)
        {
            OnPreTrim(leftTrim, offset, isOverwrite);
            TrimImpl(leftTrim, offset);
            if (templatePlaceHolderOffset > 0)
            {
                (this as SourceItem).PlaceholderOffset = templatePlaceHolderOffset;
                OnPostTrim(leftTrim, offset);
                (this as SourceItem).PlaceholderOffset = 0;
            }
            else
            {
                OnPostTrim(leftTrim, offset);
            }
        }

        /// <summary>
        /// Same pre and post hooks as Trim, but TrimImplEx leaves StartTime in place on a left
        /// trim.
        /// </summary>
        public void TrimEx(bool leftTrim, long offset, bool isOverwrite = false)
        {
            OnPreTrim(leftTrim, offset, isOverwrite);
            TrimImplEx(leftTrim, offset);
            OnPostTrim(leftTrim, offset);
        }

        /// <summary>
        /// Change the left offset and right offset value.(StartTime,Duration will not be changed.)
        /// If you use TrimEx() to tirm video item,you may need to use this function to 'Rebuild'
        /// the video item so that your Trim can be effective.
        /// </summary>
        public void Slip(long offset)
        {
            // Have noticed that set the startTime scale will cause Duration property is changed in some magic ways
            // So use StarttTime to change the scale data and suppress this event while this is happen.
            _disableNotify = true;
            // Unlike Trim, no DurationChanged is raised once muting ends. PropertyChanged events
            // from the offset setters still go out during the slip.
            SlipImpl(offset);
            _disableNotify = false;
        }

        #endregion

        #region Protected & Helper functions
        /// <summary>
        /// Example, left trim by 10: StartTime 100→110 and LeftOffset 0→10. A right trim by 10
        /// takes RightOffset 0→-10. _duration is not touched here.
        /// </summary>
        protected virtual void TrimImpl(bool leftTrim, long offset)
        {
            if (leftTrim)
            {
                StartTime = StartTime + offset;
                LeftOffset = LeftOffset + offset;
            }
            else
            {
                RightOffset = RightOffset - offset;
            }
        }

        protected virtual void TrimImplEx(bool leftTrim, long offset)
        {
            if (leftTrim)
            {
                LeftOffset = LeftOffset + offset;
            }
            else
            {
                RightOffset = RightOffset - offset;
            }
        }

        protected virtual void SlipImpl(long offset)
        {
            // Both branches apply the same arithmetic and differ only in which offset changes
            // first, so LeftOffset + RightOffset stays constant. Example, offset 5: LeftOffset
            // 20→15 and RightOffset 10→15.
            if (offset < 0)
            {
                RightOffset = RightOffset + offset;
                LeftOffset = LeftOffset - offset;
            }
            else
            {
                LeftOffset = LeftOffset - offset;
                RightOffset = RightOffset + offset;
            }
        }

        /// <summary>
        /// Example, from 25 to 50 with StartTime 100, Duration 50, offsets 10 and 5: ratio is 2,
        /// endtime is round(150 × 2) = 300, StartTime becomes 200, offsets become 20 and 10.
        /// TotalFrameDuration is then 300 − 200 + 20 + 10 = 130, and NativeMediaDuration is 130 /
        /// ZoomRatio, truncated toward zero. The end is computed before StartTime is rescaled, and
        /// an end that collapses onto the start is pushed to start + 1.
        /// </summary>
        protected virtual void UpdateFrameRate(double frameRate)
        {
            if (frameRate > 0.0 &&
                    !DoubleUtilities.AreMoreClose(_frameRate, frameRate))
            {
                // keeping both frame rates, will recalculate all start time, durations, lfet and right offset
                double ratio = frameRate / _frameRate;
                // The rate is stored directly, without an undo unit, while the rescaled times and
                // offsets below each record their own units.
                _frameRate = frameRate;
                long endtime = (long)Math.Round((StartTime + Duration) * ratio);
                StartTime = (long)Math.Round(StartTime * ratio);
                if (endtime - StartTime <= 0)
                    endtime = StartTime + 1;
                LeftOffset = (long)Math.Round(LeftOffset * ratio);
                RightOffset = (long)Math.Round(RightOffset * ratio);

                //Recalculate totalFrameduraton
                TotalFrameDuration = endtime - StartTime + LeftOffset + RightOffset;
                NativeMediaDuration = (long)(TotalFrameDuration / this.ZoomRatio);
            }
        }

        /// <summary>
        /// Raises only when there are subscribers and notifications are not muted. The arguments
        /// always carry 0 and the current Duration.
        /// </summary>
        protected void NotifyDurationChanged(DurationChangedAction action)
        {
            if (DurationChanged != null && _disableNotify == false)
            {
                var arg = new DurationChangedEventArgs(action, 0, this.Duration);
                this.DurationChanged(this, arg);
            }
        }

        /// <summary>
        /// Releases nothing at this level; it only marks the item as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
            }

            _disposed = true;
        }

        /// <summary>
        /// An override that does not call this base method leaves DurationChanged live while the
        /// trim is in progress.
        /// </summary>
        protected virtual void OnPreTrim(bool isLeftTrim, long offset, bool isOverwrite = false)
        {
            _disableNotify = true;
        }

        /// <summary>
        /// Markers are trimmed against the post-trim Duration. Notifications are then unmuted and
        /// one Replace event is raised for the whole trim.
        /// </summary>
        protected virtual void OnPostTrim(bool isLeftTrim, long offset)
        {
            if (_clipMarkerManager != null)
            {
                _clipMarkerManager.TrimMarkers(isLeftTrim, offset, this.Duration);
            }

            _disableNotify = false;
            NotifyDurationChanged(DurationChangedAction.Replace);
        }

        /// <summary>
        /// Does nothing if the marker manager has never been created.
        /// </summary>
        protected void ZoomClipMarkers(double zoomRatio)
        {
            if (_clipMarkerManager != null)
            {
                _clipMarkerManager.ZoomMarkers(zoomRatio, this.Duration);
            }
        }

        /// <summary>
        /// Does nothing at this level. ResetAssetID calls it with false for the old asset and true
        /// for the new one.
        /// </summary>
        internal virtual void UpdateAssetReference(bool increase)
        {
        }
        #endregion

        #region VisualItem private members

        string _name;

        // support FrameSource for thumbnails
        FrameSource _image;

        bool _isSelected;
        protected long _startTime;
        protected long _duration;
        long _nativeMediaDuration;
        long _totalFrameDuration;
        string _description;
        bool _disposed;
        protected long _leftOffset;
        protected long _rightOffset;
        bool _disableNotify;
        bool _isRidBlackEdge;

        ItemGroupType _groupType;
        Guid _groupID;
        AssetId _assetID;
        double _originalAspectratio;
        bool _isFrameRateChanging = false;

        /// <summary>
        /// Keep the current offset.
        /// </summary>
        protected long _leftOffset1X;
        protected long _rightOffset1X;

        private MarkerManager _clipMarkerManager;

        #endregion

        /// <summary>
        /// The order matters: the reference on the old asset is dropped before the swap and taken
        /// on the new one after it. MediaAsset and EffectAsset read through AssetID, so they follow
        /// the new asset.
        /// </summary>
        public virtual void ResetAssetID(AssetId assetID)
        {
            UpdateAssetReference(false); // remove reference of current reference

            this._assetID = assetID; // reset to the other

            UpdateAssetReference(true); // add reference for new one
        }

        #region Undo History

        /// <summary>
        /// A backup variable so that we could reuse the history if reset.
        /// </summary>
        WeakReference _undoHistory;
        /// <summary>
        /// Get or set the undo history container.
        /// </summary>
        public History UndoHistory
        {
            // Returns null when no history was ever set, when null was assigned, or when the
            // history has been collected, because the reference is weak.
            get
            {
                if (_undoHistory != null && _undoHistory.IsAlive)
                {
                    return _undoHistory.Target as History;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                _undoHistory = new WeakReference(value);
            }
        }
        #endregion

        #region ICloneable Member
        #endregion

        #region IMovieItem Members

        /// <summary>
        /// The explicit interface members forward to the virtual properties, so derived overrides
        /// are what IMovieItem callers see.
        /// </summary>
        ItemId IMovieItem.ItemID
        {
            get { return ItemID; }
        }

        ItemType IMovieItem.ItemType
        {
            get { return ItemType; }
        }

        object IMovieItem.GetVirtualItem
        {
            // The item itself serves as the virtual item.
            get { return this; }
        }

        #endregion
    }
}
