using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// AddMediaAssetEvent
    /// </summary>
    public class AddMediaAssetEvent : CompositeWpfEvent<AddMediaAssetEventArgs>
    {
    }
}
