/*
 * Describes one frame image by its location and a position, and loads the image lazily the first
 * time FrameImage is read, applying the chosen rotation and freezing the result. Each loaded frame
 * is registered in a static list, so ClearFrames can drop every cached image at once, and the next
 * read loads the file again. Width and Height go through FrameImage, so reading them, or writing
 * XML, triggers the load. XML storage keeps the location and the measured size, but reading
 * restores only the location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelleVan.Common;
using System.Windows.Media;

namespace SelleVan.Assets.Interface
{
    public sealed class FrameSource : IXmlSerializable
    {
        /// <summary>
        /// Lists frames that hold a loaded image. A frame is added only when its image is built, so
        /// it appears at most once between calls to ClearFrames.
        /// </summary>
        private static List<FrameSource> _tmpFrames = new List<FrameSource>(500);

        private BitmapImage _image;

        private Rotation _imageRotation;

        public Uri FrameOnLocal { get; set; }

        public ImageSource FrameImage
        {
            get
            {
                if (_image == null && this.FrameOnLocal != null)
                {
                    // A missing file is logged and reported as null, and nothing is cached, so a
                    // later read tries again once the file exists.
                    if (this.FrameOnLocal.IsFile && !File.Exists(this.FrameOnLocal.LocalPath))
                    {
                        NVTrace.ErrorOutput("Cannot find the thumbnail file {0}", this.FrameOnLocal.LocalPath);
                        return null;
                    }

                    try
                    {
                        _image = new BitmapImage();
                        _image.BeginInit();

                        // OnLoad makes EndInit read the whole stream, which is needed because the
                        // file stream is closed right afterwards at the end of the using block.
                        _image.CacheOption = BitmapCacheOption.OnLoad;
                        _image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        // Rotation is applied only while the image is built, so changing
                        // ImageRotation after a load has no effect until ClearFrames forces a
                        // reload.
                        _image.Rotation = _imageRotation;

                        if (this.FrameOnLocal.IsFile)
                        {
                            // ReadWrite sharing lets the file be read while other handles have it
                            // open for reading or writing.
                            using (FileStream fs = new FileStream(this.FrameOnLocal.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                _image.StreamSource = fs;
                                _image.EndInit();
                            }
                        }
                        else
                        {
                            _image.UriSource = this.FrameOnLocal;
                            _image.EndInit();
                        }
                        // Freezing makes the image read-only, so it can be used from other
                        // threads.
                        _image.Freeze();

                        _tmpFrames.Add(this);
                    }
                    catch (Exception e)
                    {
                        // A failed load is logged and the field is reset to null, so this read
                        // returns null and a later read tries again.
                        NVTrace.ErrorOutput("Fail to init BitmapImage. Exception: {0}", e.Message);
                        _image = null;
                    }
                }

                return _image;
            }
        }

        public long Position { get; set; }

        public int Width
        {
            get
            {
                if (this.FrameImage != null)
                {
                    // The cast truncates the image width, so 200.7 becomes 200; the result is 0
                    // when no image can be loaded.
                    return (int)this.FrameImage.Width;
                }

                return 0;
            }
        }

        public int Height
        {
            get
            {
                if (FrameImage != null)
                {
                    return (int)this.FrameImage.Height;
                }

                return 0;
            }
        }

        public Rotation ImageRotation
        {
            get
            {
                return _imageRotation;
            }

            set
            {
                _imageRotation = value;
            }
        }

        public bool IsFrameAvailable()
        {
            // Checks the local path on disk whatever the URI scheme is.
            if (this.FrameOnLocal == null || !File.Exists(this.FrameOnLocal.LocalPath))
            {
                return false;
            }

            return true;
        }

        public void WriteXml(XmlWriter writer)
        {
            // FrameOnLocal has to be set, because its LocalPath is read without a null check.
            writer.WriteStartElement("FrameOnLocal");
            writer.WriteString(this.FrameOnLocal.LocalPath);
            writer.WriteEndElement();

            // Width and Height are measured from the loaded image, so writing them loads it; 0 is
            // written when it cannot be loaded.
            writer.WriteStartElement("Width");
            writer.WriteValue(this.Width);
            writer.WriteEndElement();

            writer.WriteStartElement("Height");
            writer.WriteValue(this.Height);
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            // An empty wrapper element is consumed and FrameOnLocal stays null.
            bool empty = reader.IsEmptyElement;

            reader.Read();
            if (empty)
            {
                return;
            }

            reader.ReadStartElement("FrameOnLocal");
            string framePath = reader.ReadString();
            // new Uri needs an absolute path or URI here; a relative string throws
            // UriFormatException.
            this.FrameOnLocal = new Uri(framePath);
            reader.ReadEndElement();

            // The stored size is read and discarded, because Width and Height are always measured
            // from the image.
            reader.ReadStartElement("Width");
            reader.ReadString();
            reader.ReadEndElement();

            reader.ReadStartElement("Height");
            reader.ReadString();
            reader.ReadEndElement();

            // Closes the wrapper element that the first Read stepped into.
            reader.ReadEndElement();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The string is parsed with new Uri, so it has to be absolute; the Uri-taking constructors
        /// reject null instead.
        /// </summary>
        public FrameSource(string framePath)
        {
            this.FrameOnLocal = new Uri(framePath);
            this.Position = 0L;
        }

        public FrameSource(string framePath, long position)
        {
            this.FrameOnLocal = new Uri(framePath);
            this.Position = position;
        }

        public FrameSource(Uri frameOnLocal)
        {
            if (frameOnLocal == null) throw new ArgumentNullException("frameOnLocal");

            this.FrameOnLocal = frameOnLocal;
            this.Position = 0L;
        }

        public FrameSource(Uri frameOnLocal, long position)
        {
            if (frameOnLocal == null) throw new ArgumentNullException("frameOnLocal");

            this.FrameOnLocal = frameOnLocal;
            this.Position = position;
        }

        /// <summary>
        /// Leaves FrameOnLocal null, so FrameImage returns null and IsFrameAvailable returns false
        /// until a location is set.
        /// </summary>
        public FrameSource()
        {
            this.Position = 0L;
        }

        /// <summary>
        /// Drops every cached image so each frame reloads on its next read; the frames keep their
        /// location and rotation.
        /// </summary>
        public static void ClearFrames()
        {
            foreach (FrameSource frame in _tmpFrames)
            {
                if (frame != null)
                {
                    frame._image = null;
                }
            }

            _tmpFrames.Clear();
        }
    }
}
