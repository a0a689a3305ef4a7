/*
 * Time display contract: the current time and the items lying under it.
 */
using System.Collections.Generic;

namespace SelleVan.Movie.Interface
{
    public interface ITimeShow
    {
        long CurrentTime { get; }
        List<IMovieItem> ItemsUnderCurrentTime { get; }
    }
}
