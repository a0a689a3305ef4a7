/*
 * Declares an interface that groups a movie, its asset library, its settings and its undo history
 * as read-only properties.
 */
using SelleVan.Assets.Interface;
using SelleVan.Movie.Interface;
using SelleVan.MovieOption.Interface;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing.Interface
{
    public interface IEditItem
    {
        IMovie Movie { get; }
        ILibrary Library { get; }
        IMovieSetting Setting { get; }
        History History { get; }
    }
}
