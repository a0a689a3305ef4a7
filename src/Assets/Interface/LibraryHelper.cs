/*
 * Static helpers that look up effect and media asset IDs, pick a random video transition and test
 * whether two effects may coexist, mostly by asking the shared CategoryManager instance. The class
 * also keeps its own list of effects made by CreateEffectAsset, so asking again for the same name,
 * type and ID returns the same AssetId. Lookups that find nothing return null or false.
 */
using SelleVan.AssetsManager;
using System.Collections.Generic;
using SelleVan.Common;
using System;

namespace SelleVan.Assets.Interface
{
    public class LibraryHelper
    {
        /// <summary>
        /// Grows for the life of the process; this class never removes entries.
        /// </summary>
        private static IList<EffectAsset> _hiddenEffects = new List<EffectAsset>();

        public static AssetId GetEffectAssetId(Guid neeGuid, int subId)
        {
            EffectAsset asset = CategoryManager.Instance.GetEffectByID(neeGuid, subId);
            if (asset != null)
            {
                return asset.AssetID;
            }

            return null;
        }

        public static AssetId GetEffectAssetId(NEE.INeTimelineEffectBase neEffect)
        {
            // The sub ID is worked out from the effect object, and the lookup then uses the
            // effect's GUID together with that sub ID.
            int subId = SubIdProvider.GetSubIdFromNETLEffect(neEffect);
            return GetEffectAssetId(neEffect.GUID, subId);
        }

        public static AssetId CreateEffectAsset(string name, AssetType type, Guid id)
        {
            foreach (EffectAsset asset in _hiddenEffects)
            {
                // This is a linear search. The AssetType is cast straight to MediaTypes, so the
                // two enums have to share numeric values for the match to mean the same type.
                if (asset.Name == name
                    && asset.MediaType == (MediaTypes)type
                    && asset.ID == id)
                {
                    return asset.AssetID;
                }
            }

            EffectAsset effect = new EffectAsset(name, (MediaTypes)type, id);
            _hiddenEffects.Add(effect);
            return effect.AssetID;
        }

        public static bool NotAllowExistAtSameTime(AssetId sourceId, AssetId targetId)
        {
            // A null or unknown id on either side yields false, so the pair is treated as allowed.
            if (sourceId == null || targetId == null)
            {
                return false;
            }

            EffectAsset sourceEffect = CategoryManager.Instance.GetEffectByID(sourceId);
            if (sourceEffect == null)
            {
                return false;
            }

            EffectAsset targetEffect = CategoryManager.Instance.GetEffectByID(targetId);
            if (targetEffect == null)
            {
                return false;
            }

            return CategoryManager.Instance.NotAllowExistAtSameTime(sourceEffect, targetEffect);
        }

        public static AssetId GetRandomVideoTransition(Random random)
        {
            IList<AssetId> assetIdList = CategoryManager.Instance.GetAllVideoTransitions();
            if (assetIdList != null && assetIdList.Count > 0)
            {
                // The upper bound of Next is exclusive, so with 5 transitions the index runs from
                // 0 to 4; the caller's Random decides the sequence.
                int randomIndex = random.Next(0, assetIdList.Count);
                NVTrace.DebugOutput("GetRandomVideoTransition index {0}", randomIndex);
                return assetIdList[randomIndex];
            }
            return null;
        }

        public static bool MovieOptionApplied
        {
            get
            {
                return CategoryManager.Instance.VideoFormatAdapter.HasApplied;
            }
        }

        public static AssetId GetMediaAssetSwiftly(string filePath)
        {
            FileAsset fileAsset = FileAssetDetector.GetFileAssetSwiftly(filePath);
            if (fileAsset != null)
            {
                return fileAsset.AssetID;
            }

            return null;
        }
    }
}
