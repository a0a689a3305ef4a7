/*
 * Models an effect, text or transition asset, holding flags for use and display and keeping its
 * favorite and custom state in step with the category and custom-effect groups. Setting IsFavorite
 * or IsCustom first records an undo unit on the current editing item's history, when one is open.
 * It then stores the field and registers or removes the asset in CategoryManager groups chosen by
 * GetCategoryType. Clearing IsCustom also clears IsFavorite, so the effect leaves the favorite
 * group too. GetDataForSave builds the favorite record from GetFavoriteType and the ID. Each
 * constructor applies the EffectGuids portrait block list to the ID.
 */
using Ellemex.License;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager.Serialization;
using SelleVan.Common;
using SelleVan.Editing.Serialization;
using SelleVan.NVResources;
using SelleVan.Utilities.UndoRedo;
using SelleVan.Utilities.Logging;
using System;

namespace SelleVan.AssetsManager
{
    public class EffectAsset : Asset,IFavorite
    {
        public Guid ID
        {
            get { return _id; }
        }

        public bool CanUse
        {
            get { return _canUse; }
            set
            {
                _canUse = value;
            }
        }

        public bool CanShow
        {
            get { return _canShow; }
        }

        public bool CanShowInPortraitMode
        {
            get
            {
                // The answer is read from the current editing item's resolution each time, so the
                // same asset can switch between shown and hidden when the project resolution
                // changes. In non-portrait mode the getter returns _canShowInHDSDMode, while the
                // setter below writes only the portrait flag.
                if (Editing.EditingSolution.Manager.CurrentItem.Setting.Resolution.IsPortraitVideo)
                {
                    return _canShowInPortraitMode;
                }
                else
                {
                    return _canShowInHDSDMode;
                }
            }
            set
            {
                _canShowInPortraitMode = value;
            }
        }

        public bool CanShowInHDSDMode
        {
            get { return _canShowInHDSDMode; }
            set
            {
                _canShowInHDSDMode = value;
            }
        }

        /// <summary>
        /// Both display flags start true; a constructor clears only the portrait flag, for IDs on
        /// the EffectGuids portrait block list.
        /// </summary>
        private bool _canShowInPortraitMode = true;

        private bool _canShowInHDSDMode = true;

        public override bool IsFavorite
        {
            get
            {
                return _isFavorite;
            }
            set
            {
                // Only a real change records undo and touches the favorite group, but the
                // property-changed notification at the end fires even when the value is unchanged.
                if (_isFavorite != value)
                {
                    // Undo is recorded only when an editing item is open. UndoHistory is pointed
                    // at that item's History before SetProperty, so the unit lands there with the
                    // old and new values.
                    if (Editing.EditingSolution.Manager.CurrentItem != null)
                    {
                        UndoHistory = Editing.EditingSolution.Manager.CurrentItem.History;
                        ObjectUndoUnit.SetProperty(this, nameof(IsFavorite), _isFavorite, value);
                    }

                    // The field is assigned after the undo unit is built, so the unit holds the
                    // previous value.
                    _isFavorite = value;
                    CategoryType type = GetCategoryType();
                    // Media types outside GetCategoryType's switch give Unknown; the flag still
                    // changes, but no favorite group is updated.
                    if (type != CategoryType.Unknown)
                    {
                        CategoryManager.Instance.AddEffectAssetToFavoriteGroup(type, this, _isFavorite);
                    }
                }
                NotifyPropertyChanged(nameof(IsFavorite));
            }
        }

