
/*
 * Internal favorite contract: it gives data for saving and sets the favorite flag.
 */
namespace SelleVan.AssetsManager
{
    internal interface IFavorite
    {
        FavoriteData GetDataForSave();

        void SetFavoriteInternal(bool isFavorite);
    }
}
