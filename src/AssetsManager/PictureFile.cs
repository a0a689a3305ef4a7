/*
 * Represents a still-image asset. Its size and orientation come from an ImageFormat, which the
 * copy constructor duplicates, and its duration falls back to the configured default picture
 * duration until one is set. Thumbnails are requested through FrameManager at a size no larger
 * than the picture, and results come back as events. Favorites span the whole duration, and a
 * duration of the picture's own is written to and read from XML as an inner clip. Copies also take
 * the AI tags, faces and places of the source's media asset.
 */
using System;
using System.Linq;
using System.Drawing;

using SelleVan.AssetsManager.Serialization;
using SelleVan.AssetsManager.Frame;
using SelleVan.Common;
using SelleVan.Assets;
using NEE;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Represents picture files.
    /// </summary>
    public class PictureFile : FileAsset, IFavorite
    {

        #region "Members"

        /// <summary>
        /// Gets the picture width of the current pictures.
        /// </summary>
        public int Width
        {
            get
            {
                // _imageFormat starts as an empty ImageFormat, so these getters only fail if null
                // was assigned through the setter.
                return this._imageFormat.Width;
            }
        }

        /// <summary>
        /// Gets the picture height of the current pictures.
        /// </summary>
        public int Height
        {
            get
            {
                return this._imageFormat.Height;
            }
        }

        public int Orientation
        {
            get
            {
                return this._imageFormat.Orientation;
            }
        }

        public override long Duration
        {
            get
            {
                // picture needs to read default duration from configuration.
                if (_duration < 0)
                    return ReadDefaultDurationFromConfig();

                // Reached when _duration is zero or more; a zero duration is returned as it is
                // rather than replaced by the default.
                return _duration;
            }
            set
            {
                base.Duration = value;
            }
        }

        /// <summary>
        /// Gets or sets the current image stream index.
        /// </summary>
        public int ImageStreamIndex
        {
            get
            {
                return this._imageStreamIndex;
            }

            set
            {
                if (this._imageStreamIndex != value)
                {
                    this._imageStreamIndex = value;
                    NotifyPropertyChanged("ImageStreamIndex");
                }
            }
        }

        public ImageFormat ImageFormat
        {
            get
            {
                return _imageFormat;
            }
            internal set
            { 
                _imageFormat = value;
                // Width and Height are read from the format, so both are announced along with
                // ImageFormat itself.
                NotifyPropertyChanged("Width");
                NotifyPropertyChanged("Height");
                NotifyPropertyChanged("ImageFormat");
            }
        }

        #endregion

        #region "Overrides"

        public PictureFile(string fileName)
            : base(MediaTypes.Image, fileName)
        { 
        }

        public PictureFile(string fileName, long duration)
            : base(MediaTypes.Image, fileName)
        {
            // FullName is assigned again after the base constructor, and Duration goes through the
            // property, so the given duration replaces the configured default.
            this.FullName = fileName;
            this.Duration = duration;
        }

        /// <summary>
        /// Initializes a new instance of the PictureFile class using the specified picture file.
        /// </summary>
        /// <param name="pictureFile">
        /// The specified picture file.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// pictureFile is a null reference(Nothing in visual Basic).
        /// </exception>
        public PictureFile(PictureFile pictureFile): base(pictureFile)
        {
            if(pictureFile == null)
            {
                throw new ArgumentNullException("pictureFile");
            }

            if (pictureFile._imageFormat != null)
            {
                // Built through ImageFormat's copy constructor, so the two pictures don't share
                // one format object; if the source has none, this keeps its fresh empty format.
                this._imageFormat = new ImageFormat(pictureFile._imageFormat);
            }
            this._imageStreamIndex = pictureFile._imageStreamIndex;

            CopyMediaAssetInfosFrom(pictureFile);
        }

        private void CopyMediaAssetInfosFrom(PictureFile srcPictureFile)
        {
            // Copies only when both pictures have an AssetID with a MediaAsset; otherwise nothing
            // is copied.
            if (srcPictureFile != null && srcPictureFile.AssetID != null && srcPictureFile.AssetID.MediaAsset != null
                && AssetID != null && AssetID.MediaAsset != null)
            {
                AssetID.MediaAsset.AITags = srcPictureFile.AssetID.MediaAsset.AITags;
                AssetID.MediaAsset.Faces = srcPictureFile.AssetID.MediaAsset.Faces;
                AssetID.MediaAsset.Place = srcPictureFile.AssetID.MediaAsset.Place;

                if (srcPictureFile.AssetID.MediaAsset.ListAITags != null)
                {
                    // Each list is copied into a new list, so later edits to one picture's lists
                    // leave the other's alone; a null source list leaves the target's list
                    // unchanged.
                    AssetID.MediaAsset.ListAITags = new System.Collections.Generic.List<string>();
                    AssetID.MediaAsset.ListAITags.AddRange(srcPictureFile.AssetID.MediaAsset.ListAITags);
                }

                if (srcPictureFile.AssetID.MediaAsset.ListFaceNames!= null)
                {
                    AssetID.MediaAsset.ListFaceNames = new System.Collections.Generic.List<string>();
                    AssetID.MediaAsset.ListFaceNames.AddRange(srcPictureFile.AssetID.MediaAsset.ListFaceNames);
                }

                if (srcPictureFile.AssetID.MediaAsset.ListPlaces != null)
                {
                    AssetID.MediaAsset.ListPlaces = new System.Collections.Generic.List<string>();
                    AssetID.MediaAsset.ListPlaces.AddRange(srcPictureFile.AssetID.MediaAsset.ListPlaces);
                }
            }
        }

        private static long ReadDefaultDurationFromConfig()
        {
            // Multiplies the configured picture duration by RefTime.Units. It is read again on
            // each call, so a change in configuration applies to every picture that has no
            // duration of its own.
            return AssetConfiguration.PictureDuration * RefTime.Units;
        }

        /// <summary>
        /// Returns the thumbnail size, using the picture's own size when it is smaller than the requested size in both dimensions.
        /// </summary>
        private Size GetActualThumbSize(Size original)
        {
            int width = original.Width;
            int height = original.Height;
            // Uses the picture's own size only when it is smaller in both dimensions. For example,
            // a 100x80 picture with a 160x120 request gives 100x80, but a 200x80 picture gives
            // 160x120 because its width is not smaller.
            if (ImageFormat.Width < original.Width
                && ImageFormat.Height < original.Height)
            {
                width = ImageFormat.Width;
                height = ImageFormat.Height;
            }
            System.Diagnostics.Debug.WriteLine("Picture GetThumbnail multi thread actual size:width:{0} height: {1}", width, height);
            return new Size(width, height);
        }

        internal override void LoadThumbnail()
        {
            // Requests a frame only when there is no thumbnail or its frame isn't available, so
            // calls made while a frame is available do nothing.
            if (this._thumbnailSource == null
                || !this._thumbnailSource.IsFrameAvailable())
            {
                Size thumbnailSize = GetActualThumbSize(new Size(160, 120));
                // The frame asks for position 0 at the thumbnail size, with the picture's own size
                // as the source size; results arrive through the completed and failed handlers.
                AssetFrame assetFrame = new AssetFrame(0, thumbnailSize, new Size(Width, Height));
                assetFrame.RetrieveCompleted += OnRetrieveCompleted;
                assetFrame.RetrieveFailed += OnRetrieveFailed;
                var grabber = new MediaFileGrabber(this.FullName, 0, -1, NMDStreamType.Video);
                grabber.IsSkipBlackFrame = true;
                FrameManager.Instance.RetrieveFrame(grabber, assetFrame);
            }
        }

        /// <summary>
        /// Creates a new Asset that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new SelleVan.AssetsManager.Asset that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            return new PictureFile(this);
        }

        public override FavoriteData GetDataForSave()
        {
            FavoriteData favoriteData = new FavoriteData();

            favoriteData.Type = FavoriteType.Picture;
            favoriteData.MarkIn = 0;
            // Duration may be the configured default when none was set.
            favoriteData.MarkOut = this.Duration;
            favoriteData.IsSubClip = false;

            // Sample files are saved under an ID from AssetHelper rather than their full path.
            if (!this.IsSampleFile)
            {
                favoriteData.ID = this.FullName;
            }
            else
            {
                favoriteData.ID = AssetHelper.GetSampleFileID(this.FullName);
            }

            return favoriteData;
        }

        private ImageFormat _imageFormat = new ImageFormat();

        private int _imageStreamIndex = -1;

        internal override MediaFile CloneToXMLFile()
        {
            MediaFile xmlFile = base.CloneToXMLFile();
            // Written only when the picture has its own duration above zero; a negative (unset) or
            // zero duration leaves no inner clip in the record.
            if (_duration > 0)
            {
                // The sub-clip is built on a throwaway empty VideoFile only to produce the XML
                // inner-clip record spanning 0 to _duration.
                SubClip innerClip = new SubClip(new VideoFile(""), true);
                innerClip.MarkIn = 0;
                innerClip.MarkOut = _duration;
                xmlFile.InnerClip = innerClip.CloneToXMLFile();
            }
            return xmlFile;
        }

        internal override void CloneFromXMLFile(MediaFile xmlFile)
        {
            base.CloneFromXMLFile(xmlFile);
            if (xmlFile.InnerClip != null)
            {
                // Restores the duration saved by CloneToXMLFile from the inner clip's Stop value.
                _duration = xmlFile.InnerClip.Stop;
            }
        }

        #endregion
    }
}
