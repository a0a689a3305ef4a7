/*
 * Models a scene asset placed on a video track. Its length is worked out from the media duration
 * (or the zoom-scaled frame duration) minus the left and right trims. Its zoom ratio follows a
 * fast/slow-motion speed effect in its effect collections, and its trims are also kept at 1x so
 * they can be rescaled when the zoom changes. Thumbnails come from a FixedFrameProvider that is
 * built from the thumbnail path, with a single fallback lookup if no path is set. The NEE scene
 * content is built lazily from NeeGuid and the embedded effect.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using SelleVan.Assets;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Movie.Interface;
using SelleVan.Utilities.UndoRedo;
using SelleVan.Editing.Internal;

namespace SelleVan.Editing
{
    /// <summary>
    /// The SceneItem is the item for SceneAsset.
    /// </summary>
    public class SceneItem : SourceItem, IVideoTrackItem, IStretchableItem
    {
        /// <summary>
        /// Created either by the ThumbnailFile setter or lazily by the FrameProvider getter, and
        /// subscribed to OnFrameRetrieved each time it is created.
        /// </summary>
        private FrameProvider _frameProvider;

        private NEE.INeSceneContent _neSceneContent;

        private string _thumbnailFile;
        /// <summary>
        /// Set before SceneThumbnailFallback.Resolve runs, so the fallback is asked at most once
        /// per instance, even when it finds nothing.
        /// </summary>
        private bool _thumbnailFallbackTried;

        #region inherited
        /// <inheritdoc />
        public override string Name
        {
            get
            {
                // An unnamed item shows the name of its EffectAsset instead; an empty string
                // counts as unnamed.
                if (string.IsNullOrEmpty(base.Name))
                {
                    return EffectAsset.Name;
                }
                else
                {
                    return base.Name;
                }
            }
            set
            {
                base.Name = value;
            }
        }

        /// <inheritdoc />
        public override ItemType ItemType
        {
            get { return ItemType.SceneItem; }
        }

        /// <inheritdoc />
        public override AssetType AssetType
        {
            get { return AssetType.Scene; }
        }

        private Guid _neeGuid = Guid.Empty;

        /// <summary>
        /// Gets or sets the Guid attribute instance of NEE internal.
        /// </summary>
        public Guid NeeGuid
        {
            get
            {
                // Copied from EffectAsset on first use and cached once it is non-empty; while
                // EffectAsset is null the value stays empty and is looked up again on the next
                // get.
                if (_neeGuid.Equals(Guid.Empty) && EffectAsset != null)
                {
                    _neeGuid = EffectAsset.NeeGuid;
                }
                return _neeGuid;
            }
            internal set { _neeGuid = value; }
        }

        /// <summary>
        /// Gets the duration of this item.
        /// </summary>
        public override long Duration
        {
            get
            {
                long duration;
                // Example: NativeMediaDuration 100 with offsets 10 and 20 gives 70; when zoomed
                // with TotalFrameDuration 200 it gives 170. The result is clamped to at least 1,
                // so trimming everything away still leaves a length of 1.
                if (!IsZoomed)
                {
                    duration = NativeMediaDuration - LeftOffset - RightOffset;
                }
                else
                {
                    duration = TotalFrameDuration - LeftOffset - RightOffset;
                }

                if (duration < 1)
                {
                    return 1;
                }

                return duration;
            }
            set
            {
                // Duration is always derived, so the setter always throws; change LeftOffset or
                // RightOffset instead.
                throw new InvalidOperationException("Setting the offset to change the duration of SceneItem");
            }
        }

        private FrameProvider FrameProvider
        {
            get
            {
                // The fallback is only tried when there is neither a provider nor a thumbnail
                // path.
                if (_frameProvider == null && string.IsNullOrEmpty(_thumbnailFile) && !_thumbnailFallbackTried)
                {
                    _thumbnailFallbackTried = true;
                    string path = SceneThumbnailFallback.Resolve(this);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Goes through the ThumbnailFile setter, which builds and subscribes the
                        // provider, so the check below then finds it non-null.
                        ThumbnailFile = path;
                    }
                }
                if (_frameProvider == null && !string.IsNullOrEmpty(ThumbnailFile))
                {
                    // The same thumbnail Uri is passed for both Uri arguments.
                    _frameProvider = new FixedFrameProvider(this, new Uri(ThumbnailFile), new Uri(ThumbnailFile));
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
                _thumbnailFile = value;
                // A null or empty value only clears the stored path; the existing ThumbnailSource
                // and provider are left as they were.
                if (!string.IsNullOrEmpty(_thumbnailFile))
                {
                    base.ThumbnailSource = new FrameSource(value);

                    if (_frameProvider != null)
                    {
                        // The old provider is unsubscribed before it is replaced, so it no longer
                        // raises frame property changes on this item.
                        _frameProvider.FrameRetrieved -= OnFrameRetrieved;
                    }
                    _frameProvider = new FixedFrameProvider(this, new Uri(ThumbnailFile), new Uri(ThumbnailFile));
                    _frameProvider.FrameRetrieved += OnFrameRetrieved;
                }
            }
        }

        /// <summary>
        /// Scene content of NEE
        /// </summary>
        internal NEE.INeSceneContent NeSceneContentCOM
        {
            get
            {
                // Built only when first read with a non-empty NeeGuid; otherwise null is returned
                // and creation is tried again on the next read.
                if (_neSceneContent == null)
                {
                    if (NeeGuid != Guid.Empty)
                    {
                        _neSceneContent = new NEE.NeSceneContentClass();
                        // Guid.ToString() gives the hyphenated form without braces, so the braces
                        // are added here.
                        _neSceneContent.SceneTemplate = "{" + NeeGuid.ToString() + "}";
                        // The embedded effect's GUID and property config are copied only when the
                        // content is created; later changes to EmbedEffect are not pushed into the
                        // cached object.
                        if (EmbedEffect != null)
                        {
                            _neSceneContent.EmbeddedAssetsEffectGUID = EmbedEffect.NeeGuid;
                            _neSceneContent.EmbeddedAssetsEffectPropertyConfig.CopyFrom(EmbedEffect.FXPropertyConfig);
                        }
                    }
                }

                return _neSceneContent;
            }
            set
            {
                _neSceneContent = value;
                // we need to update the property in embedded effect, according the
                // data inside the NeSceneContent.
                // (if we don't update the properties, we will get default properties)
                if (value != null)
                {
                    // Assigning content rebuilds EmbedEffect from the content's embedded effect
                    // GUID, spanning the item's current StartTime and Duration, and loads its
                    // keyframes from the content's property config. Without this the effect would
                    // have default properties. If no asset id is found, EmbedEffect keeps its
                    // previous value.
                    var assetid = LibraryHelper.GetEffectAssetId(value.EmbeddedAssetsEffectGUID, -1);
                    if (assetid != null)
                    {
                        EmbedEffect = new EffectItem(assetid, value.EmbeddedAssetsEffectGUID, StartTime, Duration, FrameRate);
                        EmbedEffect.KeyFrameSet.LoadFromNee(value.EmbeddedAssetsEffectPropertyConfig);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the embedded effect item.
        /// </summary>
        internal EffectItem EmbedEffect { get; set; }

        /// <summary>
        /// Gets or sets the left offset.
        /// </summary>
        public override long LeftOffset
        {
            get { return base.LeftOffset; }
            set
            {
                // Negative offsets are rejected; assigning the current value does nothing.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("LeftOffset", "The left offset is less than zero!");
                }
                if (_leftOffset != value)
                {
                    base.LeftOffset = value;
                    // LeftOffset1X keeps the trim at zoom 1 so a later zoom change can rescale it.
                    // It is not updated during undo/redo, or while the ZoomRatio setter rescales
                    // offsets, so the 1x baseline is not overwritten. Example: offset 31 at ratio
                    // 2 gives Ceiling(15.5) = 16.
                    if (UndoHistory != null && !UndoHistory.IsInUndoRedo)
                    {
                        if (!_isZoomRatioChanging)
                        {
                            LeftOffset1X = (long)Math.Ceiling(_leftOffset / _zoomRatio);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the right offset.
        /// </summary>
        public override long RightOffset
        {
            get { return base.RightOffset; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("RightOffset", "The right offset is less than zero!");
                }
                if (_rightOffset != value)
                {
                    base.RightOffset = value;
                    // Same 1x bookkeeping as LeftOffset. For example, offset 9 at ratio 0.5 stores
                    // RightOffset1X = 18.
                    if (UndoHistory != null && !UndoHistory.IsInUndoRedo)
                    {
                        if (!_isZoomRatioChanging)
                        {
                            RightOffset1X = (long)Math.Ceiling(_rightOffset / _zoomRatio);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the zoom ratio.
        /// </summary>
        public override double ZoomRatio
        {
            get { return base.ZoomRatio; }
            internal set
            {
                // Exact comparison; assigning the same ratio raises no undo entry or events.
                if (_zoomRatio != value)
                {
                    // While this flag is set, the offset setters leave LeftOffset1X and
                    // RightOffset1X untouched, so the rescaling below keeps the 1x baselines
                    // intact.
                    _isZoomRatioChanging = true;
                    // The undo unit records the old and new ratio before any state changes.
                    ObjectUndoUnit.SetProperty(this, "ZoomRatio", this._zoomRatio, value);

                    // Every basic and custom effect follows the item's ratio.
                    foreach (var effect in BasicEffects)
                    {
                        effect.ZoomRatio = value;
                    }
                    foreach (var effect in CustomEffects)
                    {
                        effect.ZoomRatio = value;
                    }
                    _zoomRatio = value;
                    // Truncated product; for example 100 native frames at ratio 1.5 give 150.
                    // Duration uses this value when IsZoomed is true.
                    this.TotalFrameDuration = (long)(this.NativeMediaDuration * _zoomRatio);
                    if (UndoHistory != null && !UndoHistory.IsInUndoRedo)
                    {
                        // The trims are rebuilt from the 1x baselines and rounded up. For example,
                        // LeftOffset1X 16 at ratio 0.5 gives 8; RightOffset1X 5 at ratio 1.5 gives
                        // Ceiling(7.5) = 8.
                        var newOffset = (long)Math.Ceiling(_leftOffset1X * _zoomRatio);
                        if (_leftOffset != newOffset)
                        {
                            LeftOffset = newOffset;
                        }
                        newOffset = (long)Math.Ceiling(_rightOffset1X * _zoomRatio);
                        if (_rightOffset != newOffset)
                        {
                            RightOffset = newOffset;
                        }
                    }
                    // The notifications fire only after the ratio, frame duration and offsets are
                    // all updated.
                    NotifyPropertyChanged("ZoomRatio");
                    NotifyPropertyChanged("Duration");
                    this.NotifyDurationChanged(DurationChangedAction.Zoom);
                    _isZoomRatioChanging = false;
                }
            }
        }
        #endregion

        #region construction
        /// <summary>
        /// Sets only the parent and the frame rate; the remaining state starts at its defaults.
        /// </summary>
        internal SceneItem(DataNode parent, double frameRate)
        {
            Parent = parent;
            this._frameRate = frameRate;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneItem"/> class from a SceneItem.
        /// </summary>
        /// <param name="sceneItem">The scene item.</param>
        protected SceneItem(SceneItem sceneItem)
            : base(sceneItem)
        {
            // Uses the setter, so the clone builds and subscribes its own frame provider for the
            // same path.
            ThumbnailFile = sceneItem.ThumbnailFile;
        }
        #endregion

        #region Operation

        /// <summary>
        /// Copies the instance.
        /// </summary>
        public override object Clone()
        {
            return new SceneItem(this);
        }
        #endregion

        #region override
        /// <inheritdoc />
        protected override void OnEffectItemCollectionChanged(
            EffectItem newItem, EffectItem oldItem, EffectItemCollectionChangedType type)
        {
            switch (type)
            {
                case EffectItemCollectionChangedType.Add:
                    // ZoomRatioHelper receives the speed handler and the UpdateZoomRatio callback,
                    // so adding, removing or replacing a speed effect drives the item's zoom. The
                    // base handler runs after this.
                    ZoomRatioHelper.AddSpeedEffect(
                        newItem, ZoomRatio, new PropertyChangedEventHandler(OnSpeedEffectPropertyChanged), UpdateZoomRatio);
                    break;
                case EffectItemCollectionChangedType.Remove:
                    ZoomRatioHelper.RemoveSpeedEffect(
                        oldItem, new PropertyChangedEventHandler(OnSpeedEffectPropertyChanged), UpdateZoomRatio);
                    break;
                case EffectItemCollectionChangedType.Replace:
                    ZoomRatioHelper.ReplaceSpeedEffect(
                        newItem, oldItem, ZoomRatio, new PropertyChangedEventHandler(OnSpeedEffectPropertyChanged), UpdateZoomRatio);
                    break;
            }
            base.OnEffectItemCollectionChanged(newItem, oldItem, type);
        }

        /// <inheritdoc />
        public override void RemoveAllCustomEffects()
        {
            // Only the first fast/slow-motion custom effect is handled. Its handlers are detached
            // and, if it is visible, its ratio and the item's zoom are reset to 1 before the base
            // class removes the effects. A hidden one keeps its ratio.
            var speedEffect = CustomEffects.FirstOrDefault(item => EffectGuids.IsFastSlowMotion(item.NeeGuid));
            if (speedEffect != null)
            {
                speedEffect.PropertyChanged -= OnSpeedEffectPropertyChanged;
                if (speedEffect.IsVisible)
                {
                    speedEffect.EffectProperty.PropertyChanged -= OnSpeedEffectPropertyChanged;
                    speedEffect.ZoomRatio = 1;
                    UpdateZoomRatio(ZoomRatioChangedType.RemoveNormally, 1);
                }
            }
            base.RemoveAllCustomEffects();
        }
        #endregion

        #region Frames

        /// <summary>
        /// Gets the first frame.
        /// </summary>
        public FrameSource FirstFrame
        {
            // The frame properties return null when no provider could be built, that is, when
            // there is no thumbnail path and the fallback found none.
            get { return FrameProvider == null ? null : FrameProvider.FirstFrame; }
        }

        /// <summary>
        /// Gets the last frame.
        /// </summary>
        public FrameSource LastFrame
        {
            get { return FrameProvider == null ? null : FrameProvider.LastFrame; }
        }

        /// <summary>
        /// Gets the serial of frames.
        /// </summary>
        public ObservableCollection<FrameSource> SerialFrames
        {
            get { return FrameProvider == null ? null : FrameProvider.SerialFrames; }
        }

        /// <summary>
        /// Loads the first frame.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void LoadFirstFrame(int width, int height)
        {
            // The load methods do nothing without a provider. Loaded frames are reported through
            // FrameRetrieved, which OnFrameRetrieved turns into property change notifications.
            if (FrameProvider != null)
            {
                FrameProvider.LoadFirstFrame(width, height);
            }
        }

        /// <summary>
        /// Loads the last frame.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void LoadLastFrame(int width, int height)
        {
            if (FrameProvider != null)
            {
                FrameProvider.LoadLastFrame(width, height);
            }
        }

        /// <summary>
        /// Loads the serial frames.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="start">The start.</param>
        /// <param name="span">The span.</param>
        /// <param name="count">The count.</param>
        public void LoadSerialFrames(int width, int height, long start, long span, int count)
        {
            if (FrameProvider != null)
            {
                FrameProvider.LoadSerialFrames(width, height, start, span, count);
            }
        }

        private void OnFrameRetrieved(object sender, FrameRetrievedEventArgs e)
        {
            // Each frame type maps to a change of the matching property; any other type is
            // ignored.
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

        /// <summary>
        /// Occurs when zoom ratio changed.
        /// </summary>
        public event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioChanged;

        /// <summary>
        /// Occurs when zoom ratio is changing through accumulative operation.
        /// (in such a case, we may change the zoom ratio for a thousand times in the middle
        /// we need to provide this, so that let our user know the real result we're about)
        /// </summary>
        public event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioPreviewChanged;

        #region implement IStretchableItem, to display scene item clearly

        /// <summary>
        /// Gets the current ZoomRatio.
        /// </summary>
        double IStretchableItem.ZoomRatio
        {
            // The interface sees the same ratio, read-only.
            get { return this.ZoomRatio; }
        }

        #endregion

        #region private
        private void OnSpeedEffectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Speed changes are ignored during undo/redo and when the item has no undo history.
            if (UndoHistory != null && !UndoHistory.IsInUndoRedo)
            {
                var canUpdate = false;
                double newZoomRatio = 1;
                ZoomRatioChangedType changedType = ZoomRatioChangedType.Modify;

                // When the sender is the speed effect's property set, its first property is the
                // speed and the ratio is its inverse. For example, speed 2.0 gives ratio 0.5. A
                // speed close to zero is ignored.
                var itemSet = sender as PropertySet;
                if (itemSet != null && itemSet.Properties != null)
                {
                    var fxProperty = itemSet.Properties[0] as FXPropertyDouble;
                    if (fxProperty != null && !DoubleUtilities.AreClose(fxProperty.Value, 0))
                    {
                        newZoomRatio = 1 / fxProperty.Value;
                        canUpdate = true;
                    }
                }
                else if (e.PropertyName == "IsVisible")
                {
                    // When the effect's visibility changes, showing it subscribes to its property
                    // set and takes the ratio from its speed; hiding it unsubscribes and returns
                    // the ratio to 1.
                    var effectItem = sender as EffectItem;
                    if (effectItem != null && e.PropertyName == "IsVisible")
                    {
                        if (effectItem.IsVisible)
                        {
                            newZoomRatio = 1 / ZoomRatioHelper.GetEffectSpeedValue(effectItem);
                            effectItem.EffectProperty.PropertyChanged += OnSpeedEffectPropertyChanged;
                            changedType = ZoomRatioChangedType.Add;
                        }
                        else
                        {
                            effectItem.EffectProperty.PropertyChanged -= OnSpeedEffectPropertyChanged;
                            changedType = ZoomRatioChangedType.RemoveNormally;
                        }

                        canUpdate = true;
                    }
                }

                if (canUpdate)
                {
                    UpdateZoomRatio(changedType, newZoomRatio);
                }
            }
        }

        private void NotifyZoomRatioChanged(ZoomRatioChangedEventArgs args)
        {
            EventHandler<ZoomRatioChangedEventArgs> handler = ZoomRatioChanged;
            if (handler != null) handler(this, args);
        }

        private void NotifyZoomRatioPreviewChanged(ZoomRatioChangedEventArgs args)
        {
            EventHandler<ZoomRatioChangedEventArgs> handler = ZoomRatioPreviewChanged;
            if (handler != null) handler(this, args);
        }

        private void UpdateZoomRatio(ZoomRatioChangedType type, double newZoomRatio)
        {
            // The item must have a VideoTrack ancestor. The batch covers both that track and its
            // AudioTrack, so the ripple from the new duration is applied as one update.
            var parent = FindParent<VideoTrack>();
            parent.BeginUpdate();
            parent.AudioTrack.BeginUpdate();

            // The old values are captured first. The preview event has no NewDuration because the
            // ratio has not been applied yet.
            var oldRatio = ZoomRatio;
            var oldDuration = Duration;
            NotifyZoomRatioPreviewChanged(new ZoomRatioChangedEventArgs
            {
                Type = type,
                OldZoomRatio = oldRatio,
                NewZoomRatio = newZoomRatio,
                OldDuration = oldDuration
            });

            // The setter records the undo unit, updates the effects, rescales the offsets and
            // raises the duration notifications.
            ZoomRatio = newZoomRatio;

            NotifyZoomRatioChanged(new ZoomRatioChangedEventArgs
            {
                Type = type,
                OldZoomRatio = oldRatio,
                NewZoomRatio = newZoomRatio,
                OldDuration = oldDuration,
                NewDuration = Duration
            });

            // Closes the batch that was opened above, on both tracks.
            parent.EndUpdate();
            parent.AudioTrack.EndUpdate();
        }
        #endregion
    }
}
