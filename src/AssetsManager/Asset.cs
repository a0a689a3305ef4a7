/*
 * Base for media and effect assets: holds the name, thumbnail, media type, checksum, reference
 * count and favorite flag, and raises a property-change notification when a setter changes a
 * value. Each constructor picks a helper by runtime type, an EffectAssetHelper when the instance
 * is an EffectAsset and a MediaAssetHelper otherwise, and passes it to AssetId.NewID to obtain the
 * asset's id. Name changes go through ObjectUndoUnit so they can be undone. Thumbnail changes are
 * also published as a ThumbnailUpdatedEvent keyed by AssetID, and favorite changes are forwarded
 * to FavoriteHelper with the record from GetDataForSave.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Media;



using SelleVan.Common;
using SelleVan.Editing;
using SelleVan.Assets.Interface;
using SelleVan.Utilities.UndoRedo;
using SelleVan.AssetsManager;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Base class of asset providing basic asset information.
    /// </summary>
	public abstract class Asset : DataModel, ICloneable, IUndoableObject, IFavorite
	{
        protected string _name;
        protected ImageSource _image;
        protected FrameSource _thumbnailSource;
        protected MediaTypes _type;
        protected string _subGroupName;
        
        private int _refereceCount;

        protected AssetId _assetID;

        /// <summary>
        /// Only one of the two helpers is created, chosen by the constructor from the runtime type;
        /// the other stays null for the life of the asset.
        /// </summary>
        private EffectAssetHelper _effectAsset;

        private MediaAssetHelper _mediaAsset;
        
        /// <summary>
        /// Gets or sets the name of this object.
        /// </summary>
		public virtual string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (_name != value)
				{
					// The undo unit is recorded with the old value before _name is overwritten,
					// because the old value is what an undo has to restore.
					ObjectUndoUnit.SetProperty(this, "Name", _name, value);
					_name = value;
					NotifyPropertyChanged("Name");
				}
			}
		}

        /// <summary>
        /// Gets or sets thumbnail image associated with current asset.
        /// </summary>
        public virtual ImageSource Image
        {
            get { return _image; }
            internal set
            {
                if (_image != value)
                {
                    _image = value;
                    NotifyPropertyChanged("Image");
                }
            }
        }

        /// <summary>
        /// Gets or sets thumbnail image source associated with current asset.
        /// </summary>
        public virtual FrameSource ThumbnailSource
        {
            get { return _thumbnailSource; }
            internal set
            {
                if (_thumbnailSource != value)
                {
                    _thumbnailSource = value;

                    // The event is published before the property notification, so subscribers of
                    // ThumbnailUpdatedEvent get the new source under this asset's id.
                    EditingSolution.GetEvent<ThumbnailUpdatedEvent>().Publish(new ThumbnailUpdatedEventArgs(AssetID, _thumbnailSource));
                    NotifyPropertyChanged("ThumbnailSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets whole file check sum string.
        /// </summary>
        public string CheckSum { get; set; }

        /// <summary>
        /// Gets the media type of current asset.
        /// </summary>
        public MediaTypes MediaType
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Gets or sets the reference count.
        /// </summary>
        /// <example>
        /// ReferenceCount property is be changed according to the number of SubTrackClip on timeline.
        /// </example>
        public virtual int ReferenceCount
        {
            get
            {
                return _refereceCount;
            }
            set
            {
                // Negative and unchanged values are ignored silently: setting -1 when the count is
                // 2 leaves it at 2 and raises no notification.
                if (_refereceCount != value && value >= 0)
                {
                    _refereceCount = value;
                    NotifyPropertyChanged("ReferenceCount");
                }
            }
        }

        public virtual string SubGroupName
        {
            get
            {
                return _subGroupName;
            }
            set
            {
                _subGroupName = value;
            }
        }

        protected bool _isFavorite;
        public virtual bool IsFavorite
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
                    // Only a real change reaches FavoriteHelper: true adds the record from
                    // GetDataForSave and false removes it, so setting the same value twice does
                    // not add it twice.
                    if (_isFavorite)
                    {
                        FavoriteHelper.AddData(GetDataForSave(), false);
                    }
                    else
                    {
                        FavoriteHelper.RemoveData(GetDataForSave());
                    }

                    NotifyPropertyChanged("IsFavorite");
                }
            }
        }

        public AssetId AssetID
        {
            get { return _assetID; }
        }  

        protected Asset(MediaTypes type)
        {
            _type = type;

            // The type test uses the runtime type, so a derived EffectAsset gets an effect helper
            // even though this base constructor runs before the derived one.
            if (this is EffectAsset)
            {
                _effectAsset = new EffectAssetHelper()
                {
                    EffectAsset = this as EffectAsset
                };
                _assetID = AssetId.NewID(_effectAsset);
            }
            else
            {
                _mediaAsset = new MediaAssetHelper()
                {
                    MediaAsset = this
                };
                _assetID = AssetId.NewID(_mediaAsset);
            }
        }

        protected Asset(string name, MediaTypes type)
            : this(type)
        {
            _name = name;
        }

        protected Asset(string name, MediaTypes type, FrameSource thumbnailSource)
            : this(name, type)
        {
            _thumbnailSource = thumbnailSource;
        }

        protected Asset(Asset asset)
        {
            if (asset == null)
            {
                throw new ArgumentNullException("asset");
            }

            _name = asset._name;
            _thumbnailSource = asset._thumbnailSource;
            // A copy starts unreferenced whatever the source's count was, and its Image is not
            // copied; only the thumbnail source is shared.
            _refereceCount = 0;
            _type = asset._type;
            CheckSum = asset.CheckSum;

            if (this is EffectAsset)
            {
                _effectAsset = new EffectAssetHelper()
                {
                    EffectAsset = this as EffectAsset
                };
                // The source's AssetID is passed along with the new helper, so the copy's id is
                // created in relation to the original's.
                _assetID = AssetId.NewID(_effectAsset, asset.AssetID);
            }
            else
            {
                _mediaAsset = new MediaAssetHelper()
                {
                    MediaAsset = this
                };
                _assetID = AssetId.NewID(_mediaAsset, asset.AssetID);
            }
        }

        /// <summary>
        /// Clone a new object from current asset.
        /// </summary>
        /// <returns>A new cloned instance.</returns>
        public virtual object Clone()
        {
            throw new NotImplementedException("Not implemented.");
        }

        /// <summary>
        /// Undo History
        /// </summary>
		private WeakReference _undoHistory;

        /// <summary>
        /// Gets or sets the undo restore point history of this media asset instance.
        /// </summary>
        public History UndoHistory
        {
            get
            {
                // Held through a WeakReference so the asset does not keep a History alive; once it
                // has been collected, or was never set, the getter returns null.
                if (null == _undoHistory || !_undoHistory.IsAlive)
                {
                    return null;
                }
                return _undoHistory.Target as History;
            }
            set
            {
                _undoHistory = new WeakReference(value);
            }
        }

        #region IFavorite

        public virtual FavoriteData GetDataForSave()
        {
            throw new NotImplementedException("Not implemented.");
        }

        /// <summary>
        /// Only used in FavoriteHelper.LoadHistory
        /// </summary>
        public virtual void SetFavoriteInternal(bool isFavorite)
        {
            // Sets the flag and notifies without calling FavoriteHelper, so restoring saved state
            // does not add or remove the favorite record again.
            _isFavorite = isFavorite;
            NotifyPropertyChanged("IsFavorite");
        }

        #endregion
    }
}
