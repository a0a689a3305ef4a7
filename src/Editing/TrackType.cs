using System;

namespace SelleVan.Editing
{
    /// <summary>
    /// Track Type.
    /// </summary>
    public enum TrackType
    {
        None = 0,
        Video = 1, //single
        Audio = 2, //single
        Effect = 4, //single
        Subtitle = 8, //single
    }
}
