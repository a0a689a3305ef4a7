/*
 * Produces thumbnails for a video source item by asking FrameManager to grab frames from the media
 * file, or from a preview timeline group for express-mode wizard items. Each grab is an AssetFrame
 * whose completion event reaches OnRetrieveCompleted. That handler applies the asset's rotation
 * and posts SetFrame to the application dispatcher. SetFrame routes each result to FirstFrame,
 * LastFrame or a serial slot by comparing its position with the clip's offsets. _frameSpan decides
 * how positions map to slots, and _gettingFramesTask holds the pending serial batch so that a
 * newer request cancels it. GetThumbnailDirectly is the one synchronous path; it returns a bitmap
 * without touching the provider's properties.
 */
namespace SelleVan.Editing
{
    using System.Collections.ObjectModel;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Documents;
    using System.Windows.Media.Imaging;
    using SelleVan.Assets.Interface;
    using SelleVan.AssetsManager;
    using SelleVan.AssetsManager.Frame;
    using NEE;
    using SelleVan.Common;
    using SelleVan.Movie.Interface;

    /// <summary>
    /// Video frame retriever.
    /// </summary>
    internal class VideoFrameProvider : FrameProvider
    {
        /// <summary>
        /// Signature used to marshal SetFrame through Dispatcher.BeginInvoke with the completed
        /// frame as its argument.
        /// </summary>
        private delegate void SetFrameDelegate(AssetFrame frame);

        private FrameSource _firstFrame = null;
        private FrameSource _lastFrame = null;

        /// <summary>
        /// Spacing between serial frames in duration units; 0 means no slot layout exists, and
        /// SetFrame then skips slot assignment.
        /// </summary>
        private long _frameSpan = 0;
        //Serial frames generating task id.
        private int _gettingFramesTask = 0;

        /// <summary>
        /// Slots are indexed from the clip's left offset in steps of _frameSpan; unfilled slots
        /// hold null.
        /// </summary>
        private ObservableCollection<FrameSource> _serialFrames = new ObservableCollection<FrameSource>();

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoFrameProvider"/> class.
        /// </summary>
        public VideoFrameProvider(SourceItem item)
            : base(item)
        {
            // Seeds the first frame from the item's existing thumbnail, so LoadFirstFrame can
            // return early when that thumbnail already sits at the wanted position.
            if (SourceItem.AssetID != null)
            {
                _firstFrame = (FrameSource)SourceItem.ThumbnailSource;
            }
        }

        #region public properties

        /// <summary>
        /// Gets or sets the asset's thumbnail.
        /// </summary>
        /// <value>
        /// The thumbnail frame.
        /// </value>
        public override FrameSource FirstFrame
        {
            get { return _firstFrame; }
            set
            {
                if (_firstFrame != value)
                {
                    _firstFrame = value;
                    NotifyFrameRetrieved(FrameType.FirstFrame);
                }
            }
        }

        /// <summary>
        /// Gets or sets the last frame.
        /// </summary>
        /// <value>
        /// The last frame.
        /// </value>
        public override FrameSource LastFrame
        {
            get { return _lastFrame; }
            set
            {
                if (_lastFrame != value)
                {
                    _lastFrame = value;
                    NotifyFrameRetrieved(FrameType.LastFrame);
                }
            }
        }

        /// <summary>
        /// Gets or sets the serial frames of the video.
        /// </summary>
        /// <value>
        /// The serial frames.
        /// </value>
        public override ObservableCollection<FrameSource> SerialFrames
        {
            get { return _serialFrames; }
            set
            {
                if (_serialFrames != value)
                {
                    _serialFrames = value;
                    this.NotifyFrameRetrieved(FrameType.SerialFrames);
                }
            }
        }
        #endregion public properties

