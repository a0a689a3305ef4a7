/*
 * Movie contract: id, mode, duration, an Initialize call, and lookup of items by ItemId.
 */
using NeeLib = NEE;

namespace SelleVan.Movie.Interface
{
    public interface IMovie
    {
        MovieId Id { get; }
        MovieMode MovieMode { get; }
        long Duration { get; }
        void Initialize();
        IMovieItem GetMovieItem(ItemId id);
    }
}
