/*
 * Keeps the user's own groups of effects, texts and transitions in a lazily created singleton and
 * links group membership to effect settings files on disk. The constructor builds one
 * EditableGroup per entry of a media-type-to-group-name map, and lookups match groups by shared
 * type flags. ModifyGroup adds or removes an asset in its group. For effect assets it also saves
 * or reloads the CustomProperty through CustomEffectHelper, and for matte or film-look effects it
 * decides whether the asset shows in portrait or HD/SD mode. AddToFavorite marks a named asset in
 * one of these groups.
 */
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing;
using System;
using System.Collections.Generic;
using SelleVan.Editing.Serialization;
using FXProperty = SelleVan.Editing.Serialization.FXProperty;
using FXPropertyFrame = SelleVan.Editing.Serialization.FXPropertyFrame;
using System.IO;

namespace SelleVan.AssetsManager
{
    public class CustomEffectManager : IDisposable
    {
        private static CustomEffectManager _customEffectManager = null;
        private IList<StaticGroup> _myGroups;
        private IDictionary<MediaTypes, string> _nameToTypeMaps;
        private CustomEffectManager()
        {
            // Both effect types share one display name but get separate groups. The transition
            // entry uses the combined VideoTransition|AudioTransition flag as a single key, so one
            // group serves both kinds of transition.
            _nameToTypeMaps = new Dictionary<MediaTypes, string>();
            _nameToTypeMaps.Add(MediaTypes.VideoEffect, SelleVan.NVResources.Strings.AssetsManagerGroupMyEffects);
            _nameToTypeMaps.Add(MediaTypes.AudioEffect, SelleVan.NVResources.Strings.AssetsManagerGroupMyEffects);
            _nameToTypeMaps.Add(MediaTypes.Text, SelleVan.NVResources.Strings.AssetsManagerGroupMyTexts);
            _nameToTypeMaps.Add(MediaTypes.VideoTransition|MediaTypes.AudioTransition,
                SelleVan.NVResources.Strings.AssetsManagerGroupMyTransitions);

            _myGroups = new List<StaticGroup>();
            foreach (KeyValuePair<MediaTypes, string> pair in _nameToTypeMaps)
            {
                _myGroups.Add(new EditableGroup(pair.Value, pair.Key));
            }
        }
        public bool IsMyGroup(MediaTypes type ,string name)
        {
            // The key lookup is exact, so a single transition flag does not match the combined
            // transition key and returns false, even though GetMyGroup would still find that
            // group.
            return _nameToTypeMaps.ContainsKey(type) && name.Equals(_nameToTypeMaps[type]);
        }

