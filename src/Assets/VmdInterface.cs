/*
 * Holds the properties of one video stream and one audio stream as mutable records. Each property
 * reads and writes its own backing field directly, with no checks, conversion or derived values.
 * Any field stays at its type's default until a caller sets it.
 */
using System.Windows;
using System.Windows.Interop;
using SelleVan.Utilities;
using SelleVan;
using SelleVan.Editing;
using SelleVan.Editing.Interface;
using SelleVan.Assets;

namespace SelleVan.Assets
{
    /// <summary>
    /// Each setter stores the value exactly as given. A negative StreamIndex or a mismatched
    /// Resolution and AspectRatio pair is accepted without complaint.
    /// </summary>
    public class VideoStream : IVideoStream
    {
        /// <summary>
        /// StreamIndex starts at 0 until it is set. An unset stream therefore looks the same as the
        /// stream at index 0.
        /// </summary>
        private int streamIndex;
        private VMDDuration duration;
        private VMDResolution resolution;
        private VMDStreamFormat streamFormat;
        private VMDFrameRate frameRate;
        private VMDAspectRatio aspectRatio;
        private VMDFrameStruct frameStruct;
        private VMDBitrate bitRate;

        public int StreamIndex
        {
            get { return streamIndex; }
            set { streamIndex = value; }
        }
        public VMDDuration Duration
        {
            get { return duration; }
            set { duration = value; }
        }
        public VMDResolution Resolution
        {
            get { return resolution; }
            set { resolution = value; }
        }
        public VMDStreamFormat StreamFormat
        {
            get { return streamFormat; }
            set { streamFormat = value; }
        }
        public VMDFrameRate FrameRate
        {
            get { return frameRate; }
            set { frameRate = value; }
        }
        public VMDAspectRatio AspectRatio
        {
            get { return aspectRatio; }
            set { aspectRatio = value; }
        }
        public VMDFrameStruct FrameStruct
        {
            get { return frameStruct; }
            set { frameStruct = value; }
        }
        public VMDBitrate BitRate
        {
            get { return bitRate; }
            set { bitRate = value; }
        }
    }
    /// <summary>
    /// Shares StreamIndex, Duration, StreamFormat and BitRate with VideoStream. It carries
    /// SamplingRate and AudioChannel in place of resolution, frame rate, aspect ratio and frame
    /// structure.
    /// </summary>
    public class AudioStream : IAudioStream
    {
        /// <summary>
        /// Like the video index, this starts at 0 until it is set. An unset audio stream cannot be
        /// told apart from the first stream by this value alone.
        /// </summary>
        private int streamIndex;
        private VMDDuration duration;
        private VMDStreamFormat streamFormat;
        private VMDSamplingRate samplingRate;
        private VMDAudioChannel audioChannel;
        private VMDBitrate bitRate;

        public int StreamIndex
        {
            get { return streamIndex; }
            set { streamIndex = value; }
        }
        public VMDDuration Duration
        {
            get { return duration; }
            set { duration = value; }
        }
        public VMDStreamFormat StreamFormat
        {
            get { return streamFormat; }
            set { streamFormat = value; }
        }
        public VMDSamplingRate SamplingRate
        {
            get { return samplingRate; }
            set { samplingRate = value; }
        }
        public VMDAudioChannel AudioChannel
        {
            get { return audioChannel; }
            set { audioChannel = value; }
        }
        public VMDBitrate BitRate
        {
            get { return bitRate; }
            set { bitRate = value; }
        }
    }
}
