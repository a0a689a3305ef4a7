namespace SelleVan.Editing
{
    using System;
    using System.Collections.ObjectModel;
    using SelleVan.Assets.Interface;
    using SelleVan.Common;

    /// <summary>
    /// Picture frame provider. A picture shows the same frame all along: the asset's thumbnail is
    /// the first, the last and every serial frame.
    /// </summary>
    internal class PictureFrameProvider : FrameProvider
    {
        private FrameSource _firstFrame;
        private long _frameSpan = 0;

        private ObservableCollection<FrameSource> _serialFrames = new ObservableCollection<FrameSource>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PictureFrameProvider"/> class.
        /// </summary>
        internal PictureFrameProvider(SourceItem item)
            : base(item)
        {
            if (SourceItem.MediaAsset != null)
            {
                _firstFrame = SourceItem.MediaAsset.ThumbnailSource;
            }
        }

        #region public properties

        /// <summary>
        /// Gets or sets the picture's thumbnail.
        /// </summary>
        public override FrameSource FirstFrame
        {
            get { return _firstFrame; }
            set
            {
                if (_firstFrame != value)
                {
                    _firstFrame = value;
                    NotifyFrameRetrieved(FrameType.FirstFrame);
                    NotifyFrameRetrieved(FrameType.LastFrame);
                }
            }
        }

        /// <summary>
        /// Gets or sets the last frame, which is the first frame.
        /// </summary>
        public override FrameSource LastFrame
        {
            get { return FirstFrame; }
            set { FirstFrame = value; }
        }

        /// <summary>
        /// Gets or sets the serial frames of the picture.
        /// </summary>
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
        /// Load first frame: the picture's thumbnail.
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

            IMediaAsset asset = SourceItem.MediaAsset;
            if (asset != null)
            {
                FirstFrame = asset.ThumbnailSource;
            }
        }

        /// <summary>
        /// Load last frame.
        /// </summary>
        public override void LoadLastFrame(int width, int height)
        {
            LoadFirstFrame(width, height);
        }

        /// <summary>
        /// Load serial frames.
        /// When using this API, property SerialFrames will indicate the frames collection.
        /// </summary>
        public override void LoadSerialFrames(int width, int height, long start, long span, int count)
        {
            if (start < 0)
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

            if (_frameSpan != span)
            {
                _frameSpan = span;
                LoadFirstFrame(width, height);

                var frames = new ObservableCollection<FrameSource>();
                var total = (int)((RefTime.FrameCountToDuration(this.SourceItem.Duration, this.SourceItem.FrameRate) + span - 1) / span);
                for (var i = 0; i < total; i++)
                {
                    frames.Add(this.FirstFrame);
                }
                SerialFrames = frames;
            }
        }

        #endregion public APIs
    }
}