        public static CustomEffectManager Instance
        {
            get
            {
                // Created on first access; every later call returns the same object.
                if(_customEffectManager == null)
                {
                    _customEffectManager = new CustomEffectManager();
                }
                return _customEffectManager;
            }
        }
        public StaticGroup GetMyGroup(MediaTypes type)
        {
            // Returns the first group whose Type shares any flag with type. A lone VideoTransition
            // therefore finds the combined transition group, while MediaTypes.None ANDs to 0 with
            // every group and yields null.
            foreach(StaticGroup item in _myGroups)
            {
                if((item.Type & type) != 0)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// The group change comes first and does not gate the file handling: even when no group
        /// matches, an EffectAsset's settings file is still written or removed.
        /// </summary>
        public void ModifyGroup(MediaTypes type, Asset asset, bool bAdd)
        {
            EditableGroup mygroup = GetMyGroup(type) as EditableGroup;
            if(mygroup != null)
            {
                mygroup.ModifyGroup(asset, bAdd);
            }
            if(asset is EffectAsset)
            {
                // For transitions the root effect's name goes into the path; other types pass an
                // empty string. An empty path ends the method with only the group changed.
                string fileFullName = CustomEffectHelper.GetEffectPath(asset.AssetID.Type
                   , (asset as EffectAsset).ID, asset.Name
                   , ((type & (MediaTypes.AudioTransition | MediaTypes.VideoTransition)) != 0) ? (asset as EffectAsset).RootEffect.Name : ""
                   );
                if (string.IsNullOrEmpty(fileFullName)) { return; }
                // On removal, the stored settings are read back into CustomProperty before the
                // file is deleted, so the asset keeps its settings in memory after leaving the
                // group.
                if (!bAdd)
                {
                    if (File.Exists(fileFullName))
                    {
                        (asset as EffectAsset).CustomProperty = CustomEffectHelper.LoadMyProperties(fileFullName);
                        File.Delete(fileFullName);
                    }
                }
                else
                {
                    // On add, in-memory settings are written to a new file and then cleared from
                    // the asset. An existing file is not overwritten, and in that case
                    // CustomProperty is left as it is.
                    if ((asset as EffectAsset).CustomProperty != null) //copy database asset
                    {
                        if (!File.Exists(fileFullName))
                        {
                            CustomEffectHelper.SaveProperties(fileFullName, (asset as EffectAsset).CustomProperty);
                            (asset as EffectAsset).CustomProperty = null;
                        }
                    }
                    // For matte and film-look effects the mode flags come from the saved settings.
                    // The first frame property whose path contains \Portrait\ marks the asset
                    // portrait-only, one containing \HD\ or \SD\ marks it HD/SD-only, and if none
                    // matches, the flags stay unchanged.
                    if (EffectGuids.IsImageMatteEffect((asset as EffectAsset).ID) || EffectGuids.IsFilmLook((asset as EffectAsset).ID))
                    {
                        CustomProperty customProperties = CustomEffectHelper.LoadMyProperties(fileFullName);
                        if (customProperties != null)
                        {
                            for (int i = 0; i < customProperties.EffectProperty.Properties.Length; i++)
                            {
                                FXProperty fxProperty = customProperties.EffectProperty.Properties[i];
                                if (fxProperty == null)
                                {
                                    continue;
                                }
                                if (fxProperty is FXPropertyFrame)
                                {
                                    string imageFullName = (fxProperty as FXPropertyFrame).Value;
                                    if (imageFullName != null)
                                    {
                                        // A match at index 0 does not count, since the test is
                                        // greater than 0.
                                        if (imageFullName.IndexOf("\\Portrait\\") > 0)
                                        {
                                            (asset as EffectAsset).CanShowInPortraitMode = true;
                                            (asset as EffectAsset).CanShowInHDSDMode = false;
                                            break;
                                        }
                                        else if (imageFullName.IndexOf("\\HD\\") > 0 || imageFullName.IndexOf("\\SD\\") > 0)
                                        {
                                            (asset as EffectAsset).CanShowInPortraitMode = false;
                                            (asset as EffectAsset).CanShowInHDSDMode = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When LoadMyProperties returns null, the flags follow the current
                            // project: portrait only when its aspect ratio is 9x16 and its
                            // resolution is a portrait video, HD/SD otherwise.
                            if(EditingSolution.Manager.CurrentItem.Setting.AspectRatio.Is9x16 && EditingSolution.Manager.CurrentItem.Setting.Resolution.IsPortraitVideo)
                            {
                                (asset as EffectAsset).CanShowInPortraitMode = true;
                                (asset as EffectAsset).CanShowInHDSDMode = false;
                            }
                            else
                            {
                                (asset as EffectAsset).CanShowInPortraitMode = false;
                                (asset as EffectAsset).CanShowInHDSDMode = true;
                            }
                        }
                    }
                }

            }
        }
        public void AddToFavorite(AssetType assetType,string customName)
        {
            // Only the five listed asset types map to a group; any other type returns with nothing
            // changed.
            MediaTypes mediaTypes = MediaTypes.None;
            switch (assetType)
            {
                case AssetType.AudioEffect:
                    mediaTypes = MediaTypes.AudioEffect;
                    break;
                case AssetType.AudioTransition:
                    mediaTypes = MediaTypes.AudioTransition;
                    break;
                case AssetType.VideoTransition:
                    mediaTypes = MediaTypes.VideoTransition;
                    break;
                case AssetType.Text:
                    mediaTypes = MediaTypes.Text;
                    break;
                case AssetType.VideoEffect:
                    mediaTypes = MediaTypes.VideoEffect;
                    break;
                default:
                    return;
            }
            StaticGroup staticGroup = GetMyGroup(mediaTypes);
            // Only the first asset whose Name equals customName exactly (ordinal, case-sensitive)
            // is marked; later assets with the same name are left as they are.
            foreach (Asset item in staticGroup.Assets)
            {
                if(customName.Equals(item.Name))
                {
                    item.IsFavorite = true;
                    break;
                }
            }
        }
        #region IDisposable 成员
        /// <summary>
        /// Releases only the two collections, and only when called from the public Dispose.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _myGroups.Clear();
                _nameToTypeMaps.Clear();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion;
    }
}
