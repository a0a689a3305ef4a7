using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;

namespace SelleVan.Assets
{
    /// <summary>
    /// The basic effects every clip carries (the linear transform for anchor, position, scale, rotation
    /// and opacity, and the audio level). They are not listed in the library but are found by id.
    /// </summary>
    internal static class BasicEffects
    {
        private static IList<EffectAsset> _effects;

        private static IList<EffectAsset> Effects
        {
            get
            {
                if (_effects == null)
                {
                    _effects = new List<EffectAsset>
                    {
                        new EffectAsset("Linear Transform", MediaTypes.VideoEffect, EffectGuids.LinearTransformEffect),
                        new EffectAsset("Audio Level", MediaTypes.AudioEffect, EffectGuids.AudioLevelEffect)
                    };
                }
                return _effects;
            }
        }

        public static EffectAsset GetEffectByID(AssetId assetId)
        {
            foreach (EffectAsset effect in Effects)
            {
                if (effect.AssetID == assetId)
                {
                    return effect;
                }
            }
            return null;
        }

        public static EffectAsset GetEffectByID(Guid id)
        {
            foreach (EffectAsset effect in Effects)
            {
                if (effect.ID == id)
                {
                    return effect;
                }
            }
            return null;
        }
    }
}
