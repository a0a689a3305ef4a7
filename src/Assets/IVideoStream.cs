/*
 * Describes a video stream: duration, resolution, format, frame rate, aspect ratio, frame
 * structure (progressive or interlaced) and bit rate, each as a VMD value.
 */
using SelleVan.Utilities;

namespace SelleVan.Assets
{
    public interface IVideoStream : IMediaStream
    {
        VMDDuration Duration { get; }
        VMDResolution Resolution { get; }
        VMDStreamFormat StreamFormat { get; }
        VMDFrameRate FrameRate { get; }
        VMDAspectRatio AspectRatio { get; }
        VMDFrameStruct FrameStruct { get; }
        VMDBitrate BitRate { get; }
    }
}
