/*
 * Enumerates three thread options; PublisherThread, being zero, is the enum's default value.
 */
namespace SelleVan.Utilities
{
    public enum ThreadOption
    {
        PublisherThread = 0,
        UIThread = 1,
        BackgroundThread = 2
    }
}
