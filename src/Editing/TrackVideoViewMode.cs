using NeeLib = NEE;

namespace SelleVan.Editing
{
    /// <summary>
    /// Track Video View Mode.
    /// </summary>
    public enum TrackVideoViewMode
    {
        ThumbnailsNone,
        ThumbnailsBegining,//videotrack and imagetrack use, current do not need show
        ThumbnailsBoth,//all track use
        ThumbnailsFilmstrip,
    }
}
