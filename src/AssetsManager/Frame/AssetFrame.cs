/*
 * Describes one frame request: a timeline position and a target size fitted to an aspect ratio,
 * plus events that fire when a FrameSource is assigned. Static helpers encode a WPF bitmap to a
 * JPEG file and wrap its path in a FrameSource. GetGrayFrameSource builds or reuses a gray copy of
 * an image in the application cache folder, named from the MD5 value of the source path.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using NEE;

using SelleVan.Assets.Interface;
using SelleVan.Common;

namespace SelleVan.AssetsManager.Frame
{
    public sealed class AssetFrame
    {
        private long _position;
        /// <summary>
        /// Gets the Position of the frame in the Asset's timeline.
        /// </summary>
        /// <value>The position.</value>
        public long Position
        {
            get { return _position; }
        }

        private Size _targetSize;
        /// <summary>
        /// Gets the actual size of the frame images that will be retrieved.
        /// </summary>
        /// <value>The actual size.</value>
        public Size TargetSize
        {
            get { return _targetSize; }
        }

        private FrameSource _frameSource;
        /// <summary>
        /// Gets the source location for the retrieved frame.
        /// </summary>
        /// <value>The frame source.</value>
        public FrameSource FrameSource
        {
            get { return _frameSource; }
            internal set
            {
                if (_frameSource != value)
                {
                    _frameSource = value;
                }

                // Events fire on every assignment, even when the value is unchanged: null raises
                // RetrieveFailed, a source with an available frame raises RetrieveCompleted, and a
                // source without one raises nothing.
                if (value == null && RetrieveFailed != null)
                {
                    RetrieveFailed.Invoke(this, new EventArgs());
                }
                else if (value != null && value.IsFrameAvailable() && RetrieveCompleted != null)
                {
                    RetrieveCompleted.Invoke(this, new EventArgs());
                }
            }
        }

        public event EventHandler RetrieveCompleted;

        public event EventHandler RetrieveFailed;

        public AssetFrame(long position, Size targetSize, Size aspectRatio)
        {
            // Negative positions, an empty target size and an empty aspect ratio are all rejected
            // before any size is computed.
            if (position < 0)
                throw new ArgumentOutOfRangeException("position");

            if (targetSize.IsEmpty)
                throw new ArgumentException("The target size cannot be empty.", "targetSize");

            if (aspectRatio.IsEmpty)
                throw new ArgumentException("The aspect ratio cannot be empty.", "aspectRatio");

            _position = position;
            CalculateActualSize(targetSize, aspectRatio);
        }

        /// <summary>
        /// This method calculates the actual size for internal frame retrieval.
        /// </summary>
        private void CalculateActualSize(Size size, Size aspectRatio)
        {
            // Cross-multiplication compares the box's width/height with the ratio without
            // fractions; an exact match keeps the requested size, e.g. 160x120 at 4:3 (480 = 480).
            if (size.Width * aspectRatio.Height == size.Height * aspectRatio.Width)
            {
                _targetSize = size;
                return;
            }

            // A box wider than the ratio keeps its height and narrows its width, e.g. 200x100 at
            // 4:3 gives 133x100; a taller box keeps its width, e.g. 160x120 at 16:9 gives 160x90.
            // Integer division rounds down.
            if (size.Width * aspectRatio.Height > size.Height * aspectRatio.Width)
            {
                // width / height > aspectratio
                _targetSize.Width = size.Height * aspectRatio.Width / aspectRatio.Height;			// using height
                _targetSize.Height = size.Height;
            }
            else
            {
                _targetSize.Width = size.Width;
                _targetSize.Height = size.Width * aspectRatio.Height / aspectRatio.Width;		// using width
            }

            // Clamps each side to at least 1 pixel, so a very thin box or an extreme ratio never
            // yields a zero dimension.
            if (_targetSize.Height == 0)
                _targetSize.Height = 1;

            if (_targetSize.Width == 0)
                _targetSize.Width = 1; 
        }


        /// <summary>
        /// Same as the three-argument overload with position 0.
        /// </summary>
        public static FrameSource TryCreateJPGFromBitmap(BitmapSource bmp, string framePath)
        {
            return TryCreateJPGFromBitmap(bmp, framePath, 0);
        }

        /// <param name="position">frame position for frame check</param>
        public static string TryCreateJPGFromBitmapEx(BitmapSource bmp, string framePath, long position)
        {
            // Returns the written path instead of a FrameSource, or null when any exception
            // occurs.
            FileStream fs = null;
            try
            {
                JpegBitmapEncoder jpg = new JpegBitmapEncoder();
                jpg.Frames.Add(BitmapFrame.Create(bmp));
                fs = File.Open(framePath, FileMode.Create);
                jpg.Save(fs);
                fs.Close();
                return framePath;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Encodes the bitmap as a single-frame JPEG at framePath and returns a FrameSource for it
        /// at the given position. Argument, unsupported-format, I/O and access errors return null,
        /// and other exceptions propagate. The stream is closed in the try block and again in
        /// finally, so it is closed whether encoding succeeds or fails.
        /// </summary>
        public static FrameSource TryCreateJPGFromBitmap(BitmapSource bmp, string framePath, long position)
        {
            FileStream fs = null;
            try
            {
                JpegBitmapEncoder jpg = new JpegBitmapEncoder();
                jpg.Frames.Add(BitmapFrame.Create(bmp));
                fs = File.Open(framePath, FileMode.Create);
                jpg.Save(fs);
                fs.Close();

                return new FrameSource(framePath, position);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        public static FrameSource GetGrayFrameSource(string imagePath)
        {
            try
            {
                // The gray copy's name depends only on the MD5 value of the source path, so one
                // source always maps to the same cache file, and an existing file is reused as it
                // is.
                string grayImagePath = 
                    string.Format(
                        CultureInfo.InvariantCulture, 
                        "{0}\\{1}_Gray.{2}", 
                        AppData.AppDataCacheFolder, 
                        AssetHelper.GetMD5Value(imagePath),
                        "thmb");
                if (!File.Exists(grayImagePath))
                {
                    // The gray image is built through a FormatConvertedBitmap configured between
                    // BeginInit and EndInit, and Freeze makes it read-only before it is encoded.
                    FormatConvertedBitmap bmpConverted = new FormatConvertedBitmap();
                    bmpConverted.BeginInit();
                    bmpConverted.Source = new BitmapImage(new Uri(imagePath));
                    bmpConverted.DestinationFormat = PixelFormats.Gray32Float;
                    bmpConverted.EndInit();
                    bmpConverted.Freeze();

                    // A null from the JPEG helper is passed straight through, so callers get null
                    // for write failures as well as for the argument and invalid-operation errors
                    // caught here.
                    return TryCreateJPGFromBitmap(bmpConverted, grayImagePath);
                }
                else
                {
                    return new FrameSource(grayImagePath);
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
