/*
 * Movie item contract exposing its id, its item type and an untyped virtual item.
 */
namespace SelleVan.Movie.Interface
{
    public interface IMovieItem
    {
        ItemId ItemID { get; }
        ItemType ItemType { get; }
        object GetVirtualItem { get; }
    }
}
