/*
 * Describes an audio stream: duration, format, sampling rate, channel layout and bit rate, each as
 * a VMD value.
 */
using SelleVan.Utilities;

namespace SelleVan.Assets
{
    public interface IAudioStream : IMediaStream
    {
        VMDDuration Duration { get; }
        VMDStreamFormat StreamFormat { get; }
        VMDSamplingRate SamplingRate { get; }
        VMDAudioChannel AudioChannel { get; }
        VMDBitrate BitRate { get; }
    }
}
