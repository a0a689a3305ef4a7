/*
 * Track kinds valued 0, 1, 2 and 4, so each uses its own bit, though the enum is not marked Flags.
 */
using NeeLib = NEE;

namespace SelleVan.Editing.Title
{
    public enum TrackType
    {
        None = 0,
        Video = 1,
        Audio = 2,
        Effect = 4,
    }
}
