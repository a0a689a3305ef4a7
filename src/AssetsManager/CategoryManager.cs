/*
 * Keeps one shared set of asset categories and answers lookups into them. The constructor builds
 * the advanced-mode categories in _categories and separate easy-mode video and audio effect
 * categories, then subscribes to movie option changes and file change notifications. Initialize
 * starts each loader asynchronously. LoadCompletedCallback counts completions, and after the last
 * one FinishInitialize builds the graphic object library, sets IsInitialized and raises
 * InitializeCompleted and LibraryLoadedEvent. Effect lookups search the current mode's categories,
 * fall back from easy to advanced mode, and then try basic and hidden effects. Mode picks which
 * category set GetCategory returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Ellemex.License;
using SelleVan.Assets;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing;
using SelleVan.MovieOption.Interface;
using SelleVan.Movie.Interface;
using SelleVan.NVResources;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Singleton reached through Instance; the private constructor means the category set and its
    /// event subscriptions are created once, on first access.
    /// </summary>
    public sealed class CategoryManager : INotifyPropertyChanged, IDisposable
    {
        private static CategoryManager _categoryManager;

        public static CategoryManager Instance
        {
            get
            {
                // The first read of Instance runs the constructor, so the categories exist and the
                // subscriptions are live from then on.
                if (_categoryManager == null)
                    _categoryManager = new CategoryManager();
                return _categoryManager;
            }
        }

        /// <summary>
        /// Advanced-mode categories keyed by type. Easy mode also uses these entries for every type
        /// except video and audio effects, which have their own copies in easyModeEffectCategories.
        /// </summary>
        private Dictionary<CategoryType, Category> _categories = new Dictionary<CategoryType, Category>();
        private VideoFormatAdapter _adapter;
        private SampleFileProvider _sampleFileProvider = new SampleFileProvider();
        private GraphicObjectProvider _graphicObjectProvider = new GraphicObjectProvider();
        private Assets.SampleMusicProvider _sampleMusicProvider = new Assets.SampleMusicProvider();
        /// <summary>
        /// -1 means Initialize has not run. Initialize sets it to 0, and each loader completion
        /// adds one until it equals _loaderList.Count. Any value of 0 or more makes a later
        /// Initialize call return at once.
        /// </summary>
        private int isInitializing = -1;
        private SupportMode _mode = SupportMode.EasyMode;
        private bool _isInitialized;
        /// <summary>
        /// The categories must exist before either subscription can deliver an event, so they are
        /// created first. Dispose removes both subscriptions.
        /// </summary>
        private CategoryManager()
        {
            AddDefaultCategoriesAndGroups();
            EditingSolution.GetEvent<MovieOptionChangedEvent>().Subscribe(HandleMovieOptionChanged);
            FileWatcher.Instance.FileChanged += OnFileChanged;
        }

        /// <summary>
        /// Searches the All group of each effect category type in the given mode, in
        /// _effectCategoryTypes order, and skips custom effects. With subId -1 only the Guid must
        /// match; otherwise only a SpecialEffect with the same SubId matches (see
        /// CheckEffectMatch). Returns the first hit or null.
        /// </summary>
        private EffectAsset GetEffectByID(SupportMode modeType, Guid id, int subId)
        {
            for (int i = 0; i < _effectCategoryTypes.Length; ++i)
            {
                StaticGroup group = Instance.GetCategory(modeType, _effectCategoryTypes[i]).GetEffectGroup(Strings.AssetsManagerGroupAll);
                // A category without an All group is skipped instead of ending the search.
                if (group == null) continue;
                foreach (var asset in group.Assets)
                {
                    EffectAsset effect = asset as EffectAsset;

                    if (effect != null && !effect.IsCustom && CheckEffectMatch(effect, id, subId))
                        return effect;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps the asset type to a single category, so only one All group is searched and the
        /// whole AssetId must be equal. Video and audio transitions share the Transition category;
        /// any other asset type returns null at once.
        /// </summary>
        private EffectAsset GetEffectByID(SupportMode modeType, AssetId assetId)
        {
            CategoryType effectCategoryType = CategoryType.Unknown;
            switch (assetId.Type)
            {
                case AssetType.VideoEffect:
                    effectCategoryType = CategoryType.VideoEffect;
                    break;
                case AssetType.AudioEffect:
                    effectCategoryType = CategoryType.AudioEffect;
                    break;
                case AssetType.Text:
                    effectCategoryType = CategoryType.Text;
                    break;
                case AssetType.VideoTransition:
                case AssetType.AudioTransition:
                    effectCategoryType = CategoryType.Transition;
                    break;
                default:
                    return null;
            }

            Category category = Instance.GetCategory(modeType, effectCategoryType);
            if (category == null)
                return null;

            StaticGroup group = category.GetEffectGroup(Strings.AssetsManagerGroupAll);
            if (group == null)
                return null;

            foreach (var asset in group.Assets)
            {
                EffectAsset effect = asset as EffectAsset;
                if (effect != null && !effect.IsCustom && effect.AssetID == assetId)
                    return effect;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetEffectByID, this scans every group of the category, not only All. Assets that
        /// are not effects become null after the as-cast, and CheckEffectMatch rejects them.
        /// </summary>
        private bool IsEffectInCategory(Category effectCategory, Guid id, int subId)
        {
            foreach (StaticGroup group in effectCategory.Groups)
            {
                foreach (Asset asset in group.Assets)
                {
                    if (CheckEffectMatch(asset as EffectAsset, id, subId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region ILibrary

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        /// <summary>
        /// initialize Library
        /// </summary>
        ///
        public void Initialize()
        {
            // Returns early both after initialization has finished and while loaders are still
            // running, so the loaders are added and started only once.
            if (_isInitialized || isInitializing >= 0)
                return;
            // From here on the field counts finished loaders and no longer marks "not started".
            isInitializing = 0;
            ///choose the loader
            AssetsLoader.ILoader effectLoader = null;
            SelleVan.AssetsManager.AssetsLoader.ILoader graphicsLoader = null;
            SelleVan.AssetsManager.AssetsLoader.ILoader movieTemplateLoader = null;
            SelleVan.AssetsManager.AssetsLoader.ILoader sampleFileLoader = null;
            SelleVan.AssetsManager.AssetsLoader.ILoader pipLoader = null;
            SelleVan.AssetsManager.AssetsLoader.ILoader musicLoader = null;
            SelleVan.AssetsManager.AssetsLoader.ILoader sampleAudioLoader = null;

            ///customize loaders
            effectLoader = new AssetsLoader.EffectLoader();
            graphicsLoader = new SelleVan.AssetsManager.AssetsLoader.GraphicsLoader();
            movieTemplateLoader = new SelleVan.AssetsManager.AssetsLoader.MovieThemesLoader();
            sampleFileLoader = new SelleVan.AssetsManager.AssetsLoader.SampleFileLoader(_sampleFileProvider);
            pipLoader = new SelleVan.AssetsManager.AssetsLoader.PictureInPictureLoader();
            musicLoader = new SelleVan.AssetsManager.AssetsLoader.MusicLoader();
            sampleAudioLoader = new SelleVan.AssetsManager.AssetsLoader.SampleAudioLoader();

            _loaderList.Add(effectLoader);
            _loaderList.Add(graphicsLoader);
            _loaderList.Add(movieTemplateLoader);
            _loaderList.Add(sampleFileLoader);
            _loaderList.Add(pipLoader);
            // The music loader is only added when the license allows library songs. The expected
            // completion count is therefore 6 or 7 loaders, because LoadCompletedCallback compares
            // against _loaderList.Count.
            if (LicenseHelper.GetLimitationValue(LicenseLimitationId.SELLEVAN_ASSPACK_SAMPLES_AUDIOLIBRARY_SONGS) > 0)
            {
                _loaderList.Add(musicLoader);
            }
            _loaderList.Add(sampleAudioLoader);
            // Start tick captured for the timing trace. For example, a start of 1000 and
            // completion at 3500 logs 2500 milliseconds.
            int span = Environment.TickCount;
            InitializeCompleted += (a, b) =>
                    {
                        span = Environment.TickCount - span;
                        NVTrace.TraceOutput("Initialized Assets Manager in {0} milliseconds.", span);
                    };
            foreach (var item in _loaderList)
            {
                if (item == null)
                    continue;
                // The completion handler is attached before LoadAsync starts the loader, so that
                // loader's finish is counted.
                item.LoadCompleted += LoadCompletedCallback;
                item.LoadAsync();
            }
        }

        /// <summary>
        /// Runs a separate MusicLoader outside the initialization count. Its completion publishes
        /// MusicLoadedEvent and does not change isInitializing.
        /// </summary>
        public void LoadMusicSample()
        {
            SelleVan.AssetsManager.AssetsLoader.ILoader musicLoader = new SelleVan.AssetsManager.AssetsLoader.MusicLoader(); 
            musicLoader.LoadAsync();
            musicLoader.LoadCompleted += MusicLoadCompletedCallback;
        }

        /// <summary>
        /// The mode only changes once initialization has finished. The return value tells the
        /// caller whether the change was applied.
        /// </summary>
        public bool SetCurrentMode(SupportMode mode)
        {
            if (_isInitialized)
            {
                Mode = mode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any MovieMode other than express or advanced leaves Mode as it is.
        /// </summary>
        public void SetMode(MovieMode movieMode)
        {
            if (movieMode == MovieMode.ExpressMode)
            {
                Mode = SupportMode.EasyMode;
            }
            else if (movieMode == MovieMode.AdvancedMode)
            {
                Mode = SupportMode.AdvancedMode;
            }
        }

        #endregion

        public Category GetCategory(CategoryType type)
        {
            return GetCategory(Mode, type);
        }

        /// <summary>
        /// Mode values other than the two handled here return null.
        /// </summary>
        public Category GetCategory(SupportMode modeType, CategoryType type)
        {
            switch (modeType)
            {
                case SupportMode.AdvancedMode:
                    {
                        return GetAdvancedModeCategory(type);
                    }

                case SupportMode.EasyMode:
                    {
                        return GetEasyModeCategory(type);
                    }
            }
            return null;
        }

        /// <summary>
        /// True means one category object serves both modes. Only video and audio effects return
        /// false, matching the two easy-mode copies made in AddDefaultCategoriesAndGroups. For
        /// example, Transition gives true, so both modes get the same _categories entry.
        /// </summary>
        public bool IsSameCategory(CategoryType type)
        {
            if (type == CategoryType.VideoEffect || type == CategoryType.AudioEffect )
            {
                return false;
            }
            else
            {
                return true;
            }          
        }

        /// <summary>
        /// Get an effect asset by id.
        /// </summary>
        /// <param name="assetId">The id of the effect asset</param>
        /// <returns></returns>
        public EffectAsset GetEffectByID(AssetId assetId)
        {
            // Lookup order: current mode, then advanced mode if the current mode is easy, then
            // basic effects, then hidden effects. There is no fallback from advanced to easy.
            EffectAsset effectAsset = GetEffectByID(Mode, assetId);
            if (effectAsset != null)
                return effectAsset;
            if (Mode == SupportMode.EasyMode)
            {
                effectAsset = GetEffectByID(SupportMode.AdvancedMode, assetId);
                if (effectAsset != null)
                    return effectAsset;
            }

            effectAsset = SelleVan.Assets.BasicEffects.GetEffectByID(assetId);
            if (effectAsset != null)
                return effectAsset;

            return AssetsLoader.HiddenEffects.GetEffectByID(assetId);
        }

        public EffectAsset GetEffectByID(Guid id)
        {
            // A subId of -1 makes CheckEffectMatch compare the Guid alone.
            return GetEffectByID(id, -1);
        }

        public EffectAsset GetEffectByID(Guid id, int subId)
        {
            EffectAsset effectAsset = GetEffectByID(Mode, id, subId);
            if (effectAsset != null)
                return effectAsset;
            if (Mode == SupportMode.EasyMode)
            {
                effectAsset = GetEffectByID(SupportMode.AdvancedMode, id, subId);
                if (effectAsset != null)
                    return effectAsset;
            }

            effectAsset = SelleVan.Assets.BasicEffects.GetEffectByID(id);
            if (effectAsset != null)
                return effectAsset;

            return AssetsLoader.HiddenEffects.GetEffectByID(id, subId);
        }

        /// <summary>
        /// get special effect by id and property values
        /// </summary>
        /// <param name="id">: guid value</param>
        /// <param name="propertySet">: SelleVan.Assets.EffectPropertySet</param>
        /// <returns></returns>
        public EffectAsset GetSpecialEffectByValue(Guid id, EffectPropertySet propertySet)
        {
            // Searches every group of the current mode's effect categories and returns the first
            // SpecialEffect whose ID matches and whose property set matches propertySet, or null.
            for (int i = 0; i < _effectCategoryTypes.Length; ++i)
            {
                Category cate = Instance.GetCategory(_effectCategoryTypes[i]);
                foreach (StaticGroup group in cate.Groups)
                {
                    foreach (var asset in group.Assets)
                    {
                        SpecialEffect effect = asset as SpecialEffect;
                        if (effect != null && (effect.ID == id) && propertySet.IsMatch(effect.PropertySet))
                            return effect;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects usable effects from the current mode's Transition groups typed VideoTransition.
        /// An effect present in several such groups is added once per group.
        /// </summary>
        public IList<AssetId> GetAllVideoTransitions()
        {
            IList<AssetId> allTransitions = new List<AssetId>();

            Category transitionCategory = GetCategory(CategoryType.Transition);
            if (transitionCategory != null)
            {
                foreach(StaticGroup group in transitionCategory.ReadOnlyGroups)
                {
                    if (group.Type == MediaTypes.VideoTransition)
                    {
                        foreach (EffectAsset effect in group.ReadOnlyAssets)
                        {
                            if (effect.CanUse)
                                allTransitions.Add(effect.AssetID);
                        }
                    }
                }
            }

            return allTransitions;
        }

        /// <summary>
        /// A subId of 0 or more matches only a SpecialEffect with that ID and SubId. For example,
        /// subId 2 rejects a SpecialEffect with SubId 1. A negative subId matches any EffectAsset
        /// with the ID, including SpecialEffects of any SubId. A null asset never matches.
        /// </summary>
        private static bool CheckEffectMatch(EffectAsset effectAsset, Guid id, int subId)
        {
            if (subId >= 0)
            {
                SpecialEffect effect = effectAsset as SpecialEffect;
                if (effect != null && effect.ID == id && effect.SubId == subId)
                    return true;
            }
            else
            {
                if (effectAsset != null && effectAsset.ID == id)
                    return true;
            }
            return false;
        }

        /// <summary>
        ///  返回两个Effect是否不允许同时存在。
        /// </summary>
        /// <param name="source">源Asset</param>
        /// <param name="target">目标Asset</param>
        /// <returns>true不可同时存在，false可同时存在</returns>
        public bool NotAllowExistAtSameTime(EffectAsset source, EffectAsset target)
        {
            if (EffectGuids.IsFastSlowMotion(source.ID) && EffectGuids.IsFastSlowMotion(target.ID))
                return true;

            if (EffectGuids.IsStablizeVideo(source.ID) && EffectGuids.IsStablizeVideo(target.ID))
                return true;

            if (EffectGuids.IsTiltShift(source.ID) && EffectGuids.IsTiltShift(target.ID))
                return true;

            // && binds tighter than ||, so the stabilizer and the motion tracker conflict in
            // either order.
            if (EffectGuids.IsStablizeVideo(source.ID) && target.ID == EffectGuids.VideoMotionTracker || EffectGuids.IsStablizeVideo(target.ID) && source.ID == EffectGuids.VideoMotionTracker)
                return true;

            return BelongToSameVAEffectTemplateGroup(source, target);
        }

        /// <summary>
        /// True only when both effects are templates of the same media type, both video or both
        /// audio, and share a SubGroupName. A video template and an audio template with the same
        /// sub-group give false.
        /// </summary>
        public bool BelongToSameVAEffectTemplateGroup(EffectAsset source, EffectAsset target)
        {
            if (source == null || target == null)
                return false;
            if ((source.MediaType == MediaTypes.VideoEffect || source.MediaType == MediaTypes.AudioEffect) &&
                (target.MediaType == MediaTypes.VideoEffect || target.MediaType == MediaTypes.AudioEffect) &&
                source.MediaType == target.MediaType)
            {

                if (source.IsEffectTemplate && target.IsEffectTemplate)
                {
                    if (source.SubGroupName == target.SubGroupName)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Add or remove the effect asset to the favorite group in the corresponding category.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="effectAsset"></param>
        /// <param name="bAdd"></param>
        public void AddEffectAssetToFavoriteGroup(CategoryType type, EffectAsset effectAsset, bool bAdd)
        {
            // Unknown types are ignored.
            if (type == CategoryType.Unknown)
                return;
            // The result may contain null for types shared between modes, so the loop below checks
            // each entry.
            Category[] validCategories = GetValidCategories(type, effectAsset);
            if (validCategories.Length == 0)
                return;
            foreach (Category category in validCategories)
            {
                if (category != null)
                {
                    foreach (StaticGroup group in category.Groups)
                    {
                        EditableGroup editGroup = group as EditableGroup;
                        if (editGroup != null && editGroup.IsFavoritesGroup)
                        {
                            if (bAdd)
                            {
                                editGroup.AddAssetToFavorite(effectAsset);
                            }
                            else
                            {
                                editGroup.RemoveAssetFromFavorite(effectAsset);
                            }
                            // Only the first favorites group in each category is changed.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// only for custom effect
        /// </summary>
        public void AddEffectAssetToAllGroup(CategoryType type, EffectAsset effectAsset, bool bAdd)
        {
            // Shared types change only the current mode's category. Video and audio effects change
            // both modes' categories. ModifyGroup appends without checking whether the asset is
            // already in the group.
            if (type == CategoryType.Unknown)
                return;
            IList<Category> validCategories = new List<Category>();
            if (IsSameCategory(type))
            {
                validCategories.Add(Instance.GetCategory(type));
            }
            else
            {
                foreach (SupportMode mode in new[] { SupportMode.EasyMode, SupportMode.AdvancedMode })
                {
                    Category category = Instance.GetCategory(mode, type);
                    if (category != null)
                        validCategories.Add(category);
                }
            }
            if (validCategories.Count == 0)
                return;
            foreach (Category category in validCategories)
            {
                if (category != null)
                {
                    // Continues only when the All group is an EditableGroup; a plain StaticGroup
                    // is left alone.
                    EditableGroup editGroup = category.GetEffectGroup(Strings.AssetsManagerGroupAll) as EditableGroup;
                    if (editGroup != null)
                        editGroup.ModifyGroup(effectAsset, bAdd);
                }
            }
        }

        /// <summary>
        /// Get valid categories which can support the asset. If none is found, return an empty array.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="effectAsset"></param>
        /// <returns></returns>
        private Category[] GetValidCategories(CategoryType type, EffectAsset effectAsset)
        {
            // For per-mode types, a mode's category is included only if it already holds the
            // effect, matched by ID and, for special effects, by SubId. Shared types return the
            // current mode's category without checking membership, and that category may be null.
            List<Category> resultCategories = new List<Category>();
            if (!IsSameCategory(type))
            {
                foreach (SupportMode mode in new[] { SupportMode.EasyMode, SupportMode.AdvancedMode })
                {
                    Category category = Instance.GetCategory(mode, type);
                    if (category != null)
                    {
                        int subId = -1;
                        SpecialEffect tmpEffect = effectAsset as SpecialEffect;
                        if (tmpEffect != null)
                        {
                            subId = tmpEffect.SubId;
                        }
                        if (IsEffectInCategory(category, effectAsset.ID, subId))
                        {
                            resultCategories.Add(category);
                        }
                    }
                }
            }
            else
            {
                resultCategories.Add(Instance.GetCategory(type));
            }

            return resultCategories.ToArray();
        }

        internal SampleFileProvider SampleFileProvider
        {
            get { return this._sampleFileProvider; }
        }

        internal GraphicObjectProvider GraphicObjectProvider
        {
            get
            {
                return this._graphicObjectProvider;
            }
        }

        internal Assets.SampleMusicProvider SampleMusicProvider
        {
            get
            {
                return _sampleMusicProvider;
            }
        }

        /// <summary>
        /// Per-mode types come from the easy-mode dictionary. Every other type falls through to the
        /// shared advanced-mode entry.
        /// </summary>
        internal Category GetEasyModeCategory(CategoryType type)
        {
            Category targetCategory = null;

            if (!IsSameCategory(type))
            {
                easyModeEffectCategories.TryGetValue(type, out targetCategory);
            }
            else
            {
                targetCategory = GetAdvancedModeCategory(type);
            }

            return targetCategory;
        }

        internal Category GetAdvancedModeCategory(CategoryType type)
        {
            Category result = null;

            // Returns null when the type was never added.
            _categories.TryGetValue(type, out result);

            return result;
        }

        /// <summary>
        /// Creates ten advanced-mode categories and two easy-mode effect categories with the same
        /// display names. Dictionary.Add throws on a repeated key, so each type appears once per
        /// dictionary.
        /// </summary>
        private void AddDefaultCategoriesAndGroups()
        {
            Category category;
            category = new Category(Strings.AssetsManagerVideoEffectCategoryName, CategoryType.VideoEffect);
            _categories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerAudioEffectCategoryName, CategoryType.AudioEffect);
            _categories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerTextCategoryName, CategoryType.Text);
            _categories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerTransitionCategoryName, CategoryType.Transition);
            _categories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerClipArtCategoryName, CategoryType.Graphics);
            _categories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerMovieWizardCategoryName, CategoryType.MovieWizardTemplate);
            _categories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerSampleFileCategoryName, CategoryType.SampleFile);
            _categories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerGraphicObjectCategoryName, CategoryType.GraphicObject);
            _categories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerPictureInPictureCategoryName, CategoryType.PictureInPictureTemplate);
            _categories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerBackgroundCategoryName, CategoryType.Background);
            _categories.Add(category.Type, category);

            category = new Category(Strings.AssetsManagerVideoEffectCategoryName, CategoryType.VideoEffect);
            easyModeEffectCategories.Add(category.Type, category);
            category = new Category(Strings.AssetsManagerAudioEffectCategoryName, CategoryType.AudioEffect);
            easyModeEffectCategories.Add(category.Type, category);
        }

        private void LoadCompletedCallback(object sender, RunWorkerCompletedEventArgs e)
        {
            ///if all of the categories have been loaded completed,raise the completed event
            isInitializing++;
            // With 7 loaders the counter goes from 0 to 7, and only the seventh completion
            // continues past this check. When there is no WPF Application, FinishInitialize runs
            // directly on the calling thread; otherwise it is queued on the UI dispatcher at
            // Background priority.
            if (isInitializing == _loaderList.Count)
            {
                if (Application.Current == null)
                {
                    FinishInitialize();
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => this.FinishInitialize()));
            }
        }

        private void FinishInitialize()
        {
            ///generate graphic Objects after loading over
            _graphicObjectProvider.BuildGraphicObjectLibrary();

            //Intializing complete.
            _isInitialized = true;

            if (InitializeCompleted != null)
                InitializeCompleted(this, EventArgs.Empty);

            Editing.EditingSolution.GetEvent<LibraryLoadedEvent>().Publish(new LibraryLoadedEventArgs());
        }

        private void MusicLoadCompletedCallback(object sender, RunWorkerCompletedEventArgs e)
        {
            //raise the event MusicLoaded
            Editing.EditingSolution.GetEvent<MusicLoadedEvent>().Publish(new MusicLoadedEventArgs());
        }

        /// <summary>
        /// InitializeCompleted event handler
        /// </summary>
        public event EventHandler InitializeCompleted;

        public SupportMode Mode
        {
            get { return _mode; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            private set
            {
                _mode = value;
                RaisePropertyChangedEvent("Mode");
            }
        }

        /// <summary>
        /// Created on first use from the two shared providers; Dispose disposes it if it was
        /// created.
        /// </summary>
        public VideoFormatAdapter VideoFormatAdapter
        {
            get
            {
                if (this._adapter == null)
                {
                    this._adapter = new VideoFormatAdapter(this._sampleFileProvider, this._graphicObjectProvider);
                }
                return this._adapter;
            }
        }

        private Dictionary<CategoryType, Category> easyModeEffectCategories = new Dictionary<CategoryType, Category>();

        /// <summary>
        /// The order of this array sets the search order of GetEffectByID and
        /// GetSpecialEffectByValue.
        /// </summary>
        private CategoryType[] _effectCategoryTypes = { CategoryType.VideoEffect, CategoryType.AudioEffect, CategoryType.Transition, CategoryType.Text };
        private CategoryType[] _mediaCategoryTypes = { CategoryType.Background, CategoryType.Graphics };

        private IList<AssetsLoader.ILoader> _loaderList = new List<AssetsLoader.ILoader>();

        /// <summary>
        /// Forwards file changes only to the advanced-mode categories in _categories; easy-mode
        /// effect categories are not notified.
        /// </summary>
        void OnFileChanged(object sender, FileChangedEventArgs e)
        {            
            foreach (Category category in _categories.Values)
            {
                category.OnFileChanged(e);
            }
        }

        #region PropertyChanged

        private WeakEvent<PropertyChangedEventHandler> _propertyChangedEvent = new WeakEvent<PropertyChangedEventHandler>();

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChangedEvent.Add(value); }
            remove { _propertyChangedEvent.Remove(value); }
        }

        public void RaisePropertyChangedEvent(string propertyName)
        {
            _propertyChangedEvent.Raise(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Removes the two subscriptions made in the constructor and disposes the adapter if it was
        /// created.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_adapter != null)
                {
                    _adapter.Dispose();
                }
                EditingSolution.GetEvent<MovieOptionChangedEvent>().Unsubscribe(HandleMovieOptionChanged);
                FileWatcher.Instance.FileChanged -= OnFileChanged;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Applies the new movie setting to the media category of the current editing item's
        /// library, if that category exists.
        /// </summary>
        private void HandleMovieOptionChanged(MovieOptionChangedEventArgs args)
        {
            var mediaCategory = (EditingSolution.GetEditingItem(EditingSolution.CurrentEditId).Library as Library).MediaCategory;
            if (mediaCategory != null)
                this.VideoFormatAdapter.ApplyMovieSettingToCategory(mediaCategory, args.NewSetting);
        }
    }
}
