/*
 * Holds the ordered groups of one asset category, seeded in the constructor with default groups
 * chosen by category type. Lookup methods find a group by name and media type flags, and most
 * create and append a group when none matches; each one throws NotSupportedException on the wrong
 * category type. The favourite and custom-effect builders work through the "All" effect group.
 * File-change notices are moved to the model dispatcher's thread and then passed to every group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;

using SelleVan.Common;

namespace SelleVan.AssetsManager
{
    public class Category : DataModel
    {
        #region Fields
        private string _name;
        private CategoryType _type;
        private ReadOnlyObservableCollection<StaticGroup> _readOnlyGroups;
        /// <summary>
        /// Backing list in the order groups were added; ReadOnlyGroups wraps it for outside readers
        /// and Groups lets internal code add to it.
        /// </summary>
        private ObservableCollection<StaticGroup> _groups = new ObservableCollection<StaticGroup>();
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults are added during construction, so they come before any group created later by a
        /// lookup.
        /// </summary>
        public Category(string name, CategoryType type)
        {
            this._name = name;
            this._type = type;
            this.AddDefaultGroups(type);
        }
        #endregion

        #region Properties
        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public CategoryType Type
        {
            get
            {
                return this._type;
            }
        }

        public ReadOnlyObservableCollection<StaticGroup> ReadOnlyGroups
        {
            get
            {
                if (this._readOnlyGroups == null)
                {
                    this._readOnlyGroups = new ReadOnlyObservableCollection<StaticGroup>(this._groups);
                }
                return this._readOnlyGroups;
            }
        }

        internal ObservableCollection<StaticGroup> Groups
        {
            get { return this._groups; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Add some default groups for specified type of category.
        /// </summary>
        /// <param name="type">The specified type of category.</param>
        private void AddDefaultGroups(CategoryType type)
        {
            // Effect and Text categories get editable All and Favorites groups plus the custom
            // group from CustomEffectManager; the effect and transition kinds also get a template
            // group with HasSubGroup set. Graphics and Background get a static All and an editable
            // Favorites. Music, SampleFile and GraphicObject get only static groups.
            switch (type)
            {
                case CategoryType.VideoEffect:
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.VideoEffect));
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupFavorites, MediaTypes.VideoEffect));
                    this._groups.Add(CustomEffectManager.Instance.GetMyGroup(MediaTypes.VideoEffect));
                    StaticGroup videoTemplates = new StaticGroup(SelleVan.NVResources.Strings.AssetsManagerVideoEffectTemplatesGroupName, MediaTypes.VideoEffect);
                    videoTemplates.HasSubGroup = true;
                    this._groups.Add(videoTemplates);
                    break;
                case CategoryType.AudioEffect:
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.AudioEffect));
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupFavorites, MediaTypes.AudioEffect));
                    this._groups.Add(CustomEffectManager.Instance.GetMyGroup(MediaTypes.AudioEffect));
                    StaticGroup audioTemplates = new StaticGroup(SelleVan.NVResources.Strings.AssetsManagerAudioEffectTemplatesGroupName, MediaTypes.AudioEffect);
                    audioTemplates.HasSubGroup = true;
                    this._groups.Add(audioTemplates);
                    break;
                case CategoryType.Transition:
                    // All, Favorites and the custom group carry both transition flags; the
                    // template pack group carries only VideoTransition.
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.VideoTransition | MediaTypes.AudioTransition));
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupFavorites, MediaTypes.VideoTransition | MediaTypes.AudioTransition));
                    this._groups.Add(CustomEffectManager.Instance.GetMyGroup(MediaTypes.VideoTransition | MediaTypes.AudioTransition));
                    StaticGroup cVideoTransitionTemplate = new StaticGroup(SelleVan.NVResources.Strings.AssetsManagerGroupTransitionPack1, MediaTypes.VideoTransition);
                    cVideoTransitionTemplate.HasSubGroup = true;
                    this._groups.Add(cVideoTransitionTemplate);
                    break;
                case CategoryType.Text:
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.Text));
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupFavorites, MediaTypes.Text));
                    this._groups.Add(CustomEffectManager.Instance.GetMyGroup(MediaTypes.Text));
                    break;
                case CategoryType.Graphics:
                    this._groups.Add(new StaticGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.Graphics));
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupFavorites, MediaTypes.Graphics));
                    break;
                case CategoryType.Music:
                    // Two groups share the All name and differ only in type, one for Music and one
                    // for Audio.
                    this._groups.Add(new StaticGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.Music));
                    this._groups.Add(new StaticGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.Audio));
                    break;
                case CategoryType.SampleFile:
                    // One group carries both the Video and Image flags; GetSampleGroupByType
                    // matches only exact types, so it never returns this group.
                    this._groups.Add(new StaticGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.Video | MediaTypes.Image));
                    break;
                case CategoryType.GraphicObject:
                    this._groups.Add(new StaticGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.Graphics));
                    break;
                case CategoryType.Background:
                    this._groups.Add(new StaticGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll, MediaTypes.Graphics));
                    this._groups.Add(new EditableGroup(SelleVan.NVResources.Strings.AssetsManagerGroupFavorites, MediaTypes.Graphics));
                    break;
                // Any other category type, for example MediaFile, starts with no groups.
                default:
                    break;
            }
        }

        /// <summary>
        /// Get the specified group belong some effects.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <returns>The specified <see cref="SelleVan.AssetsManager.StaticGroup"/>.</returns>
        internal StaticGroup GetEffectGroup(string groupName)
        {
            // Types other than these four leave None, and the overload then throws
            // NotSupportedException.
            MediaTypes mediaType = MediaTypes.None;
            switch (this._type)
            {
                case CategoryType.Transition:
                    mediaType = MediaTypes.VideoTransition | MediaTypes.AudioTransition;
                    break;
                case CategoryType.VideoEffect:
                    mediaType = MediaTypes.VideoEffect;
                    break;
                case CategoryType.AudioEffect:
                    mediaType = MediaTypes.AudioEffect;
                    break;
                case CategoryType.Text:
                    mediaType = MediaTypes.Text;
                    break;
            }

            return GetEffectGroup(groupName, mediaType);
        }

        /// <summary>
        /// Get the specified group belong some effects.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <param name="type">Media type of the group.</param>
        /// <returns>The specified <see cref="SelleVan.AssetsManager.StaticGroup"/>.</returns>
        internal StaticGroup GetEffectGroup(string groupName, MediaTypes type, bool hasSubGroup = false)
        {
            // A null or empty name throws ArgumentNullException.
            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException("groupName");
            }
            if (groupName.Length == 0)
            {
                throw new ArgumentException("Name of group can't be empty.", "groupName");
            }

            // Only the four effect-like categories may look up or create effect groups.
            if (this._type != CategoryType.VideoEffect
                && this._type != CategoryType.AudioEffect
                && this._type != CategoryType.Text
                && this._type != CategoryType.Transition)
            {
                throw new NotSupportedException("For effects category only.");
            }

            // A group matches when its name is equal and its flags include every requested flag.
            // Example: a Transition All group holding VideoTransition|AudioTransition matches a
            // VideoTransition request, but the VideoTransition-only template group does not match
            // a request for both.
            foreach (StaticGroup asset in this._groups)
            {
                if (asset.Name == groupName
                    && (asset.Type & type) == type)
                {
                    return asset;
                }
            }

            // With no match, a new group is appended, so this overload never returns null;
            // hasSubGroup affects only a group created here.
            StaticGroup searchGroup = new StaticGroup(groupName, type);
            if (hasSubGroup)
            {
                searchGroup.HasSubGroup = true;
            }
            this._groups.Add(searchGroup);

            return searchGroup;
        }

        /// <summary>
        /// Build group for favorite files.
        /// </summary>
        internal void BuildFavoriteGroup()
        {
            //Get all favorite files first.
            FavoriteType favoriteType = FavoriteType.Unknown;
            // Picks the favourite kind for the category; other types stay Unknown.
            switch (this._type)
            {
                case CategoryType.VideoEffect:
                case CategoryType.AudioEffect:
                    favoriteType = FavoriteType.Effect;
                    break;
                case CategoryType.Text:
                    favoriteType = FavoriteType.Text;
                    break;
                case CategoryType.Transition:
                    favoriteType = FavoriteType.Transition;
                    break;
            }
            IList<FavoriteData> favoriteFiles = FavoriteHelper.GetFavoriteFiles(favoriteType);
            if (favoriteFiles != null)
            {
                foreach (FavoriteData savedData in favoriteFiles)
                {
                    // GetEffectGroup throws for categories other than the four effect-like ones,
                    // so this method works only on those.
                    StaticGroup allGroup = this.GetEffectGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll);
                    if (allGroup != null)
                    {
                        foreach (Asset a in allGroup.Assets)
                        {
                            // IDs are compared with the ID each asset's GetDataForSave builds;
                            // only the first asset that matches is flagged.
                            if (savedData.ID == a.GetDataForSave().ID)
                            {
                                a.IsFavorite = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        internal void BuildMyGroup(CategoryType type)
        {
            // Looks up the All effect group, creating it if it is missing.
            StaticGroup group = this.GetEffectGroup(SelleVan.NVResources.Strings.AssetsManagerGroupAll);

            if (group == null)
            {
                return;
            }

            IDictionary<GuidAndName, IList<string>> customEffects = CustomEffectHelper.GetCustomEffects(type);
            if (customEffects != null && customEffects.Count > 0)
            {
                // Each entry pairs an effect ID with an optional name; the search covers only
                // built-in, non-custom effects in the All group.
                foreach (KeyValuePair<GuidAndName, IList<string>> customEffectData in customEffects)
                {
                    foreach (Asset asset in group.Assets)
                    {
                        EffectAsset effect = asset as EffectAsset;
                        if (effect != null && !effect.IsCustom && customEffectData.Key.ID == effect.ID)
                        {
                            // An empty stored name matches any effect with that ID; otherwise the
                            // names must also be equal.
                            if (
                                string.IsNullOrEmpty(customEffectData.Key.Name) ||
                                customEffectData.Key.Name == effect.Name
                                )
                            {
                                foreach (string name in customEffectData.Value)
                                {
                                    EffectAsset newEffect = new EffectAsset(effect);
                                    newEffect.RootEffect = effect;
                                    newEffect.Name = name;
                                    newEffect.IsCustom = true;
                                }

                                // Stops at the first matching base effect for each entry.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the specified group belong some type.
        /// </summary>
        /// <param name="type">Media type of the group.</param>
        /// <returns>The specified <see cref="SelleVan.AssetsManager.StaticGroup"/>.</returns>
        internal StaticGroup GetMediaGroupByType(MediaTypes type)
        {
            // Only a MediaFile category can be searched this way.
            if (this._type != CategoryType.MediaFile)
            {
                throw new NotSupportedException("Not MediaFile type category");
            }

            StaticGroup group = null;
            foreach (StaticGroup g in this._groups)
            {
                // Matches on exact type equality and never creates a group, so the result is null
                // when none matches.
                if (g.Type == type)
                {
                    group = g;
                    break;
                }
            }

            return group;
        }

        /// <summary>
        /// Get the specified group belong some type.
        /// </summary>
        /// <param name="type">Media type of the group.</param>
        /// <returns>The specified <see cref="SelleVan.AssetsManager.StaticGroup"/>.</returns>
        internal StaticGroup GetSampleGroupByType(MediaTypes type)
        {
            if (this._type != CategoryType.SampleFile)
            {
                throw new NotSupportedException("For sample file category only");
            }

            // Exact equality; the default Video|Image group does not equal Video, so the first
            // Video request creates a new "Video" group.
            foreach (StaticGroup g in this._groups)
            {
                if (g.Type == type)
                {
                    return g;
                }
            }

            StaticGroup group = null;
            // Only Video and Image get a group created; any other type returns null and nothing is
            // added.
            switch (type)
            {
                case MediaTypes.Video:
                    group = new StaticGroup("Video", MediaTypes.Video);
                    break;
                case MediaTypes.Image:
                    group = new StaticGroup("Photo", MediaTypes.Image);
                    break;
            }

            if (group != null)
            {
                this.Groups.Add(group);
            }
            return group;
        }

        internal StaticGroup GetGraphicGroupByName(string groupName)
        {
            if (groupName == null)
            {
                throw new ArgumentNullException("groupName");
            }
            if (groupName.Length == 0)
            {
                throw new ArgumentException("Name of group can't be empty.", "groupName");
            }

            if (this._type != CategoryType.Graphics)
            {
                throw new NotSupportedException("For graphic category only.");
            }

            // Matches on name alone, whatever the group's type, and creates a Graphics group when
            // none matches.
            foreach (StaticGroup asset in this._groups)
            {
                if (asset.Name == groupName)
                {
                    return asset;
                }
            }

            StaticGroup graphicGroup = new StaticGroup(groupName, MediaTypes.Graphics);
            this._groups.Add(graphicGroup);

            return graphicGroup;
        }

        internal StaticGroup GetBackgroundGroupByName(string groupName)
        {
            if (groupName == null)
            {
                throw new ArgumentNullException("groupName");
            }
            if (groupName.Length == 0)
            {
                throw new ArgumentException("Name of group can't be empty.", "groupName");
            }

            if (this._type != CategoryType.Background)
            {
                throw new NotSupportedException("For Background category only.");
            }

            // Same find-or-create by name as for graphics, also creating a Graphics-typed group.
            foreach (StaticGroup asset in this._groups)
            {
                if (asset.Name == groupName)
                {
                    return asset;
                }
            }

            StaticGroup graphicGroup = new StaticGroup(groupName, MediaTypes.Graphics);
            this._groups.Add(graphicGroup);

            return graphicGroup;
        }

        internal void OnFileChanged(FileChangedEventArgs e)
        {
            // On the dispatcher's own thread the groups are notified at once and in order.
            if (this.ModelDispatcher.CheckAccess())
            {
                this.NotifyFileChanged(e);
            }
            else
            {
                // From any other thread the call is queued at Normal priority and returns before
                // any group has been notified.
                this.ModelDispatcher.BeginInvoke(
                    DispatcherPriority.Normal, new NotifyFileChangedDelegate(this.NotifyFileChanged), e);
            }
        }

        private void NotifyFileChanged(FileChangedEventArgs e)
        {
            // Passes the notice to every group, in list order.
            foreach (StaticGroup group in this._groups)
            {
                group.OnFileChanged(e);
            }
        }
        #endregion

        internal delegate void NotifyFileChangedDelegate(FileChangedEventArgs e);
    }
}
