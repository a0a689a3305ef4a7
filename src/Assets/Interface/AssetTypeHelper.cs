/*
 * Splits asset types into media and effect kinds. Audio, Video, Graphics, Image and Music are
 * media, None is neither, and every other value counts as an effect.
 */
namespace SelleVan.Assets.Interface
{
    public static class AssetTypeHelper
    {
        public static bool IsMediaType(AssetType type)
        {
            return (type == AssetType.Audio || type == AssetType.Video || type == AssetType.Graphics
                    || type == AssetType.Image || type == AssetType.Music);
        }

        public static bool IsEffectType(AssetType type)
        {
            return !(type == AssetType.Audio || type == AssetType.Video || type == AssetType.Graphics
                     || type == AssetType.Image || type == AssetType.Music || type == AssetType.None);
        }
    }
}
