namespace SelleVan.Editing
{
    using System;
    using System.Collections.ObjectModel;
    using SelleVan.Assets.Interface;

    /// <summary>
    /// Base of the frame providers: holds the item whose first, last and serial frames are provided,
    /// and tells the item when a frame has been retrieved.
    /// </summary>
    internal abstract class FrameProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FrameProvider"/> class.
        /// </summary>
        protected FrameProvider(SourceItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            SourceItem = item;
        }

        /// <summary>
        /// Raised when the first, last or serial frames have been retrieved.
        /// </summary>
        public event FrameRetrievedEventHandler FrameRetrieved;

        #region public properties

        /// <summary>
        /// Gets or sets the first frame.
        /// </summary>
        public abstract FrameSource FirstFrame { get; set; }

        /// <summary>
        /// Gets or sets the last frame.
        /// </summary>
        public abstract FrameSource LastFrame { get; set; }

        /// <summary>
        /// Gets or sets the serial frames.
        /// </summary>
        public abstract ObservableCollection<FrameSource> SerialFrames { get; set; }

        #endregion public properties

        #region public APIs

        /// <summary>
        /// Load first frame.
        /// </summary>
        public abstract void LoadFirstFrame(int width, int height);

        /// <summary>
        /// Load last frame.
        /// </summary>
        public abstract void LoadLastFrame(int width, int height);

        /// <summary>
        /// Load serial frames.
        /// When using this API, property SerialFrames will indicate the frames collection.
        /// </summary>
        public abstract void LoadSerialFrames(int width, int height, long start, long span, int count);

        #endregion public APIs

        /// <summary>
        /// Gets the item whose frames are provided.
        /// </summary>
        protected SourceItem SourceItem { get; private set; }

        /// <summary>
        /// Raises FrameRetrieved for the given kind of frame.
        /// </summary>
        protected void NotifyFrameRetrieved(FrameType frameType)
        {
            FrameRetrievedEventHandler handler = FrameRetrieved;
            if (handler != null)
            {
                handler(this, new FrameRetrievedEventArgs(frameType));
            }
        }
    }
}
