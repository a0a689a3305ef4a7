/*
 * Answers IMediaAsset queries for one Asset by resolving it to the file behind it: a sub clip
 * resolves to the file it was cut from, and any other asset resolves to itself when it is a
 * FileAsset. Private properties build a chain from that file to its video file and its video and
 * audio formats, each null when the asset lacks it. Every public property reads through this chain
 * and falls back to a neutral value such as 0, -1, null, Transparent or Unknown. MediaAsset has to
 * be set before reading, since ID, Type, Name, CheckSum, ThumbnailSource and ReferenceCount read
 * it directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SelleVan.Assets.Interface;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// The library's view (IMediaAsset) of a media asset, behind its AssetId. A sub clip answers with
    /// the file it is cut from, except for its name, range, label and thumbnail.
    /// </summary>
    public sealed class MediaAssetHelper : IMediaAsset
    {
        /// <summary>
        /// Gets or sets the asset answered for.
        /// </summary>
        public Asset MediaAsset { get; set; }

        #region Parts of the asset

        private SubClip SubClip
        {
            // Null unless the asset is a sub clip; properties test it first wherever a sub clip
            // answers differently from its file.
            get { return MediaAsset as SubClip; }
        }

        private FileAsset FileAsset
        {
            // When MediaAsset is null, both casts give null, so the file-based properties fall
            // back to their defaults instead of throwing.
            get { return SubClip != null ? SubClip.FileAsset : MediaAsset as FileAsset; }
        }

        private VideoFile VideoFile
        {
            get { return FileAsset as VideoFile; }
        }

        private VideoFormat VideoFormat
        {
            // Null for audio, picture and other non-video assets, which sends every video-format
            // property to its default.
            get { return VideoFile != null ? VideoFile.VideoFormat : null; }
        }

        private AudioFormat AudioFormat
        {
            // Checked in the order video file, audio file, music asset; the first match supplies
            // the format.
            get
            {
                if (VideoFile != null)
                {
                    return VideoFile.AudioFormat;
                }
                if (FileAsset is AudioFile)
                {
                    return ((AudioFile)FileAsset).AudioFormat;
                }
                if (FileAsset is MusicAsset)
                {
                    return ((MusicAsset)FileAsset).AudioFormat;
                }
                return null;
            }
        }

        #endregion

        public AssetId ID
        {
            get { return MediaAsset.AssetID; }
        }

        public AssetType Type
        {
            get { return (AssetType)MediaAsset.MediaType; }
        }

        public string Name
        {
            get { return MediaAsset.Name; }
        }

        public string FullName
        {
            // Always the source file's path, also for a sub clip.
            get { return FileAsset != null ? FileAsset.FullName : null; }
        }

        public string CheckSum
        {
            // A sub clip reports the checksum of the file it was cut from.
            get { return SubClip != null ? SubClip.FileAsset.CheckSum : MediaAsset.CheckSum; }
        }

        public FrameSource ThumbnailSource
        {
            get { return MediaAsset.ThumbnailSource; }
        }

        public long Duration
        {
            get
            {
                // A sub clip reports its own length, a plain file its full length, and no file
                // gives zero.
                if (SubClip != null)
                {
                    return SubClip.Duration;
                }
                return FileAsset != null ? FileAsset.Duration : 0;
            }
        }

        public long VideoStreamDuration
        {
            get { return VideoFile != null ? VideoFile.VideoStreamDuration : 0; }
        }

        public long AudioStreamDuration
        {
            // Uses the same order as AudioFormat (video file, audio file, music asset) and gives
            // zero otherwise.
            get
            {
                if (VideoFile != null)
                {
                    return VideoFile.AudioStreamDuration;
                }
                if (FileAsset is AudioFile)
                {
                    return ((AudioFile)FileAsset).AudioStreamDuration;
                }
                if (FileAsset is MusicAsset)
                {
                    return ((MusicAsset)FileAsset).AudioStreamDuration;
                }
                return 0;
            }
        }

        public long MediaDuration
        {
            get
            {
                // Unlike Duration, this ignores any sub clip range and reports the whole source
                // file.
                AVFile avFile = FileAsset as AVFile;
                if (avFile != null)
                {
                    return avFile.MediaDuration;
                }
                return FileAsset != null ? FileAsset.Duration : 0;
            }
        }

        public int VideoStreamIndex
        {
            // -1 marks a missing stream, matching the audio and image indexes.
            get { return VideoFile != null ? VideoFile.VideoStreamIndex : -1; }
        }

        public int AudioStreamIndex
        {
            get
            {
                if (VideoFile != null)
                {
                    return VideoFile.AudioStreamIndex;
                }
                if (FileAsset is AudioFile)
                {
                    return ((AudioFile)FileAsset).AudioStreamIndex;
                }
                if (FileAsset is MusicAsset)
                {
                    return ((MusicAsset)FileAsset).AudioStreamIndex;
                }
                return -1;
            }
            // The new index is written to the underlying file, not to the sub clip, and is ignored
            // for assets without audio.
            set
            {
                if (VideoFile != null)
                {
                    VideoFile.AudioStreamIndex = value;
                }
                else if (FileAsset is AudioFile)
                {
                    ((AudioFile)FileAsset).AudioStreamIndex = value;
                }
                else if (FileAsset is MusicAsset)
                {
                    ((MusicAsset)FileAsset).AudioStreamIndex = value;
                }
            }
        }

        public int ImageStreamIndex
        {
            get
            {
                // Only picture files have an image stream; every other asset gives -1.
                PictureFile pictureFile = FileAsset as PictureFile;
                return pictureFile != null ? pictureFile.ImageStreamIndex : -1;
            }
        }

        public bool HasAudioStream
        {
            // Every getter path uses -1 for no audio, so any index of zero or more counts as a
            // stream.
            get { return AudioStreamIndex >= 0; }
        }

        public int AudioStreamCount
        {
            get
            {
                if (VideoFile != null)
                {
                    return VideoFile.AudioStreamCount;
                }
                // Only video files report several audio streams; any other asset has at most one.
                return HasAudioStream ? 1 : 0;
            }
        }

        public IList<int> AudioStreamIndexList
        {
            get
            {
                List<int> indexes = new List<int>();
                // A video file without its format dictionary falls through to the single-index
                // branch; the keys follow the dictionary's enumeration order.
                if (VideoFile != null && VideoFile.AudioFormatsDic != null)
                {
                    indexes.AddRange(VideoFile.AudioFormatsDic.Keys);
                }
                else if (HasAudioStream)
                {
                    indexes.Add(AudioStreamIndex);
                }
                return indexes;
            }
        }

        public bool IsSlideShow
        {
            // False for every asset that is not a video file.
            get { return VideoFile != null && VideoFile.IsSlideShow; }
        }

        public Collection<AssetId> SlidesList
        {
            // Null rather than an empty collection for non-video assets.
            get { return VideoFile != null ? VideoFile.SlideAssetIdList : null; }
        }

        public long MarkIn
        {
            get
            {
                if (SubClip != null)
                {
                    return SubClip.MarkIn;
                }
                AVFile avFile = FileAsset as AVFile;
                // An AV file reports the range of its inner clip; other files start at zero.
                return avFile != null ? avFile.InnerClip.MarkIn : 0;
            }
        }

        public long MarkOut
        {
            get
            {
                if (SubClip != null)
                {
                    return SubClip.MarkOut;
                }
                AVFile avFile = FileAsset as AVFile;
                // Files that are not AV files end at Duration; for example, such a file whose
                // Duration is 5000 reports MarkIn 0 and MarkOut 5000.
                return avFile != null ? avFile.InnerClip.MarkOut : Duration;
            }
        }

        public int Orientation
        {
            get
            {
                // Pictures report their stored orientation; all other assets give zero.
                PictureFile pictureFile = FileAsset as PictureFile;
                return pictureFile != null ? pictureFile.Orientation : 0;
            }
        }

        public int ColorDepth
        {
            get
            {
                if (FileAsset is PictureFile)
                {
                    // Pictures give their image format's depth and graphics assets their own; all
                    // others give zero.
                    return ((PictureFile)FileAsset).ImageFormat.ColorDepth;
                }
                if (FileAsset is GraphicsAsset)
                {
                    return ((GraphicsAsset)FileAsset).ColorDepth;
                }
                return 0;
            }
        }

        /// <summary>
        /// This and the five properties below are kept on the helper itself and are neither read
        /// from nor written to MediaAsset.
        /// </summary>
        public string AITags { get; set; }

        public string Faces { get; set; }

        public string Place { get; set; }

        public List<string> ListAITags { get; set; }

        public List<string> ListFaceNames { get; set; }

        public List<string> ListPlaces { get; set; }

        public LabelType Label2
        {
            get
            {
                // A sub clip carries its own label, separate from its file's label.
                if (SubClip != null)
                {
                    return SubClip.Label2;
                }
                return FileAsset != null ? FileAsset.Label2 : LabelType.Transparent;
            }
        }

        public int ReferenceCount
        {
            get { return MediaAsset.ReferenceCount; }
            // The count is stored on MediaAsset, so for a sub clip it is the sub clip's count, not
            // its file's.
            set { MediaAsset.ReferenceCount = value; }
        }

        public long FileSize
        {
            get { return FileAsset != null ? FileAsset.Size : 0; }
        }

        public DateTime LastWriteTime
        {
            // DateTime.MinValue stands for no file.
            get { return FileAsset != null ? FileAsset.LastWriteTime : DateTime.MinValue; }
        }

        public VMDResolution Resolution
        {
            get
            {
                // Sizes come from the video, picture or graphics asset; anything else yields a 0
                // by 0 resolution.
                if (VideoFile != null)
                {
                    return VMDResolution.FromInt(VideoFile.Width, VideoFile.Height);
                }
                if (FileAsset is PictureFile)
                {
                    return VMDResolution.FromInt(((PictureFile)FileAsset).Width, ((PictureFile)FileAsset).Height);
                }
                if (FileAsset is GraphicsAsset)
                {
                    return VMDResolution.FromInt(((GraphicsAsset)FileAsset).Width, ((GraphicsAsset)FileAsset).Height);
                }
                return VMDResolution.FromInt(0, 0);
            }
        }

        /// <summary>
        /// The display aspect ratio of a video, or the ratio of the pixel size where it is unknown or the asset is a picture.
        /// </summary>
        public VMDAspectRatio AspectRatio
        {
            get
            {
                // A known aspect ratio from the video format wins over the pixel size.
                if (VideoFormat != null && VideoFormat.AspectRatio != SelleVan.AssetsManager.AspectRatio.Unknown)
                {
                    return VMDAspectRatio.FromAspectRatio(VideoFormat.AspectRatio);
                }

                VMDResolution resolution = Resolution;
                // Example: 1920 by 1080 gives 1920 / 1080, about 1.78; a height of zero, as for
                // audio, skips the division and gives Unknown.
                if (resolution.Height > 0)
                {
                    return VMDAspectRatio.FromDouble((double)resolution.Width / resolution.Height);
                }
                return VMDAspectRatio.FromAspectRatio(SelleVan.AssetsManager.AspectRatio.Unknown);
            }
        }

        public VMDSampleFormat SampleFormat
        {
            get { return VMDSampleFormat.FromSampleFormat(VideoFormat != null ? VideoFormat.SampleFormat : SelleVan.AssetsManager.SampleFormat.Unknow); }
        }

        public VMDFrameRate FrameRate
        {
            get
            {
                // Without a video format, the frame rate is Unknown with a real rate of zero.
                return VideoFormat != null
                    ? VMDFrameRate.FromFrameRate(VideoFormat.FrameRate, VideoFormat.RealFrameRate)
                    : VMDFrameRate.FromFrameRate(SelleVan.AssetsManager.FrameRate.Unknown, 0);
            }
        }

        public VMDSamplingRate SamplingRate
        {
            // Takes the same SamplesPerSec as AudioSamplesPerSec, wrapped in a VMDSamplingRate.
            get { return VMDSamplingRate.FromInt(AudioFormat != null ? AudioFormat.SamplesPerSec : 0); }
        }

        public VMDAudioChannel AudioChannel
        {
            get { return VMDAudioChannel.FromAudioChannel(AudioFormat != null ? AudioFormat.Channel : SelleVan.AssetsManager.AudioChannel.Unknown); }
        }

        public VMDFrameStruct FrameStruct
        {
            get { return VMDFrameStruct.FromFrameStruct(VideoFormat != null ? VideoFormat.FrameStruct : SelleVan.AssetsManager.FrameStruct.Unknown); }
        }

        public VMDStreamFormat StreamFormat
        {
            get
            {
                // Picked in the order video, picture, graphics, then audio; for an asset with none
                // of these, the result is null.
                if (VideoFormat != null)
                {
                    return VideoFormat.StreamFormat;
                }
                if (FileAsset is PictureFile)
                {
                    return ((PictureFile)FileAsset).ImageFormat.StreamFormat;
                }
                if (FileAsset is GraphicsAsset)
                {
                    return ((GraphicsAsset)FileAsset).StreamFormat;
                }
                return AudioStreamFormat;
            }
        }

        public VMDStreamFormat AudioStreamFormat
        {
            // Null when the asset has no audio format, and StreamFormat passes this null on.
            get { return AudioFormat != null ? AudioFormat.StreamFormat : null; }
        }

        public long VideoBitrate
        {
            get { return VideoFormat != null ? VideoFormat.Bitrate : 0; }
        }

        public long AudioBitrate
        {
            get { return AudioFormat != null ? AudioFormat.Bitrate : 0; }
        }

        public VMDMimeType MimeType
        {
            get { return FileAsset != null ? FileAsset.MimeType : VMDMimeType.FromString(string.Empty); }
        }

        public double Rotation
        {
            get { return VideoFormat != null ? VideoFormat.Rotation : 0; }
        }

        public int AudioBitsPerSample
        {
            get { return AudioFormat != null ? AudioFormat.BitsPerSample : 0; }
        }

        public int AudioSamplesPerSec
        {
            get { return AudioFormat != null ? AudioFormat.SamplesPerSec : 0; }
        }

        public int VideoBitDepth
        {
            // The bit depth is cast to int; without a video format the result is zero.
            get { return VideoFormat != null ? (int)VideoFormat.BitDepth : 0; }
        }
    }
}
