/*
 * View contract exposing the current selection and the time display.
 */
namespace SelleVan.Movie.Interface
{
    public interface IMovieView
    {
        ISelected Selected { get; }
        ITimeShow TimeShow { get; }
    }
}