        public bool IsCustom
        {
            get
            {
                return _isCustom;
            }
            set
            {
                if (_isCustom != value)
                {
                    // Same undo pattern as IsFavorite: recorded only while an editing item is
                    // open, and built before the field changes.
                    if (Editing.EditingSolution.Manager.CurrentItem != null)
                    {
                        UndoHistory = Editing.EditingSolution.Manager.CurrentItem.History;
                        ObjectUndoUnit.SetProperty(this, nameof(IsCustom), _isCustom, value);
                    }

                    _isCustom = value;
                    
                    // Assigning IsFavorite goes through its setter, which records its own undo
                    // unit and removes the asset from the favorite group.
                    if (_isCustom == false)
                    {
                        //Unregister, remove this effect from favorite group.
                        IsFavorite = false;
                    }
                    else
                    {
                        // A custom effect takes its names from the custom group for its MediaType:
                        // SubGroupName, CategoryName and TopCategoryName all become the group
                        // name. If no group is found, the names stay as they were.
                        StaticGroup group = CustomEffectManager.Instance.GetMyGroup(MediaType);
                        if (group != null)
                        {
                            SubGroupName = CategoryName = group.Name;
                            TopCategoryName = CategoryName;
                        }
                    }
                    // Called for both directions; _isCustom tells the manager whether to add the
                    // effect to the group or remove it.
                    CustomEffectManager.Instance.ModifyGroup(MediaType, this, _isCustom);

                    CategoryType type = GetCategoryType();
                    if (type != CategoryType.Unknown)
                    {
                        // The same add-or-remove flag decides membership in the category's all
                        // group, skipped for Unknown categories.
                        CategoryManager.Instance.AddEffectAssetToAllGroup(type, this, _isCustom);
                    }
                }
                NotifyPropertyChanged(nameof(IsCustom));
            }
        }

        public EffectAsset RootEffect
        {
            get { return _rootEffect; }
            set { _rootEffect = value; }
        }

        public string CategoryName
        {
            get { return _category; }
            set { _category = value; }
        }

        public string TopCategoryName
        {
            get { return _topCategory; }
            set { _topCategory = value; }
        }

        public bool CategoryIsHidden
        {
            get { return _categoryIsHidden; }
            set { _categoryIsHidden = value; }
        }

        public bool IsEffectTemplate { get; set; }

        public LicenseLimitationId LimitationId
        {
            get { return _limitationId; }
            set { _limitationId = value; }
        }

