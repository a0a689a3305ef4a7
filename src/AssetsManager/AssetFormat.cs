/*
 * Mutable records describe video, audio and image stream formats and a bitrate triple. Static
 * converters map the NEE library's enum values onto this program's own enums. Each record class
 * has an empty constructor and a copy constructor that copies every field, so StreamFormat is
 * shared by reference between the copy and its source. The ToString overrides print StreamFormat's
 * DisplayString, or "null" when it is unset, followed by other fields. Converters fall back to an
 * Unknown-style value, or to a 0x0 size, for any input they do not list.
 */
using SelleVan.Utilities;
using System;
using System.Drawing;
using NEE;

namespace SelleVan.AssetsManager
{
    public sealed class VideoFormat
    {
        public int Width;
        public int Height;
        public VMDStreamFormat StreamFormat;
        public AspectRatio AspectRatio;
        public FrameRate FrameRate;
        public FrameStruct FrameStruct;
        public double RealFrameRate;
        public long Bitrate;
        public SampleFormat SampleFormat;
        public long BitDepth;
        public double Rotation;
        /// <summary>
        /// Only the stream name, Width x Height, aspect ratio, nominal frame rate and frame
        /// structure are printed. RealFrameRate, Bitrate, SampleFormat, BitDepth and Rotation do
        /// not appear in the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}x{2} {3} {4} {5}",
                StreamFormat == null ? "null" : StreamFormat.DisplayString,
                Width, Height, AspectRatio, FrameRate, FrameStruct);
        }
        /// <summary>
        /// Throws ArgumentNullException on null and copies all eleven fields.
        /// </summary>
        public VideoFormat(VideoFormat videoFormat)
        {
            if (videoFormat == null)
            {
                throw new ArgumentNullException("videoFormat");
            }

            this.Width = videoFormat.Width;
            this.Height = videoFormat.Height;
            this.StreamFormat = videoFormat.StreamFormat;
            this.AspectRatio = videoFormat.AspectRatio;
            this.FrameRate = videoFormat.FrameRate;
            this.FrameStruct = videoFormat.FrameStruct;
            this.RealFrameRate = videoFormat.RealFrameRate;
            this.Bitrate = videoFormat.Bitrate;
            this.SampleFormat = videoFormat.SampleFormat;
            this.BitDepth = videoFormat.BitDepth;
            this.Rotation = videoFormat.Rotation;
        }

        public VideoFormat()
        {
        }
    }

    public sealed class AudioFormat
    {
        public int BitsPerSample;
        public int SamplesPerSec;
        public VMDStreamFormat StreamFormat;
        public AudioChannel Channel;
        public long Bitrate;
        /// <summary>
        /// Values are printed without units, in the order channel, bitrate, bits per sample and
        /// samples per second.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3} {4}",
              StreamFormat == null ? "null" : StreamFormat.DisplayString,
              Channel, Bitrate, BitsPerSample, SamplesPerSec);
        }

        /// <summary>
        /// Throws ArgumentNullException on null and copies all five fields.
        /// </summary>
        public AudioFormat(AudioFormat  audioFormat)
	{
		if (audioFormat == null)
		{
			throw new ArgumentNullException("audioFormat");
		}

        this.BitsPerSample = audioFormat.BitsPerSample;
        this.SamplesPerSec = audioFormat.SamplesPerSec;
        this.StreamFormat = audioFormat.StreamFormat;
        this.Channel = audioFormat.Channel;
        this.Bitrate = audioFormat.Bitrate;
	}

    public AudioFormat()
    {
    }

    }

    public sealed class ImageFormat
    {
        public int Width;
        public int Height;
        public int ColorDepth;
        public VMDStreamFormat StreamFormat;
        public int Orientation;
        public override string ToString()
        {
            return string.Format("{0} {1}x{2} {3} {4}",
                StreamFormat == null ? "null" : StreamFormat.DisplayString,
                Width, Height, ColorDepth, Orientation);
        }

        /// <summary>
        /// Orientation is not set here and keeps its default of 0.
        /// </summary>
        public ImageFormat(int width,int height,int colorDepth,VMDStreamFormat format)
        {
            Width = width;
            Height = height;
            ColorDepth = colorDepth;
            StreamFormat = format;
        }

        /// <summary>
        /// Throws ArgumentNullException on null and copies all five fields, including Orientation.
        /// </summary>
        public ImageFormat(ImageFormat imageFormat)
        {
            if(imageFormat == null)
            {
                throw new ArgumentNullException("imageFormat");
            }

            this.Width = imageFormat.Width;
            this.Height = imageFormat.Height;
            this.ColorDepth = imageFormat.ColorDepth;
            this.StreamFormat = imageFormat.StreamFormat;
            this.Orientation = imageFormat.Orientation;
        }

        public ImageFormat()
        {
        }
    }

    /// <summary>
    /// A default instance holds zero for Average, Min and Max.
    /// </summary>
    public struct BitrateInfo
    {
        public int Average;
        public int Min;
        public int Max;
        public BitrateInfo(int averageBit, int minBit, int maxBit)
        {
            Average = averageBit;
            Min = minBit;
            Max = maxBit;
        }
    }

    public static class FormatSettings
    {
        /// <summary>
        /// Returns the value unchanged, so both sides use the same unit.
        /// </summary>
        public static int ConvertFromNeBitrate(int bitrate)
        {
            return bitrate;
        }

        public static AspectRatio ConvertFromNeAspectRatio(NMDAspectRatio aspectRatio)
        {
            // Only the 4:3 and 16:9 library values are recognised. AR_221x100 is never produced
            // here, although ConvertAspectRatioToSize accepts it.
            switch (aspectRatio)
            {
                case NMDAspectRatio.NMD_ASPECT_RATIO_4_3:
                    return AspectRatio.AR_4_3;
                case NMDAspectRatio.NMD_ASPECT_RATIO_16_9:
                    return AspectRatio.AR_16_9;
                default:
                    return AspectRatio.Unknown;
            }
        }

        public static FrameStruct ConvertFromNeFrameStruct(NMDFrameStruct frameStruct)
        {
            switch (frameStruct)
            {
                case NMDFrameStruct.NMD_FRM_PROGRESSIVE:
                    return FrameStruct.Progressive;
                case NMDFrameStruct.NMD_FRM_INTERLACED:
                    return FrameStruct.Interlaced;
                default:
                    return FrameStruct.Unknown;
            }
        }

        /// <summary>
        /// Only NTSC and PAL are listed; any other TV format maps to SampleFormat.Unknow.
        /// </summary>
        public static SampleFormat ConvertFromNeTvFormat(NMDTVFormat tvFormat)
        {
            switch (tvFormat)
            {
                case NMDTVFormat.NMD_TV_FORMAT_NTSC:
                    return SampleFormat.NTSC;
                case NMDTVFormat.NMD_TV_FORMAT_PAL:
                    return SampleFormat.PAL;
                default:
                    return SampleFormat.Unknow;
            }
        }

        /// <summary>
        /// More than two channels are taken as the 5.1 layout.
        /// </summary>
        public static AudioChannel ConvertFromNeAudioChannel(NMDChannels channels)
        {
            switch (channels)
            {
                case NMDChannels.NMD_CHANNELS_MONO:
                    return AudioChannel.Mono;
                case NMDChannels.NMD_CHANNELS_STEREO:
                    return AudioChannel.Stereo;
                case NMDChannels.NMD_CHANNELS_MULTI:
                    return AudioChannel.CH_5_1;
                default:
                    return AudioChannel.Unknown;
            }
        }

        /// <summary>
        /// The whole flag combination must match one case exactly, and Init must be set. Leaving
        /// out IsNTSC means PAL, and leaving out IsSD means HD. Is4X3 is only listed without IsSD.
        /// For example, Init|IsNTSC|IsSD gives NTSC_16_9_SD, but Init|IsSD|Is4X3 gives Unknown, and
        /// so does any combination with an extra flag or without Init.
        /// </summary>
        public static AssetFormat ConvertFromVideoFormatFactor(AssetFormatFactor factors)
        {
           switch (factors)
            {
                case AssetFormatFactor.Init | AssetFormatFactor.IsSD | AssetFormatFactor.IsNTSC:
                    return AssetFormat.NTSC_16_9_SD;
                case AssetFormatFactor.Init | AssetFormatFactor.IsNTSC:
                    return AssetFormat.NTSC_16_9_HD;
                case AssetFormatFactor.Init | AssetFormatFactor.IsNTSC | AssetFormatFactor.Is4X3:
                    return AssetFormat.NTSC_4_3;
                case AssetFormatFactor.Init | AssetFormatFactor.IsSD:
                    return AssetFormat.PAL_16_9_SD;
                case AssetFormatFactor.Init:
                    return AssetFormat.PAL_16_9_HD;
                case AssetFormatFactor.Init | AssetFormatFactor.Is4X3:
                    return AssetFormat.PAL_4_3;
                default:
                            return AssetFormat.Unknown;
            }
        }

        /// <summary>
        /// Returns the ratio as a width-by-height pair, e.g. AR_16_9 gives 16x9. Unlisted ratios
        /// give 0x0, so a caller dividing by Height must check for zero.
        /// </summary>
        public static Size ConvertAspectRatioToSize(AspectRatio ratio)
        {
            switch (ratio)
            {
                case AspectRatio.AR_4_3:
                    return new Size(4, 3);
                case AspectRatio.AR_16_9:
                    return new Size(16, 9);
                case AspectRatio.AR_221x100:
                    return new Size(221, 100);
                default:
                    return new Size(0, 0);
            }
        }
    }
}
