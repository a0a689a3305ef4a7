using System;
using System.Collections.Generic;
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    /// <summary>
    /// Summary description for IMediaAsset.
    /// </summary>
    public enum LabelType
    {
        Transparent = 0,
        Brush_A,            // 1
        Brush_B,            // 2
        Brush_C,            // 3
        Brush_D,            // 4
        Brush_E,            // 5
        Brush_F,            // 6
        Brush_G,            // 7
        Brush_H,            // 8
        Brush_I,            // 9
        Brush_J,            // 10
    }

    public interface IMediaAsset
    {
        /// <summary>
		/// Get asset library ID
		/// </summary>        
        AssetId ID { get; }

        /// <summary>
        /// Get asset type
        /// </summary>
        AssetType Type { get; }

        /// <summary>
        /// Get asset name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Full video file name, that is the file name with extension.
        /// E.g. dvr.mpg
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// Get the CheckSum of file.
        /// </summary>
        string CheckSum { get; }

        FrameSource ThumbnailSource { get; }

        /// <summary>
        /// The asset media duration, get value from MovieInterface
        /// </summary>
        long Duration { get; }

        long VideoStreamDuration { get; }

        long AudioStreamDuration { get; }

        /// <summary>
        /// The asset duration, eg: 5 seconds for image.
        /// </summary>
        long MediaDuration { get; }        

        int VideoStreamIndex { get; }

        int AudioStreamIndex { get; set; }

        int ImageStreamIndex { get; }

        bool HasAudioStream { get; }

        int AudioStreamCount { get; }

        IList<int> AudioStreamIndexList { get; }

        bool IsSlideShow { get; }

        System.Collections.ObjectModel.Collection<AssetId> SlidesList { get; }

        long MarkIn { get; }

        long MarkOut { get; }

        int Orientation { get; }

        int ColorDepth { get; }

        string AITags { get; set; }

        string Faces { get; set; }

        string Place { get; set; }

        List<string> ListAITags { get; set; }

        List<string> ListFaceNames { get; set; }

        List<string> ListPlaces { get; set; }

        LabelType Label2 { get; }

        int ReferenceCount { get; set;}

        long FileSize { get;}

        /// <summary>
        /// Get Last write time
        /// </summary>
        DateTime LastWriteTime { get; }

        VMDResolution Resolution { get;}

        VMDAspectRatio AspectRatio { get; }

        VMDSampleFormat SampleFormat { get; }

        VMDFrameRate FrameRate { get; }

        VMDSamplingRate SamplingRate { get; }

        VMDAudioChannel AudioChannel { get; }

        VMDFrameStruct FrameStruct { get; }

        /// <summary>
        /// Get video stream format from media asset.
        /// </summary>
        VMDStreamFormat StreamFormat { get; }

        /// <summary>
        /// Get audio stream format from media asset.
        /// </summary>
        VMDStreamFormat AudioStreamFormat
        {
            get;
        }

        long VideoBitrate { get; }

        long AudioBitrate { get; }

        VMDMimeType MimeType { get; }

        double Rotation { get; }

        int AudioBitsPerSample { get; }

        int AudioSamplesPerSec { get; }

        int VideoBitDepth { get; }
    }
}
