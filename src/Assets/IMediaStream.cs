/*
 * Common base of audio, video and image stream descriptions; it holds only the index.
 */
namespace SelleVan.Assets
{
    public interface IMediaStream
    {
        int StreamIndex { get; }
    }
}
