/*
 * Channel layouts for audio tracks; UnKnown is zero, the default value.
 */
namespace SelleVan.Editing.Interface
{
    public enum AudioChannel
    {
        UnKnown = 0,
        Mono,
        Stereo,
        Surround
    };
}
