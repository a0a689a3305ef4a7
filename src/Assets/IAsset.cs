using SelleVan.Assets.Interface;

namespace SelleVan.Assets
{
    /// <summary>
    /// Interface for Asset to provide some same properties
    /// </summary>
    public interface IAsset
    {
        AssetType AssetType { get; }
        Thumbnail Thumbnail { get; }
        bool IsFavorite { get; }
    }
}
