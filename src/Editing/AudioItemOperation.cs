/*
 * Extension method that copies a new native media duration onto a music item and onto each effect
 * in its basic and custom effect lists, so the item and its effects report the same length.
 */
using SelleVan.Common;
using SelleVan.Assets;
using SelleVan.Assets.Interface;

namespace SelleVan.Editing
{
    public static class AudioItemOperation
    {
        public static void UpdateNativeDuration(this AudioItem audioItem, long duration)
        {
            // A null item or an item whose asset type is not music is left unchanged.
            if (audioItem != null)
            {
                if (audioItem.AssetType == AssetType.Music)
                {
                    audioItem.NativeMediaDuration = duration;
                    foreach (EffectItem effect in audioItem.BasicEffects)
                    {
                        effect.NativeMediaDuration = duration;
                    }
                    foreach (EffectItem effect in audioItem.CustomEffects)
                    {
                        effect.NativeMediaDuration = duration;
                    }
                }
            }
        }
    }
}
