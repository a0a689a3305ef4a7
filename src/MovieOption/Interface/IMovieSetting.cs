/*
 * Read-only movie output settings: name, aspect ratio, sample format, resolution, frame rate,
 * sampling rate and audio channels, plus IsSame for comparing with another setting.
 */
using SelleVan.Common;

namespace SelleVan.MovieOption.Interface
{
    public interface IMovieSetting
    {
        string MovieName { get; }
        VMDAspectRatio AspectRatio { get; }
        VMDSampleFormat SampleFormat { get; }
        VMDResolution Resolution { get; }
        VMDFrameRate FrameRate { get; }
        VMDSamplingRate SamplingRate { get; }
        VMDAudioChannel AudioChannel { get; }

        bool IsSame(IMovieSetting setting);
    }
}
