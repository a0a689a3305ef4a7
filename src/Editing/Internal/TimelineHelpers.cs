/*
 * Creates a background image through BackgroundImageFetcher, registers it as a hidden asset in the
 * given library and caches the resulting id in static fields. A new image is made only when there
 * is no cached id or the library or aspect ratio differs from the last call.
 */
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;

namespace SelleVan.Editing.Internal
{
    class TimelineHelpers
    {
        static AssetId s_blackBackgroundAssetID;
        static ILibrary s_blackBackgroundLibrary;
        static double s_blackBackgroundAspectRatio;

        internal static AssetId CreateBlackBackgroundImage(ILibrary library, double aspectRatio)
        {
            if (s_blackBackgroundAssetID == null || s_blackBackgroundLibrary != library || s_blackBackgroundAspectRatio != aspectRatio)
            {
                // The id is cleared first, so a fetch that yields no image path returns null and
                // the next call tries again.
                s_blackBackgroundAssetID = null;
                s_blackBackgroundLibrary = library;
                s_blackBackgroundAspectRatio = aspectRatio;
                var backgroundProvider  = new BackgroundImageFetcher(aspectRatio);

                AssetHelper.AssetDispathcer.Invoke(() => { AcmeAdapter.OpenAcme(backgroundProvider); });
                if(!string.IsNullOrEmpty(backgroundProvider.ImagePath))
                    s_blackBackgroundAssetID = library.GetHiddenAsset(backgroundProvider.ImagePath);
            }
            return s_blackBackgroundAssetID;
        }
    }
}
