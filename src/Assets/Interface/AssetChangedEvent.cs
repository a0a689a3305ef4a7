using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// AssetChangedEvent
    /// </summary>
    public class AssetChangedEvent : CompositeWpfEvent<AssetChangedEventArgs>
    {
    }
}
