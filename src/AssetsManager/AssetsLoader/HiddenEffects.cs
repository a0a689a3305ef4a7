/*
 * Keeps a process-wide list of effect assets and looks them up either by Guid with an optional
 * sub-id or by AssetId. The list is created on the first add, so lookups made before any add
 * return null. Lookups scan in insertion order, so when entries share an ID the earliest one added
 * wins.
 */
using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager.AssetsLoader
{
    internal class HiddenEffects
    {
        static IList<EffectAsset> _hiddenEffects = null;

        public static void AddToHiddenEffects(EffectAsset effect)
        {
            // The list is created even when the effect passed in is null, so after any add,
            // lookups scan an empty list instead of returning at the null check.
            if (_hiddenEffects == null)
            {
                _hiddenEffects = new List<EffectAsset>();
            }
            if (effect == null)
                return;
            _hiddenEffects.Add(effect);       
        }      

        public static EffectAsset GetEffectByID(Guid id, int subId)
        {
            if (_hiddenEffects == null)
                return null;
            foreach (EffectAsset asset in _hiddenEffects)
            {
                // A non-negative subId only matches SpecialEffect entries whose ID and SubId both
                // match; a negative one, such as -1, matches any entry by ID alone.
                if (subId >= 0)//special effect
                {
                    SpecialEffect se = asset as SpecialEffect;
                    if (se != null && se.ID == id && se.SubId == subId)
                    {
                        return asset;
                    }
                }
                else
                {
                    if (asset != null && asset.ID == id)
                    {
                        return asset;
                    }
                }
            }

            return null;
        }

        public static EffectAsset GetEffectByID(AssetId assetId)
        {
            if (_hiddenEffects == null)
                return null;
            foreach (EffectAsset asset in _hiddenEffects)
            {
                if (asset != null && asset.AssetID == assetId)
                {
                    return asset;
                }
            }

            return null;
        }
    }
}