        #region public APIs
        /// <summary>
        /// Load first frame async.
        /// </summary>
        public override void LoadFirstFrame(int width, int height)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            IMediaAsset asset = null;
            // With no asset ID or a missing file nothing is requested, and no notification is
            // raised.
            if (SourceItem.AssetID != null)
                asset = SourceItem.AssetID.MediaAsset;
            if (asset != null && File.Exists(asset.FullName))
            {
                EditTitle title = EditingSolution.Manager.CurrentTitle;

                //No undo, direct serial operation.
                long position = Math.Max(RefTime.FrameCountToDuration(this.SourceItem.LeftOffset1X, this.SourceItem.FrameRate), 0);

                // Express-mode wizard video items use their stored ThumbnailPos and skip the
                // early-return check, so they are always re-grabbed.
                if (this.SourceItem.GroupType == ItemGroupType.MovieWizard && this.SourceItem is VideoItem && title.ActiveMode == MovieMode.ExpressMode)
                {
                    position = (this.SourceItem as VideoItem).ThumbnailPos;
                }
                else if (FirstFrame != null && FirstFrame.Position == position)
                {
                    return;
                }

                // Default 160x120 request, shrunk to the asset's own size when that is smaller;
                // the express branch replaces it with the caller's width and height.
                Size size = GetActualThumbSize(asset, new Size(160, 120));

                if (asset.Type == AssetType.Video)
                {
                    if (this.SourceItem.GroupType == ItemGroupType.MovieWizard && title.ActiveMode == MovieMode.ExpressMode)
                    {
                        // The clone with undo history cleared and start time 0 is rendered as a
                        // preview timeline group, so the thumbnail reflects the item's editing
                        // without altering the original item.
                        var currentSourceItem = SourceItem.Clone () as SourceItem;
                        currentSourceItem.UndoHistory = null;
                        currentSourceItem.StartTime = 0;
                        var group = currentSourceItem.ToTimelineGroupContentCOM(SyncType.Preview).TimelineGroup;

                        size = GetActualThumbSize (asset, new Size (width, height));
                        // The group's output format is used as the source resolution, because the
                        // frame comes from the rendered group and not from the raw file.
                        var format = new Size(group.OutputFormat.VideoFormat.Width, group.OutputFormat.VideoFormat.Height);
                        var frame = new AssetFrame(position, size, format);

                        frame.RetrieveCompleted += OnRetrieveCompleted;
                        frame.RetrieveFailed += OnRetrieveFailed;

                        var grabber = new TimelineGroupGrabber(group);
                        // Black frames are skipped, so the picture returned may come from a
                        // position other than the requested one.
                        grabber.IsSkipBlackFrame = true;
                        FrameManager.Instance.RetrieveFrame(grabber, frame);
                    }
                    else
                    {
                        // Source resolution comes from the asset's aspect ratio; when that gives
                        // an empty size, the native resolution is used instead.
                        var resolution = FormatSettings.ConvertAspectRatioToSize(asset.AspectRatio.ToAspectRatio());
                        if (resolution.IsEmpty)
                        {
                            resolution = new Size(asset.Resolution.Width, asset.Resolution.Height);
                        }
                        var frame = new AssetFrame(position, size, resolution);
                        frame.RetrieveCompleted += OnRetrieveCompleted;
                        frame.RetrieveFailed += OnRetrieveFailed;
                        FrameManager.Instance.RetrieveFrame(new MediaFileGrabber(asset.FullName, EditingSolution.Manager.CurrentItem.Setting.FrameRate.DoubleValue, asset.VideoStreamIndex,NMDStreamType.Video), frame);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks until the grab finishes and returns the bitmap; it does not set FirstFrame and
        /// returns null for a missing asset or file, or for non-video assets.
        /// </summary>
        public BitmapFrame GetThumbnailDirectly (int width, int height)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            IMediaAsset asset = null;
            if (SourceItem.AssetID != null)
                asset = SourceItem.AssetID.MediaAsset;
            if (asset != null && File.Exists(asset.FullName))
            {
                long position = Math.Max(RefTime.FrameCountToDuration(this.SourceItem.LeftOffset1X, this.SourceItem.FrameRate), 0);
                Size size = GetActualThumbSize(asset, new Size(width, height));

                if (asset.Type == AssetType.Video)
                {
                    var grabber = new MediaFileGrabber (asset.FullName, EditingSolution.Manager.CurrentItem.Setting.FrameRate.DoubleValue, asset.VideoStreamIndex, NMDStreamType.Video);
                    grabber.IsSkipBlackFrame = true;
                    grabber.Initialize (size.Width, size.Height);
                    BitmapFrame result = grabber.Grab(position);
                    if (result != null)
                    {
                        // Only right-angle rotations are applied, by rotating the bitmap itself;
                        // any other value leaves the image unrotated.
                        int angle = (int)SourceItem.AssetID.MediaAsset.Rotation;
                        if (angle == 90 || angle == 180 || angle == 270)
                        { result = BitmapFrame.Create(result.Rotate(angle)); }
                    }
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Load last frame async.
        /// </summary>
        public override void LoadLastFrame(int width, int height)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            // Target is the clip's final frame, e.g. LeftOffset 100 and Duration 50 give frame 149
            // converted to duration units; SetFrame recognises it by this same formula.
            IMediaAsset asset = SourceItem.MediaAsset;
            if (File.Exists(asset.FullName))
            {
                //No undo, direct serial operation.
                long position = RefTime.FrameCountToDuration(SourceItem.LeftOffset + SourceItem.Duration - 1, SourceItem.FrameRate);
                if (LastFrame != null && LastFrame.Position == position)
                {
                    return;
                }

                Size size = GetActualThumbSize(asset, new Size(width, height));

                if (asset.Type == AssetType.Video)
                {
                    var resolution = FormatSettings.ConvertAspectRatioToSize(asset.AspectRatio.ToAspectRatio());
                    if (resolution.IsEmpty)
                    {
                        resolution = new Size(asset.Resolution.Width, asset.Resolution.Height);
                    }
                    var frame = new AssetFrame(position, size, resolution);
                    frame.RetrieveCompleted += OnRetrieveCompleted;
                    frame.RetrieveFailed += OnRetrieveFailed;
                    FrameManager.Instance.RetrieveFrame(new MediaFileGrabber(asset.FullName, EditingSolution.Manager.CurrentItem.Setting.FrameRate.DoubleValue, asset.VideoStreamIndex, NMDStreamType.Video), frame);
                }
            }
        }

        /// <summary>
        /// Load serial frames async.
        /// When using this API, property SerialFrames will indicate the frames collection.
        /// </summary>
        public override void LoadSerialFrames(int width, int height, long start, long span, int count)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            // Start must fall inside the clip, in [LeftOffset, LeftOffset+Duration) converted to
            // duration units.
            if (start < RefTime.FrameCountToDuration(this.SourceItem.LeftOffset, this.SourceItem.FrameRate)
              || start >= RefTime.FrameCountToDuration(this.SourceItem.LeftOffset + this.SourceItem.Duration, this.SourceItem.FrameRate))
            {
                throw new ArgumentOutOfRangeException("start");
            }

            if (span <= 0)
            {
                throw new ArgumentOutOfRangeException("span");
            }

            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }

            // Cancels any unfinished serial batch so frames from an older request stop arriving.
            if (_gettingFramesTask > 0)
            {
                FrameManager.Instance.CancelTask(_gettingFramesTask);
                _gettingFramesTask = 0;
            }

            // Slots are rebuilt only when the span changes, so successive calls with the same span
            // fill one shared collection piece by piece.
            if (span != _frameSpan)
            {
                _frameSpan = span;
                SerialFrames = new ObservableCollection<FrameSource>();
                //set default frame first
                //make count large enough to cover the whole clip length
                var total =(int)((RefTime.FrameCountToDuration(this.SourceItem.Duration, this.SourceItem.FrameRate) + span - 1) / span);
                for (var i = 0; i < total; i++)
                {
                    // Null placeholders let SetFrame replace a slot by index in any arrival order.
                    _serialFrames.Add(null);
                }
            }

            IMediaAsset asset = this.SourceItem.MediaAsset;
            if (File.Exists(asset.FullName))
            {
                Size size = GetActualThumbSize(asset, new Size(width, height));

                var resolution = FormatSettings.ConvertAspectRatioToSize(asset.AspectRatio.ToAspectRatio());
                if (resolution.IsEmpty)
                {
                    resolution = new Size(asset.Resolution.Width, asset.Resolution.Height);
                }


                var frames = new System.Collections.Generic.List<AssetFrame>();
                // Requests count frames at start, start+span and so on; positions past the last
                // slot are still requested, and SetFrame's bounds check discards them.
                for (var i = 0; i < count; i++)
                {
                    var frame = new AssetFrame(start + i * span, size, resolution);
                    frames.Add(frame);
                    frame.RetrieveCompleted += OnRetrieveCompleted;
                    frame.RetrieveFailed += OnRetrieveFailed;
                }

                // Keeps the task id so the next call can cancel this batch.
                _gettingFramesTask = FrameManager.Instance.RetrieveFrame(new MediaFileGrabber(asset.FullName, EditingSolution.Manager.CurrentItem.Setting.FrameRate.DoubleValue, asset.VideoStreamIndex, NMDStreamType.Video), frames);
            }
        }
        #endregion public APIs

        #region private methods
        private void OnRetrieveCompleted(object sender, EventArgs e)
        {
            if (sender is AssetFrame frame)
            {
                // Both handlers are detached on either outcome, so each frame is handled at most
                // once and the provider is not kept alive by finished frames.
                frame.RetrieveCompleted -= OnRetrieveCompleted;
                frame.RetrieveFailed -= OnRetrieveFailed;
                if (frame.FrameSource != null)
                {
                    // Maps the asset's rotation to the image's display rotation; angles other than
                    // 90, 180 or 270 leave it unchanged.
                    int angle = (int)SourceItem.AssetID.MediaAsset.Rotation;
                    if (angle == 90)
                    {
                        frame.FrameSource.ImageRotation = Rotation.Rotate90;
                    }
                    else if (angle == 180)
                    {
                        frame.FrameSource.ImageRotation = Rotation.Rotate180;
                    }
                    else if (angle == 270)
                    {
                        frame.FrameSource.ImageRotation = Rotation.Rotate270;
                    }
                }

                // SetFrame runs on the application dispatcher, so property notifications and
                // collection edits happen there, not on the thread that raised the event.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new SetFrameDelegate(SetFrame), frame);
            }
        }
        private void OnRetrieveFailed(object sender, System.EventArgs e)
        {
            if (sender is AssetFrame frame)
            {
                // A failed frame is only detached; its slot stays null and no property changes.
                frame.RetrieveCompleted -= OnRetrieveCompleted;
                frame.RetrieveFailed -= OnRetrieveFailed;
            }
        }

        private void SetFrame(AssetFrame frame)
        {
                    // For wizard video items every completed frame becomes FirstFrame, whatever
                    // its position.
                    if (this.SourceItem is VideoItem && this.SourceItem.GroupType == ItemGroupType.MovieWizard)
                    {
                        FirstFrame = frame.FrameSource;
                    }
                    else if (frame.Position == RefTime.FrameCountToDuration(this.SourceItem.LeftOffset1X, this.SourceItem.FrameRate))
                    {
                        // Compares against LeftOffset1X, the same base LoadFirstFrame uses, so the
                        // first-frame grab is recognised by its position.
                        FirstFrame = frame.FrameSource;
                    }
                    else if (frame.Position == RefTime.FrameCountToDuration(this.SourceItem.LeftOffset + this.SourceItem.Duration - 1, this.SourceItem.FrameRate))
                    {
                        LastFrame = frame.FrameSource;
                    }

                    // A frame fills a slot only when its position is an exact multiple of the
                    // span, so it may update FirstFrame or LastFrame and a slot together.
                    if (_frameSpan > 0 && frame.Position % _frameSpan == 0)
                    {
                        // slots count from the clip's left offset
                        var index =(int)((frame.Position - RefTime.FrameCountToDuration(this.SourceItem.LeftOffset, this.SourceItem.FrameRate)) / _frameSpan);
                        // Out-of-range indices, from positions beyond the clip or before the
                        // offset, are dropped without error.
                        if (index >= 0 && index < SerialFrames.Count)
                        {
                            SerialFrames[index] = frame.FrameSource;
                        }
                    }
        }

        private Size GetActualThumbSize(IMediaAsset asset, Size original)
        {
            var actualWidth = original.Width;
            var actualHeight = original.Height;
            // Uses the asset size only when it is smaller in both dimensions, e.g. a 120x90 asset
            // with a 160x120 request gives 120x90, while 100x200 keeps 160x120; this never
            // enlarges the request.
            if (asset != null && asset.Resolution.Width < original.Width && asset.Resolution.Height < original.Height)
            {
                actualWidth = asset.Resolution.Width;
                actualHeight = asset.Resolution.Height;
            }
            return new Size(actualWidth, actualHeight);
        }

        #endregion private methods
    }
}
