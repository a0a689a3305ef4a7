/*
 * Wraps a COM media grabber and turns the frames it returns into WPF BitmapFrame images.
 * Initialize must run before Grab. It creates the COM object on first call and pushes the stored
 * width, height and black-frame setting into it. Later property sets reach the COM object only
 * while it exists. Subclasses bind the grabber to a real source and provide GrabToCache, which
 * returns null here. Dispose releases the COM object and clears the reference, so a later
 * Initialize starts with a fresh one.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using NEE;
using SelleVan.Assets.Interface;
using SelleVan.Common;

namespace SelleVan.AssetsManager.Frame
{
    public abstract class FrameGrabber : IDisposable
    {
        #region public Members

        /// <summary>
        /// Setting the width before Initialize only stores it, and Initialize then overwrites it
        /// with its own argument; the same holds for Height.
        /// </summary>
        public virtual int Width
        {
            get
            {
                return _width;
            }

            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                _width = value;
                if (_neGrabber != null)
                {
                    _neGrabber.FrameWidth = (uint)_width;
                }
            }
        }

        public virtual int Height
        {
            get
            {
                return _height;
            }

            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                _height = value;
                if (_neGrabber != null)
                {
                    _neGrabber.FrameHeight = (uint)_height;
                }
            }
        }

        public virtual bool IsSkipBlackFrame
        {
            get
            {
                return _isSkipBlackFrame;
            }
            set
            {
                _isSkipBlackFrame = value;
                if (_neGrabber != null)
                {
                    _neGrabber.IsSkipBlackVideo = _isSkipBlackFrame;
                }
            }
        }


        // Get or set the Id of frame's source. It usually is the check sum value of media file.
        // We can use the source id to save the cache.
        public virtual string SourceId
        {
            get
            {
                return _sourceId;
            }

            set
            {
                _sourceId = value;
            }
        }

        /// <summary>
        /// Null until Initialize has run and again after Dispose. Subclasses use it to bind a file
        /// or timeline after calling the base Initialize.
        /// </summary>
        public INeMediaGrabber MediaGrabber
        {
            get { return _neGrabber; }
        }

        #endregion public Members

        #region constructor

        protected FrameGrabber()
        {
        }

        public virtual bool Initialize(int width, int height)
        {
            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("width", "Invalid value.");
            }

            if (height <= 0)
            {
                throw new ArgumentOutOfRangeException("height", "Invalid value.");
            }

            _width = width;
            _height = height;

            try
            {
                if (_neGrabber == null)
                {
                    // The COM object is created once and reused, so calling Initialize again only
                    // reconfigures its size and options.
                    _neGrabber = new NeMediaGrabberClass();
                }

                // ARGB output is what the four-bytes-per-pixel size formula in CacheStorage
                // assumes.
                _neGrabber.FrameColor = NMDPixelFormat.NMDPF_ARGB;
                _neGrabber.FrameWidth = (uint)Width;
                _neGrabber.FrameHeight = (uint)Height;

                _neGrabber.IsSkipBlackVideo = IsSkipBlackFrame;

                _neGrabber.EnableRotation = false;

                return true;
            }
            catch (COMException comEx)
            {
                NVTrace.ErrorOutput(
                    "Fail to initialize Media Grabber. Exception: {0}, error code: {1}",
                    comEx.Message,
                    comEx.ErrorCode);
            }

            // Reached only after a COMException; other exception types reach the caller.
            return false;
        }

        #endregion constructor

        public virtual BitmapFrame Grab(long position)
        {
            if (position < 0)
            {
                throw new ArgumentOutOfRangeException("position");
            }

            if (_neGrabber == null)
            {
                throw new InvalidOperationException("The grabber is not initialized successfully.");
            }

            try
            {
                NMDGrabbedFrame neFrame = _neGrabber.Grab(position);
                BitmapFrame grabbedFrame = null;

                // Only image-type frames are converted. Any other frame type gives null, but its
                // data is still released below.
                if (neFrame.Type == NMDFrameType.NMDFT_Image && neFrame.frameData != null)
                {
                    grabbedFrame = AssetHelper.StreamToFrame(neFrame.frameData);
                }

                if (neFrame.frameData != null)
                {
                    // The frame data is a COM object, so it is released explicitly as soon as it
                    // has been converted.
                    if (Marshal.IsComObject(neFrame.frameData)) Marshal.ReleaseComObject(neFrame.frameData);
                    neFrame.frameData = null;
                }

                return grabbedFrame;
            }
            catch (Exception ex)
            {
                // Every failure during the grab is logged with the requested size and position and
                // becomes a null result, so callers must check for null rather than catch
                // exceptions.
                NVTrace.ErrorOutput(
                    "GrabFrame: width {0}, height {1}, at {2} millisecond.",
                    Width, Height, position);
                NVTrace.ExceptionOutput(ex);
            }

            return null;
        }

        /// <summary>
        /// Both GrabToCache overloads return null here; the subclasses provide the cache file
        /// logic.
        /// </summary>
        public virtual FrameSource GrabToCache(long position)
        {
            return null;
        }

        public virtual FrameSource GrabToCache(long position, string targetFile)
        {
            return null;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Nothing is released when disposing is false.
            if (disposing && _neGrabber != null)
            {
                if (Marshal.IsComObject(_neGrabber)) Marshal.ReleaseComObject(_neGrabber);
                _neGrabber = null;
            }
        }

        #endregion IDisposable

        #region private Members

        private string _sourceId;
        private int _width;
        private int _height;

        // Underlying object which does the real grabbing stuff.
        private INeMediaGrabber _neGrabber;
        private bool _isSkipBlackFrame;

        #endregion
    }
}
