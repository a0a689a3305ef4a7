/*
 * Models an image file asset with width, height, aspect ratio, stream format and color depth. When
 * no duration is set, Duration falls back to a configured picture length. The IsFavorite setter
 * records undo on the current editing item. It then queues, on the UI dispatcher, an add or remove
 * in the favorites group of the Background or Graphics category, picked by whichever category's
 * All group holds this exact instance. GetDataForSave uses the same membership tests to pick the
 * favorite type. XML round-tripping is limited to name, full name and checksum.
 */
using SelleVan.Common;
using SelleVan.Assets;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Serialization;
using SelleVan.Utilities.UndoRedo;
using SelleVan.AssetsManager.Frame;
using SelleVan.NVResources;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using SelleVan.Utilities.Logging;
using System;
using System.Windows.Threading;


namespace SelleVan.AssetsManager
{
    /// <summary>
    /// this class represent an image file used by program.
    /// </summary>
    public sealed class GraphicsAsset : FileAsset, IFavorite
    {
        #region private member
        private int _width;
        private int _height;
        private AspectRatio _aspectRatio;
        private VMDStreamFormat _streamFormat;
        /// <summary>
        /// -1 means no color depth has been set.
        /// </summary>
        private int _colorDepth = -1;
        private bool _canUse;
        /// <summary>
        /// Stored and returned unchanged; no other code in this class reads it.
        /// </summary>
        private int _packageAffiliation;
        #endregion

        #region properties
        /// <summary>
        /// image width 

