/*
 * Supplies a still placeholder image, not frames decoded from media, for items that use fixed
 * artwork. A normal image and a widescreen image are chosen by the current edit's aspect-ratio
 * settings. The first and last frame are one shared value, so setting either one raises
 * notifications for both. Serial frames are built by repeating that single image enough times to
 * cover the item's duration. LoadSerialFrames drives the flow: it loads the default frame and then
 * fills the collection, but only when the requested span changes.
 */
using System;
using System.Collections.ObjectModel;
using SelleVan.Assets.Interface;

namespace SelleVan.Editing
{
    using SelleVan.AssetsManager;
    using SelleVan.AssetsManager.Frame;
    using SelleVan.Common;

    /// <summary>
    /// Fixed frame provider. Fixed file path, controls frame time.
    /// </summary>
    internal class FixedFrameProvider : FrameProvider
    {
        /// <summary>
        /// Backing store for both FirstFrame and LastFrame; null until LoadFirstFrame or
        /// LoadSerialFrames has run or a caller assigns it.
        /// </summary>
        private FrameSource _firstFrame;
        /// <summary>
        /// Span of the last serial-frame layout; 0 means no layout yet, so the first valid
        /// LoadSerialFrames call always builds one.
        /// </summary>
        private long _frameSpan = 0;
        /// <summary>
        /// View type used for the current _firstFrame; LoadDefaultFrame compares it with the newly
        /// chosen type to decide whether the image must be reloaded.
        /// </summary>
        private ScreenViewType _screenViewType;

        private Uri _normalFrame;
        private Uri _widescreenFrame;

        private ObservableCollection<FrameSource> _serialFrames = new ObservableCollection<FrameSource>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedFrameProvider"/> class.
        /// </summary>
        internal FixedFrameProvider(SourceItem item, Uri normalFrame, Uri widescreenFrame)
            : base(item)
        {
            // Both images are required because LoadDefaultFrame may choose either one depending on
            // the edit settings.
            if (normalFrame == null)
            {
                throw new ArgumentNullException("normalFrame");
            }
            if (widescreenFrame == null)
            {
                throw new ArgumentNullException("widescreenFrame");
            }

            _normalFrame = normalFrame;
            _widescreenFrame = widescreenFrame;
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
                // Notifies only on change; both frame types are raised because LastFrame reads the
                // same field.
                if (_firstFrame != value)
                {
                    _firstFrame = value;
                    NotifyFrameRetrieved(FrameType.FirstFrame);
                    NotifyFrameRetrieved(FrameType.LastFrame);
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
            // Last frame is the same image as the first, so listeners of either see one value.
            get { return FirstFrame; }
            set { FirstFrame = value; }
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
                // Replacing the collection raises SerialFrames, while later Add calls are seen
                // only through the collection's own change events.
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
        /// Load first frame.
        /// </summary>
        public override void LoadFirstFrame(int width, int height)
        {
            //load default frame and assign it to first frame.
            FirstFrame = LoadDefaultFrame();
        }

        /// <summary>
        /// Load last frame.
        /// </summary>
        public override void LoadLastFrame(int width, int height)
        {
            //do nothing here.
        }

        /// <summary>
        /// Load serial frames.
        /// When using this API, property SerialFrames will indicate the frames collection.
        /// </summary>
        public override void LoadSerialFrames(int width, int height, long start, long span, int count)
        {
            // Width and height are checked even though the image does not depend on them, keeping
            // the argument contract of the base API.
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }

            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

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

            // Repeat calls with the same span do nothing, so start and count never change the
            // result; only a new span reloads the image and rebuilds the list.
            if (_frameSpan != span)
            {
                _frameSpan = span;
                //get first frame, make it as the serial frame.
                LoadFirstFrame(width, height);
                CreateSerialFramesFromFirstFrame();
            }
        }

        private void CreateSerialFramesFromFirstFrame()
        {
            // Guards against the unset span of 0, which would divide by zero below.
            if (_frameSpan > 0)
            {
                SerialFrames = new ObservableCollection<FrameSource>();
                // Ceiling division of duration by span, e.g. duration 1000 and span 300 gives
                // (1000+299)/300 = 4 slots, so a partial tail still gets a slot.
                var count =(int)((RefTime.FrameCountToDuration(this.SourceItem.Duration, this.SourceItem.FrameRate) + _frameSpan - 1) / _frameSpan);
                for (var i = 0; i < count; i++)
                {
                    // Every slot holds the same FrameSource instance, and a null FirstFrame gives
                    // a list of nulls.
                    this.SerialFrames.Add(this.FirstFrame);
                }
            }
        }
        #endregion public APIs

        #region private methods

        /// <summary>
        /// Loads the default frame.
        /// </summary>
        /// <returns>The default frame.</returns>
        private FrameSource LoadDefaultFrame()
        {
            // Remembers the previous view type and then resets to Standard, so settings that match
            // neither branch below fall back to the normal image.
            ScreenViewType oldViewType = this._screenViewType;
            this._screenViewType = ScreenViewType.Standard;

            Uri displayUri = this._normalFrame;

            // Portrait 9x16 output still uses the normal image and differs only in view type, so
            // switching between standard and portrait also forces a reload.
            if (EditingSolution.GetEditingItem(EditingSolution.CurrentEditId).Setting.AspectRatio.Is9x16
                     && EditingSolution.GetEditingItem(EditingSolution.CurrentEditId).Setting.Resolution.IsPortraitVideo)
            {
                displayUri = this._normalFrame;
                this._screenViewType = ScreenViewType.Portrait;
            }
            else if (EditingSolution.GetEditingItem(EditingSolution.CurrentEditId).Setting.AspectRatio.IsWildScreen)
            {
                displayUri = this._widescreenFrame;
                this._screenViewType = ScreenViewType.Widescreen;
            }

            // Reloads when no frame exists yet or the aspect category changed; otherwise the
            // existing frame is returned, which prevents the FirstFrame setter from raising
            // notifications again.
            if (this.FirstFrame == null || oldViewType != this._screenViewType)
            {
                try
                {
                    return new FrameSource(displayUri);
                }
                catch (ArgumentException)
                {
                }
                catch (InvalidOperationException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                catch (System.IO.DirectoryNotFoundException)
                {
                }

                // Any of the four caught load errors yields null, leaving the provider with no
                // frame rather than throwing to the caller.
                return null;
            }
            else
            {
                return (FrameSource) this._firstFrame;
            }
        }
        #endregion private methods
    }
}
