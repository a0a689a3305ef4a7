using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.AssetsManager.AssetsLoader;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Summary description for ExternalDecoder.
    /// </summary>
    public enum ExternalDecoder
    {
        None,
        QuickTime
    }
}