        /// </summary>
        public int Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    NotifyPropertyChanged(nameof(Width));
                }
            }
        }

        /// <summary>
        /// image height 
        /// </summary>
        public int Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    NotifyPropertyChanged(nameof(Height));
                }
            }
        }

        /// <summary>
        /// image aspect ratio
        /// </summary>
        public AspectRatio AspectRatio
        {
            get { return _aspectRatio; }
            internal set
            {
                if (_aspectRatio != value)
                {
                    _aspectRatio = value;
                    NotifyPropertyChanged(nameof(AspectRatio));
                }
            }
        }

        public override long Duration 
        { 
            get
            {
                // Zero or negative, including the -1 set by the constructors, means unset. For
                // example, with PictureDuration 5 the getter returns 5 × RefTime.Units, and the
                // backing field stays unchanged.
                if (_duration <= 0)
                {
                    return AssetConfiguration.PictureDuration * RefTime.Units;
                }
                return _duration;
            }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    NotifyPropertyChanged(nameof(Duration));
                }
            }
        }
        
        /// <summary>
        /// image's used stream format
        /// </summary>
        public VMDStreamFormat StreamFormat
        {
            get { return _streamFormat; }
            set
            {
                if (_streamFormat != value)
                {
                    _streamFormat = value;
                    NotifyPropertyChanged(nameof(StreamFormat));
                }
            }
        }

        /// <summary>
        /// image color depth.
        /// </summary>
        public int ColorDepth
        {
            get { return _colorDepth; }
            set
            {
                if (_colorDepth != value)
                {
                    _colorDepth = value;
                    NotifyPropertyChanged(nameof(ColorDepth));
                }
            }
        }

        /// <summary>
        /// Graphic type name, it's the name of directory in which it's located.
        /// </summary>
        public string GraphicTypeName { get; set; }

        /// <summary>
        /// Special property used in Background only. the name of group in which it's located
        /// </summary>
        public string GroupName { get; set; }

        public bool CanUse {
            get { return _canUse; }
            set 
            {
                _canUse = value;
            }
        }

        #endregion
        public override bool IsFavorite
        {
            get
            {
                return _isFavorite;
            }
            set
            {
                // Undo is recorded only when an editing item is open and the value really changes.
                // Unlike the effect asset, the group update and notification below run even when
                // the value is the same.
                if (Editing.EditingSolution.Manager.CurrentItem != null && _isFavorite != value)
                {
                    UndoHistory = Editing.EditingSolution.Manager.CurrentItem.History;
                    ObjectUndoUnit.SetProperty(this, nameof(IsFavorite), _isFavorite, value);
                }
                _isFavorite = value;
                CategoryType type = CategoryType.Unknown;
                // Backgrounds are checked first, so an instance found in both All groups is
                // treated as a background.
                if (IsBelongToBackgrounds())
                {
                    type = CategoryType.Background;
                }
                else if (IsBelongToClipArt())
                {
                    type = CategoryType.Graphics;
                }

                if (type != CategoryType.Unknown)
                {
                    // The group update is queued on the UI dispatcher. The lambda reads
                    // _isFavorite when it runs, so after quick toggles the value current at that
                    // time is applied.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,new Action(() =>
                    {
                        foreach (StaticGroup group in CategoryManager.Instance.GetCategory(type).Groups)
                        {
                            // Only the first editable group flagged as favorites is updated; the
                            // return ends the loop after that group.
                            if (group is EditableGroup && ((EditableGroup)group).IsFavoritesGroup == true)
                            {
                                if (_isFavorite == true)
                                {
                                    ((EditableGroup)group).AddAssetToFavorite(this);
                                }
                                else
                                {
                                    ((EditableGroup)group).RemoveAssetFromFavorite(this);
                                }
                                return;
                            }
                        }
                    }));
                }
                NotifyPropertyChanged(nameof(IsFavorite));
            }
        }

        /// <summary>
        /// Used by undo redo to add graphics.
        /// </summary>
        public int PackageAffiliation
        {
            get { return _packageAffiliation; }
            set
            {
                _packageAffiliation = value;
            }
        }

        #region methods
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="fullName"></param>
        internal GraphicsAsset(string fullName)
            : base(MediaTypes.Graphics, fullName)
        {
            // Marks the duration as unset, so Duration returns the configured picture length.
            _duration = -1;
        }

        internal GraphicsAsset(string fullName, FrameSource thumbnailSource)
            : base(MediaTypes.Graphics, fullName)
        {
            // The thumbnail passed in is stored straight into the base field.
            _thumbnailSource = thumbnailSource;
            _duration = -1;
        }

        /// <summary>
        /// internal constructor for clone method
        /// </summary>
        /// <param name="graphAsset">graph asset need to be cloned</param>
        internal GraphicsAsset(GraphicsAsset graphAsset)
            : base(graphAsset)
        {
            if (graphAsset == null)
            {
                throw new System.ArgumentNullException("graphAsset");
            }

            // Only the image fields are copied. GraphicTypeName, GroupName, CanUse and
            // PackageAffiliation are not copied, so a clone starts with their defaults.
            _width = graphAsset._width;
            _height = graphAsset._height;
            _aspectRatio = graphAsset._aspectRatio;
            _streamFormat = graphAsset._streamFormat;
            _colorDepth = graphAsset._colorDepth;
        }

        internal override MediaFile CloneToXMLFile()
        {
            // Unlike the base version, FullName is written without package mapping, and Label2,
            // IsSampleFile and ImportTime are left out.
            return new MediaFile { Name = Name, FullName = FullName, CheckSum = CheckSum };
        }

        internal override void CloneFromXMLFile(MediaFile xmlFile)
        {
            Name = xmlFile.Name;
            // Only name and checksum are restored, matching what CloneToXMLFile writes.
            CheckSum = xmlFile.CheckSum;
        }

        public override object Clone()
        {
            return new GraphicsAsset(this);
        }

        public override FavoriteData GetDataForSave()
        {
            FavoriteData data = new FavoriteData();
            data.MarkIn = 0;
            // Uses the Duration getter, so an unset duration saves as the configured picture
            // length.
            data.MarkOut = this.Duration;
            data.IsSubClip = false;
            //should be filename because for sample file, FullaName is replaced with package directory.
            data.ID = AssetHelper.GetSampleFileID(this.FullName);
            // Graphics in neither category leave Type at the FavoriteData default.
            if (IsBelongToBackgrounds())
            {
                data.Type = FavoriteType.Backgrounds;
            }
            else if (IsBelongToClipArt())
            {
                data.Type = FavoriteType.ClipArt;
            }
            //other types graphics are not supported as favorites now. 

            return data;
        }

        #endregion

        private bool IsBelongToBackgrounds()
        {
            // Membership is reference equality against each asset in the All group, a linear scan
            // on every call.
            foreach (var item in CategoryManager.Instance.GetCategory(CategoryType.Background).GetBackgroundGroupByName(Strings.AssetsManagerGroupAll).Assets)
            {
                if (item == this)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsBelongToClipArt()
        {
            foreach (var item in CategoryManager.Instance.GetCategory(CategoryType.Graphics).GetGraphicGroupByName(Strings.AssetsManagerGroupAll).Assets)
            {
                if (item == this)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