        public CustomProperty CustomProperty { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">the asset's name</param>
        /// <param name="type">the asset's type</param>
        /// <param name="id">the asset's id</param>
        public EffectAsset(string name, MediaTypes type, Guid id)
            : base(name, type)
        {
            // This overload defaults both CanUse and CanShow to true; the other overloads take
            // them as arguments.
            _id = id;
            _canUse = true;
            _canShow = true;
            if (EffectGuids.IsBlockedInPortraitMode(id))
            {
                _canShowInPortraitMode = false;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">the asset's name</param>
        /// <param name="type">the asset's type</param>
        /// <param name="id">the asset's id</param>
        /// <param name="canUse">can this asset be used</param>
        public EffectAsset(string name, MediaTypes type, Guid id, bool canUse)
            : base(name, type)
        {
            _id = id;
            _canUse = canUse;
            _canShow = true;
            if (EffectGuids.IsBlockedInPortraitMode(id))
            {
                _canShowInPortraitMode = false;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">the asset's name</param>
        /// <param name="type">the asset's type</param>
        /// <param name="id">the asset's id</param>
        /// <param name="canUse">can this asset be used</param>
        /// <param name="canShow">can this asset be showed in store</param>
        public EffectAsset(string name, MediaTypes type, Guid id, bool canUse, bool canShow)
            : base(name, type)
        {
            _id = id;
            _canUse = canUse;
            _canShow = canShow;
            if (EffectGuids.IsBlockedInPortraitMode(id))
            {
                _canShowInPortraitMode = false;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">the asset's name</param>
        /// <param name="type">the asset's type</param>
        /// <param name="thumbnailSource">the asset's thumbnail's source</param>
        /// <param name="id">the asset's id</param>
        public EffectAsset(string name, MediaTypes type, FrameSource thumbnailSource, Guid id)
            : base(name, type, thumbnailSource)
        {
            _id = id;
            _canUse = true;
            _canShow = true;
            if (EffectGuids.IsBlockedInPortraitMode(id))
            {
                _canShowInPortraitMode = false;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="effectAsset">text asset need to be clone</param>
        public EffectAsset(EffectAsset effectAsset)
            : base(effectAsset)
        {
            // The base copy constructor runs before this check.
            if (effectAsset == null)
            {
                throw new ArgumentNullException(nameof(effectAsset));
            }

            // Fields are copied directly, and the portrait flag is not recomputed from the ID.
            // IsEffectTemplate, LimitationId and CustomProperty are not copied here, so a clone
            // starts with their defaults.
            _canShow = effectAsset._canShow;
            _canUse = effectAsset._canUse;
            _id = effectAsset._id;
            _canShowInPortraitMode = effectAsset._canShowInPortraitMode;
            _canShowInHDSDMode = effectAsset._canShowInHDSDMode;
            _category = effectAsset._category;
            _topCategory = effectAsset._topCategory;
            _categoryIsHidden = effectAsset._categoryIsHidden;
            _isCustom = effectAsset._isCustom;
            // The clone refers to the same RootEffect object as the source.
            _rootEffect = effectAsset._rootEffect;
        }
        #region override asset class 
        public override object Clone()
        {
            return new EffectAsset(this);
        }

        public override FavoriteData GetDataForSave()
        {
            FavoriteData data = new FavoriteData();
            data.Type = GetFavoriteType();
            // Both marks are fixed at -1 in an effect's favorite record.
            data.MarkIn = -1;
            data.MarkOut = -1;
            data.IsSubClip = this.IsCustom;
            // A built-in effect saves just the GUID string; a custom one appends "-" and its Name,
            // so a custom effect named "Blur 2" saves as "<guid>-Blur 2", and IsSubClip marks it
            // as custom.
            if (!this.IsCustom)
            {
                data.ID = this.ID.ToString();
            }
            else
            {
                data.ID = this.ID.ToString() + "-" + Name;
            }

            return data;
        }
        #endregion
        #region inherited class must to implement
        public CategoryType GetCategoryType()
        {
            var category = CategoryType.Unknown;

            // The crossfade ID is tested before MediaType, so it maps to AudioEffect whatever its
            // media type. Media types not listed in the switch leave Unknown.
            if (ID == EffectGuids.CrossfadeEffect)
            {
                category = CategoryType.AudioEffect;
            }
            else
            {
                switch (MediaType)
                {
                    case MediaTypes.VideoEffect:
                        category = CategoryType.VideoEffect;
                        break;
                    case MediaTypes.AudioEffect:
                        category = CategoryType.AudioEffect;
                        break;
                    case MediaTypes.Text:
                        category = CategoryType.Text;
                        break;
                    case MediaTypes.VideoTransition:
                    case MediaTypes.AudioTransition:
                        category = CategoryType.Transition;
                        break;
                }
            }

            return category;
        }

        protected FavoriteType GetFavoriteType()
        {
            FavoriteType type = FavoriteType.Unknown;

            // Video and audio effects share FavoriteType.Effect, while GetCategoryType keeps them
            // apart. The crossfade ID takes precedence over MediaType here as well.
            if (ID == EffectGuids.CrossfadeEffect)
            {
                type = FavoriteType.Effect;
            }
            else
            {
                switch (MediaType)
                {
                    case MediaTypes.VideoEffect:
                    case MediaTypes.AudioEffect:
                        type = FavoriteType.Effect;
                        break;
                    case MediaTypes.Text:
                        type = FavoriteType.Text;
                        break;
                    case MediaTypes.VideoTransition:
                    case MediaTypes.AudioTransition:
                        type = FavoriteType.Transition;
                        break;
                }
            }
            return type;
        }

        #endregion

        #region private member
        private Guid _id;
        private bool _canUse;
        private bool _canShow;
        private string _category;
        private string _topCategory;
        private LicenseLimitationId _limitationId;
        private bool _isCustom;
        private EffectAsset _rootEffect;
        /// <summary>
        /// Defaults to true, unlike the other flags here; the copy constructor carries it over.
        /// </summary>
        private bool _categoryIsHidden = true;
        #endregion
    }
}
