/*
 * Enumerates the media kinds video, audio and image, as 0, 1 and 2.
 */
using System;

namespace SelleVan.Editing.Title
{
    /// <summary>
    ///     Media Type
    /// </summary>
    public enum MeidaType
    {
        Video,
        Audio,
        Image
    }
}
