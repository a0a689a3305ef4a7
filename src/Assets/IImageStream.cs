/*
 * Describes a still-image stream: resolution, colour depth, format and orientation, each as a VMD
 * value.
 */
using SelleVan.Utilities;

namespace SelleVan.Assets
{
    public interface IImageStream : IMediaStream
    {
        VMDResolution Resolution { get; }
        VMDColorDepth ColorDepth { get; }
        VMDStreamFormat StreamFormat { get; }
        VMDOrientation Orientation { get; }
    }
}
