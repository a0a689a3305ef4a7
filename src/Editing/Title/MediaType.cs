/*
 * Three media kinds that a clip can hold: video, audio or still image.
 */
namespace SelleVan.Editing.Title
{
    public enum MediaType
    {
        Video,
        Audio,
        Image
    }
}
