// Stand-in for the NEE media detector (NeMediaDetectorClass, INeMediaInfo, INeStreamInfo, NMD*): reports the streams of a file read through TagLibSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace NEE
{
    /// <summary>
    /// Stream types; the callers' other spellings name the same values.
    /// </summary>
    public enum NMDStreamType
    {
        NMDST_Unknown = 0,
        NMDST_Video = 1,
        NMDST_Audio = 2,
        NMDST_Image = 3,
        NMDS_VIDEO = NMDST_Video,
        NMDS_AUDIO = NMDST_Audio,
        NMDS_IMAGE = NMDST_Image,
        Video = NMDST_Video
    }

    public enum NMDVideoCodec
    {
        NMD_VIDEO_CODEC_UNKNOWN,
        NMD_VIDEO_CODEC_APPLE_PRORES,
        NMD_VIDEO_CODEC_HAP
    }

    public enum NMDAudioCodec
    {
        NMD_AUDIO_CODEC_UNKNOWN,
        NMD_AUDIO_CODEC_APPLE_LOSSLESS,
        NMD_AUDIO_CODEC_OFFICIAL_DTS,
        NMD_AUDIO_CODEC_DNH,
        /// <summary>A codec the detector read that is none of the above.</summary>
        NMD_AUDIO_CODEC_OTHER
    }

    public enum NMDChannels
    {
        NMD_CHANNELS_UNKNOWN,
        NMD_CHANNELS_MONO,
        NMD_CHANNELS_STEREO,
        NMD_CHANNELS_MULTI
    }

    public enum NMDFrameStruct
    {
        NMD_FRM_UNKNOWN,
        NMD_FRM_PROGRESSIVE,
        NMD_FRM_INTERLACED
    }

    public enum NMDAspectRatio
    {
        NMD_ASPECT_RATIO_UNKNOWN,
        NMD_ASPECT_RATIO_4_3,
        NMD_ASPECT_RATIO_16_9
    }

    public enum NMDTVFormat
    {
        NMD_TV_FORMAT_UNKNOWN,
        NMD_TV_FORMAT_NTSC,
        NMD_TV_FORMAT_PAL
    }

    public struct NMDVideoInfo
    {
        public int lWidth;
        public int lHeight;
        public double fRealFrameRate;
        public NMDAspectRatio AspectRatio;
        public NMDFrameStruct frameStruct;
        public int lBitrate;
        public NMDTVFormat tvForamt;
        public NMDVideoCodec videoCodec;
    }

    public struct NMDAudioInfo
    {
        public NMDChannels Channels;
        public int lBitsPerSample;
        public int lSamplesPerSec;
        public int lBitrate;
        public NMDAudioCodec audioCodec;
        public int refStrmID;
    }

    public struct NMDImageInfo
    {
        public int lWidth;
        public int lHeight;
        public int lColorDepth;
        public int lOrientation;
    }

    public interface INeStreamInfo
    {
        NMDStreamType Type { get; }
        int ID { get; }
        /// <summary>100 ns units.</summary>
        long Duration { get; }
        NMDVideoInfo VideoInfo { get; }
        NMDAudioInfo AudioInfo { get; }
        NMDImageInfo ImageInfo { get; }
        string GetStringValue(string key);
        long GetLongValue(string key);
        double GetDoubleValue(string key);
    }

    public interface INeMediaInfo
    {
        string FormatDescription { get; }
        uint StreamsCount { get; }
        INeStreamInfo GetStreamInfo(uint index);
        string GetStringValue(string key);
    }

    public interface INeMediaDetector
    {
        bool IsThoroughParsing { get; set; }
        INeMediaInfo GetMediaInfo(string fileName, object reserved);
    }

    public class NeMediaDetectorClass : INeMediaDetector
    {
        /// <summary>Kept for the callers; the file is always read in full.</summary>
        public bool IsThoroughParsing { get; set; }

        /// <summary>
        /// Reads the file's container and codecs; a file that can't be read fails as the engine
        /// does, with a COMException.
        /// </summary>
        public INeMediaInfo GetMediaInfo(string fileName, object reserved)
        {
            TagLib.File file;
            try
            {
                file = TagLib.File.Create(fileName, TagLib.ReadStyle.Average);
            }
            catch (Exception ex)
            {
                if (ex is TagLib.UnsupportedFormatException || ex is TagLib.CorruptFileException || ex is IOException
                    || ex is UnauthorizedAccessException || ex is ArgumentException)
                {
                    throw new COMException("Cannot detect media file " + fileName + ": " + ex.Message, unchecked((int)0x80004005));
                }
                throw;
            }

            using (file)
            {
                return new NeMediaInfo(file);
            }
        }
    }

    internal class NeMediaInfo : INeMediaInfo
    {
        private readonly List<INeStreamInfo> _streams = new List<INeStreamInfo>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        internal NeMediaInfo(TagLib.File file)
        {
            FormatDescription = GetMimeType(file);

            TagLib.Tag tag = file.Tag;
            if (tag != null)
            {
                _values["NMDS.MetaData.Album"] = tag.Album;
                _values["NMDS.MetaData.AlbumArtist"] = tag.FirstAlbumArtist;
                _values["NMDS.MetaData.Creator"] = tag.FirstPerformer;
                _values["NMDS.MetaData.Genre"] = tag.FirstGenre;
            }

            TagLib.Properties properties = file.Properties;
            if (properties == null)
            {
                return;
            }

            long duration = properties.Duration.Ticks;
            foreach (TagLib.ICodec codec in properties.Codecs)
            {
                if (codec == null)
                {
                    continue;
                }
                int id = _streams.Count;
                if ((codec.MediaTypes & TagLib.MediaTypes.Video) != 0 && codec is TagLib.IVideoCodec)
                {
                    _streams.Add(NeStreamInfo.FromVideo((TagLib.IVideoCodec)codec, id, duration));
                }
                else if ((codec.MediaTypes & TagLib.MediaTypes.Audio) != 0 && codec is TagLib.IAudioCodec)
                {
                    _streams.Add(NeStreamInfo.FromAudio((TagLib.IAudioCodec)codec, id, duration));
                }
                else if ((codec.MediaTypes & TagLib.MediaTypes.Photo) != 0 && codec is TagLib.IPhotoCodec)
                {
                    _streams.Add(NeStreamInfo.FromImage(((TagLib.IPhotoCodec)codec).PhotoWidth, ((TagLib.IPhotoCodec)codec).PhotoHeight, file, id));
                }
            }

            // Pictures without a codec entry still report their size through the properties.
            if (_streams.Count == 0 && (properties.MediaTypes & TagLib.MediaTypes.Photo) != 0)
            {
                _streams.Add(NeStreamInfo.FromImage(properties.PhotoWidth, properties.PhotoHeight, file, 0));
            }
        }

        public string FormatDescription { get; private set; }

        public uint StreamsCount
        {
            get { return (uint)_streams.Count; }
        }

        public INeStreamInfo GetStreamInfo(uint index)
        {
            if (index >= _streams.Count)
            {
                throw new ArgumentException("No stream " + index);
            }
            return _streams[(int)index];
        }

        public string GetStringValue(string key)
        {
            string value;
            _values.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// The MIME type TagLib read the file as; its own "taglib/ext" names become the kind of
        /// media and the extension.
        /// </summary>
        private static string GetMimeType(TagLib.File file)
        {
            string mimeType = file.MimeType ?? string.Empty;
            if (!mimeType.StartsWith("taglib/", StringComparison.OrdinalIgnoreCase))
            {
                return mimeType;
            }

            TagLib.MediaTypes types = file.Properties == null ? TagLib.MediaTypes.None : file.Properties.MediaTypes;
            string prefix = (types & TagLib.MediaTypes.Video) != 0 ? "video/"
                : (types & TagLib.MediaTypes.Audio) != 0 ? "audio/"
                : "image/";
            return prefix + mimeType.Substring("taglib/".Length);
        }
    }

    internal class NeStreamInfo : INeStreamInfo
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public NMDStreamType Type { get; private set; }

        public int ID { get; private set; }

        public long Duration { get; private set; }

        public NMDVideoInfo VideoInfo { get; private set; }

        public NMDAudioInfo AudioInfo { get; private set; }

        public NMDImageInfo ImageInfo { get; private set; }

        internal static NeStreamInfo FromVideo(TagLib.IVideoCodec codec, int id, long duration)
        {
            NMDVideoInfo info = new NMDVideoInfo();
            info.lWidth = codec.VideoWidth;
            info.lHeight = codec.VideoHeight;
            if (codec is TagLib.Mpeg.VideoHeader)
            {
                TagLib.Mpeg.VideoHeader mpegHeader = (TagLib.Mpeg.VideoHeader)codec;
                info.fRealFrameRate = mpegHeader.VideoFrameRate;
                info.lBitrate = mpegHeader.VideoBitrate;
            }
            if (info.lWidth > 0 && info.lHeight > 0)
            {
                double ratio = (double)info.lWidth / info.lHeight;
                info.AspectRatio = Math.Abs(ratio - 16.0 / 9.0) < 0.01 ? NMDAspectRatio.NMD_ASPECT_RATIO_16_9
                    : Math.Abs(ratio - 4.0 / 3.0) < 0.01 ? NMDAspectRatio.NMD_ASPECT_RATIO_4_3
                    : NMDAspectRatio.NMD_ASPECT_RATIO_UNKNOWN;
            }
            if (Math.Abs(info.fRealFrameRate - 25) < 0.01 || Math.Abs(info.fRealFrameRate - 50) < 0.01)
            {
                info.tvForamt = NMDTVFormat.NMD_TV_FORMAT_PAL;
            }
            else if (Math.Abs(info.fRealFrameRate - 29.97) < 0.01 || Math.Abs(info.fRealFrameRate - 59.94) < 0.01)
            {
                info.tvForamt = NMDTVFormat.NMD_TV_FORMAT_NTSC;
            }

            string description = codec.Description ?? string.Empty;
            if (description.Contains("apc") || description.Contains("ap4"))
            {
                info.videoCodec = NMDVideoCodec.NMD_VIDEO_CODEC_APPLE_PRORES;
            }
            else if (description.IndexOf("hap", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                info.videoCodec = NMDVideoCodec.NMD_VIDEO_CODEC_HAP;
            }

            NeStreamInfo stream = new NeStreamInfo { Type = NMDStreamType.NMDST_Video, ID = id, Duration = duration, VideoInfo = info };
            stream._values["NMDS.MetaData.StreamFormat"] = codec.Description;
            if (info.lWidth > 0 && info.lHeight > 0)
            {
                stream._values["NMDS.MetaData.AspectRatio"] = (double)info.lWidth / info.lHeight;
            }
            return stream;
        }

        internal static NeStreamInfo FromAudio(TagLib.IAudioCodec codec, int id, long duration)
        {
            NMDAudioInfo info = new NMDAudioInfo();
            info.Channels = codec.AudioChannels == 1 ? NMDChannels.NMD_CHANNELS_MONO
                : codec.AudioChannels == 2 ? NMDChannels.NMD_CHANNELS_STEREO
                : codec.AudioChannels > 2 ? NMDChannels.NMD_CHANNELS_MULTI
                : NMDChannels.NMD_CHANNELS_UNKNOWN;
            TagLib.ILosslessAudioCodec lossless = codec as TagLib.ILosslessAudioCodec;
            info.lBitsPerSample = lossless != null ? lossless.BitsPerSample : 0;
            info.lSamplesPerSec = codec.AudioSampleRate;
            info.lBitrate = codec.AudioBitrate * 1000;
            info.refStrmID = id;

            string description = codec.Description ?? string.Empty;
            if (description.Contains("alac"))
            {
                info.audioCodec = NMDAudioCodec.NMD_AUDIO_CODEC_APPLE_LOSSLESS;
            }
            else
            {
                info.audioCodec = NMDAudioCodec.NMD_AUDIO_CODEC_OTHER;
            }

            NeStreamInfo stream = new NeStreamInfo { Type = NMDStreamType.NMDST_Audio, ID = id, Duration = duration, AudioInfo = info };
            stream._values["NMDS.MetaData.StreamFormat"] = codec.Description;
            if (info.lBitsPerSample > 0)
            {
                stream._values["NMDS.MetaData.BitDepth"] = (long)info.lBitsPerSample;
            }
            return stream;
        }

        internal static NeStreamInfo FromImage(int width, int height, TagLib.File file, int id)
        {
            NMDImageInfo info = new NMDImageInfo();
            info.lWidth = width;
            info.lHeight = height;
            TagLib.Image.File image = file as TagLib.Image.File;
            if (image != null && image.ImageTag != null)
            {
                info.lOrientation = (int)image.ImageTag.Orientation;
            }
            return new NeStreamInfo { Type = NMDStreamType.NMDST_Image, ID = id, ImageInfo = info };
        }

        public string GetStringValue(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? Convert.ToString(value) : null;
        }

        public long GetLongValue(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? Convert.ToInt64(value) : 0;
        }

        public double GetDoubleValue(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? Convert.ToDouble(value) : 0;
        }
    }
}
