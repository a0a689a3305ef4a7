/*
 * Represents a time range, in milliseconds, within a parent AVFile, and keeps it in step with undo
 * history, favorites and thumbnails. MarkIn and MarkOut setters record an undo step and rewrite
 * the favorite entry, which is keyed on the range. Changing MarkIn also re-grabs the thumbnail.
 * LoadThumbnail asks FrameManager for the frame at MarkIn. The result comes back through
 * OnRetrieveCompleted and is applied on the model dispatcher thread. Serialization goes through
 * CloneToXMLFile and CloneFromXMLFile, and copies go through the copy constructor or MakeCopy.
 * Both copy paths clamp the stop point to the parent's MediaDuration.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;


using NEE;
using System.Globalization;

using SelleVan.Common;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Frame;
using SelleVan.AssetsManager.Serialization;
using SelleVan.NVResources;
using SelleVan.Utilities.UndoRedo;

using Color = System.Windows.Media.Color;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// SubClip Class
    /// </summary>
    public class SubClip : Asset, IFavorite
    {
        #region Member

        /// <summary>
        /// Parent asset.
        /// </summary>
        protected AVFile _asset;

        /// <summary>
        /// Start point, relaive to video, millisecond
        /// </summary>
        protected long _start;

        /// <summary>
        /// End point, relative to video, millisecond
        /// </summary>
        protected long _stop;

        /// <summary>
        /// Two independent labels, a color and a LabelType; each has its own undoable property.
        /// </summary>
        protected Color _label;
        protected LabelType _label2;

        // Flag of inner subclip.
        private bool _isInner;

        #endregion

        #region Public Property

        /// <summary>
        /// Start of the range in milliseconds; the thumbnail is taken from the frame at this point.
        /// </summary>
        public long MarkIn
        {
            get { return _start; }

            set
            {
                if (_start != value)
                {
                    ObjectUndoUnit.SetProperty(this, "MarkIn", _start, value);

                    // The favorite entry is captured before and after the change so the stored
                    // entry can be replaced with one carrying the new range.
                    FavoriteData oldData = GetDataForSave();

                    _start = value;

                    UpdateFavourateInfomation(oldData, GetDataForSave());

                    NotifyPropertyChanged("MarkIn");

                    // Only MarkIn reloads the thumbnail, because the thumbnail is the frame at
                    // MarkIn; MarkOut's setter does not.
                    LoadThumbnail();
                }
            }
        }

        /// <summary>
        /// End of the range in milliseconds. The setter does not check it against MarkIn or the
        /// media length; TrimTo and the constructors do that.
        /// </summary>
        public long MarkOut
        {
            get { return _stop; }

            set
            {
                if (_stop != value)
                {
                    ObjectUndoUnit.SetProperty(this, "MarkOut", _stop, value);

                    FavoriteData oldData = GetDataForSave();

                    _stop = value;

                    UpdateFavourateInfomation(oldData, GetDataForSave());

                    NotifyPropertyChanged("MarkOut");
                }
            }
        }
        
        /// <summary>
        /// Special label.
        /// </summary>
        public Color Label
        {
            get { return _label; }
            set
            {
                if (_label != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Label", _label, value);
                    _label = value;
                    NotifyPropertyChanged("Label");
                }
            }
        }

        /// <summary>
        /// Special label.
        /// </summary>
        public LabelType Label2
        {
            get { return _label2; }
            set
            {
                if (_label2 != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Label2", _label2, value);
                    _label2 = value;
                    NotifyPropertyChanged("Label2");
                }
            }
        }

        /// <summary>
        /// Duration of the subclip.
        /// </summary>
        public long Duration
        {
            get { return _stop - _start; }
        }
     
        /// <summary>
        /// AVFile in which the SubClip can be found
        /// </summary>
        /// <value>The file asset.</value>
        public AVFile FileAsset
        {
            get { return _asset; }
            internal set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _asset = value;
            }
        }

        /// <summary>
        /// Name of subclip.
        /// </summary>
        public override string Name
        {
            get
            {
                // If the name is not empty, return it directly.
                if (!String.IsNullOrEmpty(_name))
                {
                    return this._name;
                }

                // Default name of subclip
                int no = (_asset != null ? _asset.SubClips.IndexOf(this) : 0) + 1;

                string name;

                if(_asset != null)
                {
                    int pos = _asset.Name.LastIndexOf('.');

                    // pos > 0 keeps a name that only starts with a dot, such as ".clip", whole.
                    if (pos > 0)
                    {
                        name = _asset.Name.Substring(0, pos);
                    }
                    else
                    {
                        name = _asset.Name;
                    }
                }
                else
                {
                    name = Strings.AssetsManagerSubClipDefaultName;
                }
                
                name = name + "_" + no.ToString(CultureInfo.InvariantCulture);

                return name;
            }

            set
            {
                // Assigning an empty name when none is set does nothing, so the clip keeps its
                // computed default name.
                if(String.IsNullOrEmpty(this._name) && String.IsNullOrEmpty(value))
                {
                    return;
                }

                base.Name = value;
            }
        }

        /// <summary>
        /// Display thumbnail of this asset
        /// </summary>
        public override FrameSource ThumbnailSource
        {
            get
            {
                // A clip starting at 0, or any audio clip, shows the parent file's own thumbnail
                // instead of a grabbed frame.
                if (MarkIn == 0 || this.FileAsset.MediaType == MediaTypes.Audio)
                {
                    return this.FileAsset.ThumbnailSource;
                }
                
                return base.ThumbnailSource;
            }

            internal set
            {
                base.ThumbnailSource = value;
            }
        }

        public bool IsInnerClip
        {
            get
            {
                return _isInner;
            }
        }

        /// <summary>
        /// Is the Subclip in favorites group.
        /// </summary>
        public override bool IsFavorite
        {
            get
            {
                return _isFavorite;
            }
            set
            {
                if (_isFavorite != value)
                {
                    _isFavorite = value;

                    // Making an inner clip a favorite first marks the parent file as a favorite
                    // too.
                    if (_isFavorite)
                    {
                        // Add inner clip to favorites, inner clip is favorite
                        if (!_asset.IsFavorite)
                        {
                            _asset.IsFavorite = true;
                        }

                        FavoriteHelper.AddData(GetDataForSave(), true);
                    }
                    else
                    {
                        FavoriteHelper.RemoveData(GetDataForSave(), 0);
                    }
                    
                    NotifyPropertyChanged("IsFavorite");
                }
            }
        }

        /// <summary>
        /// AssetReferenceCount for subclip
        /// </summary>
        public override int ReferenceCount
        {
            // The count lives on the parent file, so every subclip of one file shares and changes
            // the same value.
            get
            {
                return this.FileAsset.ReferenceCount;
            }
            set
            {
                this.FileAsset.ReferenceCount = value;
            }
        }
        #endregion

        #region ctor

        /// <summary>
        /// Requires 0 &lt;= start &lt; stop &lt;= asset.MediaDuration. For example, with a 10000 ms
        /// file, (2000, 5000) is accepted and (2000, 12000) throws.
        /// </summary>
        public SubClip(AVFile asset, long start, long stop)
            : base(asset.MediaType)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            if (start < 0 || stop > asset.MediaDuration || start >= stop)
            {
                throw new ArgumentOutOfRangeException("stop");
            }

            _asset = asset;
            _start = start;
            _stop = stop;

            LoadThumbnail();
        }

        /// <summary>
        /// Covers the whole file, from 0 to asset.Duration, and takes the file's name, so Name
        /// returns it directly. No thumbnail is loaded here.
        /// </summary>
        public SubClip(AVFile asset, bool isInner)
            : base(asset.MediaType)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            _asset = asset;
            _start = 0;
            _stop = asset.Duration;
            _isInner = isInner;
            _name = asset.Name;            
        }

        /// <summary>
        /// Copies a clip onto a possibly different parent. A clip that ran to the end of its source
        /// file is made to run to the end of the new parent. For example, a 0–10000 clip from a
        /// 10000 ms file becomes 0–8000 on an 8000 ms parent and 0–12000 on a 12000 ms one. Any
        /// other stop point is kept, clamped to the new parent's MediaDuration.
        /// </summary>
        public SubClip(AVFile parentAsset, SubClip subClip)
            : base(subClip)
        {
            if (parentAsset == null)
            {
                throw new ArgumentNullException("parentAsset");
            }

            if (subClip == null)
            {
                throw new ArgumentNullException("subClip");
            }

            _asset = parentAsset;            

            _start = subClip._start;

            if (subClip._stop > _asset.MediaDuration || subClip.FileAsset.MediaDuration == subClip._stop)
            {
                _stop = _asset.MediaDuration;
            }
            else
            {
                _stop = subClip._stop;
            }

            _name = subClip._name;
            _label = subClip._label;
            _label2 = subClip._label2;
            _isInner = subClip._isInner;

            // The copied thumbnail belongs to another file. Clearing it stops LoadThumbnail from
            // reusing it through the MarkIn == 0 shortcut.
            if (subClip.FileAsset != parentAsset)
            {
                _thumbnailSource = null;
            }

            LoadThumbnail();
        }
        #endregion

        private void LoadThumbnail()
        {
            // Frames are only grabbed for video files that exist on disk; other clips keep
            // whatever thumbnail they have.
            if (FileAsset.MediaType != MediaTypes.Video || !File.Exists(FileAsset.FullName))
            {
                return;
            }

            // Thumbnail is from the same file asset.
            if (MarkIn == 0 && _thumbnailSource != null && _thumbnailSource.IsFrameAvailable())
            {
                NotifyPropertyChanged("ThumbnailSource");
            }
            else
            {
                VideoFile videoFile = this.FileAsset as VideoFile;

                if (videoFile != null)
                {
                    Size thumbSize = GetActualThumbSize(videoFile, new Size(160, 120));

                    Size displaySize = FormatSettings.ConvertAspectRatioToSize(videoFile.VideoFormat.AspectRatio);
                    // Thumbnail size is capped at 160x120. The display size comes from the
                    // format's aspect ratio, falling back to the video's pixel size when no ratio
                    // is set.
                    if (displaySize.IsEmpty)  // if aspect ratio is set to be unkown, we use the physical size instead
                    {
                        displaySize = new Size(videoFile.VideoFormat.Width, videoFile.VideoFormat.Height);
                    }

                    // Real video, call grabber to get thumbnail
                    AssetFrame frame = new AssetFrame(MarkIn, thumbSize, displaySize);
                    // Retrieval is asynchronous; the result arrives through one of these two
                    // handlers, and both are detached when either runs.
                    frame.RetrieveCompleted += OnRetrieveCompleted;
                    frame.RetrieveFailed += OnRetrieveFailed;

                    FrameManager.Instance.RetrieveFrame(new MediaFileGrabber(FileAsset.FullName,
                        videoFile.AssetID.MediaAsset.FrameRate.DoubleValue,
                        videoFile.VideoStreamIndex, NMDStreamType.Video),
                        frame);
                }
            }
        }

        /// <summary>
        /// Retrieve completed.
        /// </summary>
        private void OnRetrieveCompleted(object sender, EventArgs e)
        {
            AssetFrame frame = sender as AssetFrame;
            if (frame != null)
            {
                // Both handlers are removed so the frame no longer refers to this clip and cannot
                // call it a second time.
                frame.RetrieveCompleted -= OnRetrieveCompleted;
                frame.RetrieveFailed -= OnRetrieveFailed;
            }

            Action setThumbnail = delegate()
            {
                if (MediaType == MediaTypes.Video && frame.FrameSource != null)
                {
                    // The grabbed frame is turned to match the media's rotation. Only values close
                    // to 90, 180 or 270 degrees are applied; any other value leaves the frame
                    // unrotated.
                    double rotation = this.AssetID.MediaAsset.Rotation;
                    if (DoubleUtilities.AreClose(rotation, 90))
                    {
                        frame.FrameSource.ImageRotation = Rotation.Rotate90;
                    }
                    else if (DoubleUtilities.AreClose(rotation, 180))
                    {
                        frame.FrameSource.ImageRotation = Rotation.Rotate180;
                    }
                    else if (DoubleUtilities.AreClose(rotation, 270))
                    {
                        frame.FrameSource.ImageRotation = Rotation.Rotate270;
                    }
                }

                this.ThumbnailSource = frame.FrameSource;
            };

            // The retrieval callback may arrive on another thread; setting ThumbnailSource is
            // marshalled to the model dispatcher.
            if (ModelDispatcher.CheckAccess())
            {
                setThumbnail();
            }
            else
            {
                ModelDispatcher.BeginInvoke(setThumbnail);
            }
        }

        /// <summary>
        /// Retrieve failed.
        /// </summary>
        private void OnRetrieveFailed(object sender, EventArgs e)
        {
            AssetFrame frame = sender as AssetFrame;
            if (frame != null)
            {
                frame.RetrieveCompleted -= OnRetrieveCompleted;
                frame.RetrieveFailed -= OnRetrieveFailed;
            }
        }

        /// <summary>
        /// Uses the video's own size only when it is smaller than the limit in both dimensions. For
        /// example, 120x90 stays 120x90 under 160x120, while 640x100 gives 160x120.
        /// </summary>
        private Size GetActualThumbSize(VideoFile videoFile, Size original)
        {
            int frameWidth = original.Width;
            int frameHeight = original.Height;
            if(videoFile != null)
            {                
                if (videoFile.VideoFormat.Width < original.Width && videoFile.VideoFormat.Height < original.Height)
                {
                    frameWidth = videoFile.VideoFormat.Width;
                    frameHeight = videoFile.VideoFormat.Height;
                }
            }

            return new Size(frameWidth, frameHeight);
        }

        private void UpdateFavourateInfomation(FavoriteData oldData, FavoriteData newData)
        {
            // The entry is rewritten for a clip that is a favorite itself, or for an inner clip
            // whose parent file is a favorite.
            if (IsFavorite || (IsInnerClip && _asset.IsFavorite))
            {
                FavoriteHelper.RemoveData(oldData, 0);
                FavoriteHelper.AddData(newData, false);
            }
        }
        #region Public Method

        /// <summary>
        /// The default name depends on the clip's position in the parent's list, so a change of
        /// position must raise a Name change.
        /// </summary>
        internal void NotifyIndexChanged()
        {
            NotifyPropertyChanged("Name");
        }

        /// <summary>
        /// Checks start &gt;= 0 and start &lt; stop, then clamps stop to the media length. It sets
        /// MarkIn and MarkOut through their setters, so each records its own undo step and favorite
        /// update, and then raises "Start_End".
        /// </summary>
        public void TrimTo(long start, long stop)
        {
            if (start < 0)
            {
                throw new ArgumentOutOfRangeException("start");
            }

            if (start >= stop)
            {
                throw new InvalidOperationException("Stop position should larger than start.");
            }

            if (stop > _asset.MediaDuration)
            {
                stop = _asset.MediaDuration;
            }

            MarkIn = start;
            MarkOut = stop;

            NotifyPropertyChanged("Start_End");
        }

        public override object Clone()
        {
            return new SubClip(_asset, this);
        }

        /// <summary>
        /// Like the copy constructor but fills this existing instance and keeps its parent. Fields
        /// are written directly, so no undo step, favorite update or property notification happens;
        /// only the thumbnail is reloaded.
        /// </summary>
        internal void MakeCopy(SubClip subClip)
        {
            _start = subClip._start;

            if (subClip._stop > _asset.MediaDuration || subClip.FileAsset.MediaDuration == subClip._stop)
            {
                _stop = _asset.MediaDuration;
            }
            else
            {
                _stop = subClip._stop;
            }

            _name = subClip._name;
            _label = subClip._label;
            _label2 = subClip._label2;
            _isInner = subClip._isInner;

            LoadThumbnail();
        }

        /// <summary>
        /// Saves the raw _name, which may be empty, so a clip without a set name gets its default
        /// name again after loading.
        /// </summary>
        internal Serialization.SubClip CloneToXMLFile()
        {
            return new Serialization.SubClip()
            {
                Name = this._name,
                Label2 = this._label2,
                Start = this._start,
                Stop = this._stop,                
            };
        }

        /// <summary>
        /// Goes through the property setters, so loading records undo steps, updates favorites and
        /// raises notifications. An empty saved name leaves the default naming in place.
        /// </summary>
        internal void CloneFromXMLFile(Serialization.SubClip xmlClip)
        {
            this.Name = xmlClip.Name;
            this.Label2 = xmlClip.Label2;
            this.MarkIn = xmlClip.Start;
            this.MarkOut = xmlClip.Stop;
        }

        #endregion

        #region Favorite Operation

        public override FavoriteData GetDataForSave()
        {
            // Any parent that is not video is stored as an audio favorite.
            FavoriteData favoriteData = new FavoriteData();

            // Type
            if (_asset.MediaType == MediaTypes.Video)
            {
                favoriteData.Type = FavoriteType.Video;
            }
            else
            {
                favoriteData.Type = FavoriteType.Audio;
            }

            // MarkIn, MarkOut
            favoriteData.MarkIn = MarkIn;
            favoriteData.MarkOut = MarkOut;

            // IsInnerClip
            favoriteData.IsSubClip = !IsInnerClip;

            // ID
            if (!_asset.IsSampleFile)
            {
                favoriteData.ID = _asset.FullName;
            }
            else
            {
                favoriteData.ID = AssetHelper.GetSampleFileID(_asset.FullName);
            }

            return favoriteData;
        }

        #endregion
    }
}
