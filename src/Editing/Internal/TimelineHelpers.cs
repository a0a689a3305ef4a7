using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;

namespace SelleVan.Editing.Internal
{
    class TimelineHelpers
    {
        static AssetId s_blackBackgroundAssetID;

        internal static AssetId CreateBlackBackgroundImage(ILibrary library, double aspectRatio)
        {
            if (s_blackBackgroundAssetID == null)
            {
                var backgroundProvider  = new BackgroundImageFetcher(aspectRatio);

                AssetHelper.AssetDispathcer.Invoke(() => { AcmeAdapter.OpenAcme(backgroundProvider); });
                if(!string.IsNullOrEmpty(backgroundProvider.ImagePath))
                    s_blackBackgroundAssetID = library.GetHiddenAsset(backgroundProvider.ImagePath);
            }
            return s_blackBackgroundAssetID;
        }
    }
}
