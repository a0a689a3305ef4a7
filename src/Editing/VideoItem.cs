/*
 * Represents one clip on a video track. Its trimmed length is the media's native frame count minus
 * the left and right offsets, kept at least one frame. Offset changes record normal-speed copies
 * of the offsets and re-cut any motion-tracker project file to the trimmed range, with
 * OriginalMTPath holding the untrimmed project each cut starts from. Speed effects are hooked as
 * they are added, removed or toggled, and each speed change flows through UpdateZoomRatio, which
 * batches updates on the parent VideoTrack and its AudioTrack. Thumbnails come from a lazily
 * chosen frame provider whose retrieval events become property-change notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using System.Windows.Media.Effects;
using SelleVan.Common;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using SelleVan.Movie.Interface;
using SelleVan.Editing.Internal;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    public class VideoItem : AVFileItem, IVideoTrackItem
    {
        FrameProvider _frameProvider;
        long _videoStreamDuration;
        /// <summary>
        /// A negative value means no position was chosen, so ThumbnailPos falls back to the clip's
        /// midpoint.
        /// </summary>
        private long _thumbnailPos = -1;
        private string _originalMTProject = "";
        /// <summary>
        /// Left offset at which the first frame last replaced ThumbnailSource; starts at 0.
        /// </summary>
        private long _firstFrameOffset;

        public override ItemType ItemType
        {
            get { return ItemType.VideoItem; }
        }

        /// <summary>
        /// Gets the duration.
        /// video duration (trimmed) = NativeMediaDuration - LeftOffset - RightOffset
        /// </summary>
        public override long Duration
        {
            get
            {
                long duration = 0;
                // Zoomed items measure against TotalFrameDuration rather than the native frame
                // count.
                if (!IsZoomed)
                {
                    duration = this.NativeMediaDuration - this.LeftOffset - this.RightOffset;
                }
                else
                {
                    duration = this.TotalFrameDuration - this.LeftOffset - this.RightOffset;
                }
                
                // Example: NativeMediaDuration 300, LeftOffset 100 and RightOffset 250 give -50,
                // which is clamped to 1, so the item never reports zero or negative length.
                if (duration < 1) return 1;
                return duration;
            }
            set
            {
                // Length can only change through LeftOffset and RightOffset, so any assignment
                // here throws.
                throw new InvalidOperationException("Setting the offset to change the duration of VideoItem");
            }
        }

        public override long LeftOffset
        {
            get
            {
                return base.LeftOffset;
            }
            set
            {
                // Negative offsets are rejected before any state changes.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("LeftOffset", "The left offset is less than zero!");
                }

                // Assigning the current value returns early, so no motion-tracker re-cut happens.
                if (_leftOffset != value)
                {
                    base.LeftOffset = value;

                    // LeftOffset1X holds the offset at normal speed: the offset divided by the
                    // zoom ratio, rounded up. Example: offset 101 at ratio 2 gives 50.5, stored as
                    // 51. It is not touched without undo history, during undo/redo, or while
                    // _isZoomRatioChanging is set.
                    if (this.UndoHistory != null && !this.UndoHistory.IsInUndoRedo && !_isZoomRatioChanging)
                    {
                        this.LeftOffset1X = (long)Math.Ceiling(_leftOffset / _zoomRatio);
                    }

                    // Every real change re-cuts the motion-tracker project to the new trimmed
                    // range.
                    this.UpdateMotionTrackerByTrim();
                }
            }
        }

        public override long RightOffset
        {
            get
            {
                return base.RightOffset;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("RightOffset", "The right offset is less than zero!");
                }

                if (_rightOffset != value)
                {
                    base.RightOffset = value;

                    // Same normal-speed bookkeeping as LeftOffset: the offset over the zoom ratio,
                    // rounded up.
                    if (this.UndoHistory != null && !this.UndoHistory.IsInUndoRedo && !_isZoomRatioChanging)
                    {
                        this.RightOffset1X = (long)Math.Ceiling(_rightOffset / _zoomRatio);
                    }

                    this.UpdateMotionTrackerByTrim();
                }
            }
        }

        internal override SelleVan.Assets.Interface.AssetType SupportedEffectType
        {
            get { return AssetType.VideoEffect; }
        }

        /// <summary>
        /// Gets the duration of video stream.
        /// </summary>
        /// <value>The duration of video stream.</value>
        public long VideoStreamDuration
        {
            get
            {
                // Read lazily from the asset and cached; a cached 0 or a missing asset causes
                // another read on the next access.
                if (_videoStreamDuration == 0 && MediaAsset != null)
                {
                    _videoStreamDuration = MediaAsset.VideoStreamDuration;
                }
                return _videoStreamDuration;
            }
        }

        FrameProvider FrameProvider
        {
            get
            {
                // A cached provider is dropped when its type no longer matches the pillar-box
                // state, so toggling the effect or the thumbnail option switches providers on the
                // next access.
                if (_frameProvider != null)
                {
                    if (ShowPillarBoxThumbnail && IsExistPillarBoxEffect)
                    {
                        if (!(_frameProvider is CompositeFrameProvider))
                        {
                            _frameProvider = null;
                        }
                    }
                    else
                    {
                        if (!(_frameProvider is VideoFrameProvider))
                        {
                            _frameProvider = null;
                        }
                    }
                }
                if (_frameProvider == null)
                {
                    if (ShowPillarBoxThumbnail && IsExistPillarBoxEffect)
                    {
                        _frameProvider = new CompositeFrameProvider(this);
                    }
                    else
                    {
                        _frameProvider = new VideoFrameProvider(this);
                        // Only a new VideoFrameProvider raises FirstFrame here, so bindings
                        // re-read the thumbnail from the fresh provider.
                        this.NotifyPropertyChanged("FirstFrame");
                    }

                    // Each newly created provider reports loaded frames through OnFrameRetrieved.
                    _frameProvider.FrameRetrieved += new FrameRetrievedEventHandler(OnFrameRetrieved);
                }
                return _frameProvider;
            }
        }

        public double Rotation
        {
            get
            {
                // Without an asset the rotation is 0.
                if (MediaAsset != null)
                {
                    return MediaAsset.Rotation;
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        /// <summary>
        /// set the zoom ratio if needed for undo/redo
        /// </summary>
        /// <param name="newRatio"></param>
        public void SetZoomRatio(double newRatio)
        {
            if (_zoomRatio != newRatio)
            {
                // Records the old and new ratio as an undo unit, then writes the field directly,
                // bypassing the ZoomRatio property and UpdateZoomRatio.
                ObjectUndoUnit.SetProperty(this, "ZoomRatio", _zoomRatio, newRatio);

                _zoomRatio = newRatio;
            }
        }


        /// <summary>
        /// Gets or sets the thumbnail position, unit is REFTIME.
        /// </summary>
        /// <value>The thumbnail position.</value>
        public long ThumbnailPos
        {
            get
            {
                if (_thumbnailPos < 0)
                {
                    // Example: a NativeMediaDuration of 300 frames yields half the duration of 300
                    // frames at FrameRate.
                    return RefTime.FrameCountToDuration(NativeMediaDuration, FrameRate) / 2;
                }
                else
                {
                    return _thumbnailPos;
                }
            }

            set
            {
                this._thumbnailPos = value;
            }
        }

        /// <summary>
        /// Gets or sets the _originalMTPath which used to store the original Motion project
        /// </summary>
        /// <value>Original Motion project path</value>
        public string OriginalMTPath
        {
            get
            {
                return _originalMTProject;
            }
            set
            {
                ObjectUndoUnit.SetProperty(this, "OriginalMTPath", this._originalMTProject, value);
                _originalMTProject = value;
            }
        }

        public VideoItem(AssetId assetID, long startTime, double frameRate, long leftOffset = 0, long rightOffset = 0)
            : base(assetID, startTime, 0, frameRate)
        {
            // The native length is the video stream's duration converted to frames at the item's
            // frame rate, and the zoomed total starts equal to it.
            this.StreamIndex = assetID.MediaAsset.VideoStreamIndex;
            this.NativeMediaDuration = RefTime.DurationToFrameCount(assetID.MediaAsset.VideoStreamDuration, frameRate);
            this.TotalFrameDuration = this.NativeMediaDuration;

            // Each offset is set before its 1X copy, and the 1X copies then receive the raw
            // values, so a new item starts with both pairs equal.
            LeftOffset = leftOffset;
            LeftOffset1X = leftOffset;
            RightOffset = rightOffset;
            RightOffset1X = rightOffset;

            LoadBasicEffects();
        }

        internal VideoItem(DataNode parent, double frameRate)
        {
            // Sets only the parent and frame rate; asset, durations and offsets are not assigned
            // here.
            this.Parent = parent;
            this._frameRate = frameRate;
        }

        protected VideoItem(VideoItem videoItem)
            : base(videoItem)
        {
            // Reading through the getter means an unset source position is copied as the computed
            // midpoint, so the copy holds a fixed value.
            ThumbnailPos = videoItem.ThumbnailPos;
            // Assigning through the setter also records an undo unit for the copy.
            OriginalMTPath = videoItem.OriginalMTPath;
        }

        public override void ResetAssetID(AssetId assetID)
        {
            IMediaAsset asset = assetID.MediaAsset;
            // An asset without a positive video stream duration is ignored entirely, leaving the
            // item unchanged.
            if ((asset != null) && (asset.VideoStreamDuration > 0))
            {
                if (this.MediaAsset != null)
                {
                    // The native length is recomputed only when no asset was attached or the
                    // stream duration differs, so the current frame count is kept when durations
                    // match.
                    if (this.MediaAsset.VideoStreamDuration != asset.VideoStreamDuration)
                    {
                        this.NativeMediaDuration = RefTime.DurationToFrameCount(asset.VideoStreamDuration, this.FrameRate);
                    }
                }
                else
                {
                    this.NativeMediaDuration = RefTime.DurationToFrameCount(asset.VideoStreamDuration, this.FrameRate);
                }
                this.StreamIndex = asset.VideoStreamIndex;
                // Reading FrameProvider here may create the provider before the asset's thumbnail
                // is pushed into it.
                this.FrameProvider.FirstFrame = asset.ThumbnailSource;
                FullName = asset.FullName;
                base.ResetAssetID(assetID);
            }
        }

        public override object Clone()
        {
            VideoItem videoItem = new VideoItem(this);

            FXPropertyFrame path = videoItem.GetMotionTrackerProperty();
            // When a motion-tracker effect exists, its project file is copied to a new path so the
            // clone and the source do not point at the same project file.
            if (path != null)
            {
                 string destPath = SingletonObject<MTProjectManager>.Instance.GetRandomMTProjectPath(videoItem.Name);
                    if (!string.IsNullOrEmpty(destPath))
                    {
                        try
                        {
                            System.IO.File.Copy(path.Value, destPath, true);
                            path.Value = destPath;
                            path.SyncToNee();
                        }
                        catch (Exception ex)
                        {
                            // If copying fails, the clone falls back to the untrimmed project path
                            // when one is recorded; otherwise it keeps the source's path.
                            NVTrace.ExceptionOutput(ex);
                            if (!string.IsNullOrEmpty(videoItem.OriginalMTPath))
                            {
                                path.Value = videoItem.OriginalMTPath;
                                path.SyncToNee();
                            }
                        }
                    }
            }
            return videoItem;
        }

        public FXPropertyFrame GetMotionTrackerProperty()
        {
            EffectItem mt = this.GetCustomEffect(EffectGuids.VideoMotionTracker);
            if (mt == null)
            {
                return null;
            }
            // only one property in MT effect.
            if (mt.EffectProperty != null && mt.EffectProperty.Properties.Count > 0)
            {
                // Only the first property is read; null is returned when it is not an
                // FXPropertyFrame.
                FXPropertyFrame path = mt.EffectProperty.Properties[0] as FXPropertyFrame;

                return path;
            }
            return null;
        }

        public void UpdateMotionTrackerByTrim()
        {
            FXPropertyFrame path = GetMotionTrackerProperty();
            if (path == null)
            {
                return;
            }
            
            // Cutting starts from the untrimmed project when one is recorded, so repeated trims
            // cut from the full project rather than from an already-cut file.
            string oriFile = string.IsNullOrEmpty(OriginalMTPath) ? path.Value : OriginalMTPath;

            if (System.IO.File.Exists(oriFile))
            {
                //split MT to generate the new MT project
                string destFile = SingletonObject<MTProjectManager>.Instance.GetRandomMTProjectPath(Name);
                long start = this.LeftOffset;
                long span = this.Duration;
                // The trimmed frame range is converted to time and divided by ZoomRatio to map it
                // onto the source's own timing; a ratio of 2 halves both bounds.
                long trimStart = (long)(MTProjectManager.FrameCountToDuration(start, FrameRate) / this.ZoomRatio);
                long trimEnd = (long)(MTProjectManager.FrameCountToDuration(start + span, FrameRate) / this.ZoomRatio);
                SingletonObject<MTProjectManager>.Instance.SplitMTProject(oriFile, trimStart, trimEnd, destFile, FrameRate);

                //refresh MT property with new project
                UpdateMotionTrackerPath(destFile, false, false);
            }

        }

        public void UpdateMotionTrackerPath(string newPath, bool updateOriPath, bool removeOldMT)
        {
            // A path that does not exist leaves the effect untouched.
            if (!System.IO.File.Exists(newPath))
            {
                return;
            }

            //replace MT property if need
            EffectItem mt = GetCustomEffect(EffectGuids.VideoMotionTracker);
            if (mt != null && removeOldMT)
            {
                RemoveCustomEffect(mt);
            }
            AssetId id = LibraryHelper.GetEffectAssetId(EffectGuids.VideoMotionTracker, -1);
            if (id != null)
            {
                double zoomRatio = EditingSolution.Manager.CurrentItem.Setting.FrameRate.DoubleValue;
                IEffectAsset mtAsset = id.EffectAsset;

                EffectItem newMT;
                // A new effect spanning the item's current start and duration is created when the
                // old one was removed or none existed; otherwise the existing effect is reused.
                if (removeOldMT || mt == null)
                {
                    newMT = new EffectItem(id, mtAsset.NeeGuid, this.StartTime, this.StartTime + this.Duration, this.FrameRate);
                    AddCustomEffect(newMT);
                }
                else
                {
                    newMT = mt;
                }

                //update MT property bind with new MT project
                if (newMT.EffectProperty != null && newMT.EffectProperty.Properties.Count > 0)
                {
                    FXPropertyFrame p = (newMT.EffectProperty.Properties[0] as FXPropertyFrame);

                    if (p != null)
                    {
                        // With an original path recorded, the current value is a cut copy; it is
                        // deleted before being replaced unless it is the original itself or the
                        // caller is making newPath the new original.
                        if (!string.IsNullOrEmpty(OriginalMTPath))   //has been trim
                        {
                            if (!updateOriPath && p.Value != OriginalMTPath)  //should not update original MT project, so delete saved Temp Project
                            {
                                try
                                {
                                    if (System.IO.File.Exists(p.Value))
                                        System.IO.File.Delete(p.Value);
                                }
                                catch (Exception ex)
                                {
                                    NVTrace.ExceptionOutput(ex);
                                }
                            }
                        }
                        else
                        {
                            // On the first replacement, the current project, if it exists on disk,
                            // is remembered as the original before being overwritten.
                            if (System.IO.File.Exists(p.Value))
                                OriginalMTPath = p.Value;
                        }

                        p.Value = newPath;

                        //update _originalMTPath with new path
                        if (updateOriPath)
                        {
                            OriginalMTPath = newPath;
                        }
                    }
                }
            }
            else
            {
                NVTrace.ErrorOutput("Cannot find motion tracker effect");
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void OnEffectItemCollectionChanged(EffectItem newItem, EffectItem oldItem, SourceItem.EffectItemCollectionChangedType type)
        {
            switch (type)
            {
                case SourceItem.EffectItemCollectionChangedType.Add:
                    // Each change to the custom effects goes to ZoomRatioHelper with this item's
                    // handlers, so speed effects start or stop driving the zoom ratio before the
                    // base class handles the change.
                    ZoomRatioHelper.AddSpeedEffect(newItem, this.ZoomRatio, OnSpeedEffectPropertyChanged, UpdateZoomRatio);
                    break;
                case SourceItem.EffectItemCollectionChangedType.Remove:
                    ZoomRatioHelper.RemoveSpeedEffect(oldItem, OnSpeedEffectPropertyChanged, UpdateZoomRatio);
                    break;
                case SourceItem.EffectItemCollectionChangedType.Replace:
                    ZoomRatioHelper.ReplaceSpeedEffect(newItem, oldItem, this.ZoomRatio, OnSpeedEffectPropertyChanged, UpdateZoomRatio);
                    break;
            }
            base.OnEffectItemCollectionChanged(newItem, oldItem, type);
        }

        public override void RemoveAllCustomEffects()
        {
            // Only the first fast/slow-motion effect is unhooked.
            EffectItem speedEffect = this.CustomEffects.FirstOrDefault(item => EffectGuids.IsFastSlowMotion(item.NeeGuid));
            if (speedEffect != null)
            {
                speedEffect.PropertyChanged -= OnSpeedEffectPropertyChanged;
                // A visible speed effect is also subscribed on its property set. That subscription
                // is removed, and the ratio is reset to 1 through UpdateZoomRatio so durations
                // return to normal speed before the effects are cleared.
                if (speedEffect.IsVisible)
                {
                    speedEffect.EffectProperty.PropertyChanged -= OnSpeedEffectPropertyChanged;
                    speedEffect.ZoomRatio = 1;
                    UpdateZoomRatio(ZoomRatioChangedType.RemoveNormally, 1);
                }
            }
            base.RemoveAllCustomEffects();
        }

        public FrameSource FirstFrame
        {
            // Each frame accessor goes through the FrameProvider getter, which may swap providers
            // first.
            get { return this.FrameProvider.FirstFrame; }
        }

        public FrameSource LastFrame
        {
            get { return this.FrameProvider.LastFrame; }
        }

        public ObservableCollection<FrameSource> SerialFrames
        {
            get { return this.FrameProvider.SerialFrames; }
        }

        public void LoadFirstFrame(int width, int height)
        {
            this.FrameProvider.LoadFirstFrame(width, height);
        }

        public void LoadLastFrame(int width, int height)
        {
            this.FrameProvider.LoadLastFrame(width, height);
        }

        public void LoadSerialFrames(int width, int height, long start, long span, int count)
        {
            this.FrameProvider.LoadSerialFrames(width, height, start, span, count);
        }

        public BitmapFrame GrabThumbnailDirectly(int width, int height)
        {
            // Uses a throwaway VideoFrameProvider that ignores the pillar-box state and raises no
            // FrameRetrieved events for this item.
            return new VideoFrameProvider(this).GetThumbnailDirectly(width, height);
        }

        private void OnFrameRetrieved(object sender, FrameRetrievedEventArgs e)
        {
            // Maps each retrieved frame type to its property-change notification; other frame
            // types are ignored.
            switch (e.FrameType)
            {
                case FrameType.FirstFrame:
                    this.NotifyPropertyChanged("FirstFrame");
                    this.OnFirstFrameRetrieved();
                    break;
                case FrameType.LastFrame:
                    this.NotifyPropertyChanged("LastFrame");
                    break;
                case FrameType.SerialFrames:
                    this.NotifyPropertyChanged("SerialFrames");
                    break;
            }
        }

        private void OnFirstFrameRetrieved()
        {
            // Because the stored offset starts at 0, an item never trimmed on the left keeps its
            // existing ThumbnailSource; after a trim, the first frame becomes the thumbnail once
            // per new offset.
            if (_firstFrameOffset != this.LeftOffset)
            {
                this.ThumbnailSource = this.FirstFrame;
                _firstFrameOffset = this.LeftOffset;
            }
        }

        private void OnSpeedEffectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes are ignored when no undo history is attached or during undo/redo.
            if (this.UndoHistory != null && !this.UndoHistory.IsInUndoRedo)
            {
                bool needUpdate = false;
                double newZoomRatio = 1;
                ZoomRatioChangedType type = ZoomRatioChangedType.Modify;
                PropertySet set = sender as PropertySet;
                // A PropertySet sender means the speed value changed, and the ratio is its
                // reciprocal. Example: speed 2 gives ratio 0.5, and speed 0.5 gives ratio 2. A
                // speed close to 0 is skipped, which avoids dividing by zero.
                if (set != null && set.Properties != null)
                {
                    FXPropertyDouble p = set.Properties[0] as FXPropertyDouble;
                    if (p != null && !DoubleUtilities.AreClose(p.Value, 0))
                    {
                        newZoomRatio = 1 / p.Value;
                        needUpdate = true;
                    }
                }
                else if (e.PropertyName == "IsVisible")
                {
                    // Toggling visibility adds or removes the property-set subscription, so only
                    // visible speed effects react to speed edits; hiding the effect applies ratio
                    // 1.
                    EffectItem effectItem = sender as EffectItem;
                    if (effectItem != null && e.PropertyName == "IsVisible")
                    {
                        if (effectItem.IsVisible)
                        {
                            newZoomRatio = 1 / ZoomRatioHelper.GetEffectSpeedValue(effectItem);
                            effectItem.EffectProperty.PropertyChanged += OnSpeedEffectPropertyChanged;
                            type = ZoomRatioChangedType.Add;
                        }
                        else
                        {
                            effectItem.EffectProperty.PropertyChanged -= OnSpeedEffectPropertyChanged;
                            type = ZoomRatioChangedType.RemoveByReplace;
                        }
                        needUpdate = true;
                    }
                }
                if (needUpdate)
                {
                    UpdateZoomRatio(type, newZoomRatio);
                }
            }
        }

        private void UpdateZoomRatio(ZoomRatioChangedType type, double newZoomRatio)
        {
            // The video track and its paired audio track are both put in update mode so the
            // resizing that follows is batched.
            VideoTrack track = base.FindParent<VideoTrack>();
            track.BeginUpdate();
            track.AudioTrack.BeginUpdate();

            double oldZoomRatio = ZoomRatio;
            long oldDuration = Duration;

            var args = new ZoomRatioChangedEventArgs()
            {
                Type = type,
                OldZoomRatio = oldZoomRatio,
                NewZoomRatio = newZoomRatio,
                OldDuration = oldDuration
            };

            // The preview event fires while the old ratio and duration are still in effect.
            NotifyZoomRatioPreviewChanged(args);
            // The assignment is skipped only while cloning when the ratio is already close to the
            // new one.
            if (!_isCloning || !DoubleUtilities.AreClose(ZoomRatio, newZoomRatio))
            {
                ZoomRatio = newZoomRatio;
            }
            // Duration is read again after the assignment, so listeners receive both the old and
            // the new length.
            NotifyZoomRatioChanged(new ZoomRatioChangedEventArgs()
            {
                Type = type,
                OldZoomRatio = oldZoomRatio,
                NewZoomRatio = newZoomRatio,
                OldDuration = oldDuration,
                NewDuration = this.Duration
            });

            track.EndUpdate();
            track.AudioTrack.EndUpdate();
        }

    }
}
