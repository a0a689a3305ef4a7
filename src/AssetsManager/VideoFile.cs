/*
 * Describes an imported video file for the media library: its video and audio formats, the chosen
 * stream indexes, per-stream durations, sub clips and, for slideshows, the picture assets behind
 * each segment. Setters raise notifications for every value derived from them, so MediaDuration
 * refreshes when either stream duration changes, and an audio stream change is recorded for undo
 * and pulls in that stream's stored duration. LoadThumbnail asks the frame manager for a first
 * frame fitted by AssetFrame to the video's aspect ratio. GetDataForSave turns the file into
 * favorite data, and WaveformCacheHeader is a byte header with value equality.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using NEE;

using SelleVan.AssetsManager.Frame;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.AssetsManager
{
    public class VideoFile : AVFile, IFavorite
    {
        /// <summary>
        /// Backs Width, Height and VideoFormat; the internal VideoFormat setter replaces it as a
        /// whole.
        /// </summary>
        private VideoFormat _videoFormat = new VideoFormat();
        /// <summary>
        /// Gets the width of the video data.
        /// </summary>
        /// <value>The width.</value>
        public int Width
        {
            get { return _videoFormat.Width; }
        }

        /// <summary>
        /// Gets the height of the video data.
        /// </summary>
        /// <value>The height.</value>
        public int Height
        {
            get { return _videoFormat.Height; }
        }

        private AudioFormat _audioFormat = new AudioFormat();

        private long _videoStreamDuration;

        ///<summary>
        ///gets or sets the length of the video part of this file.
        ///</summary>
        public long VideoStreamDuration
        {
            get { return _videoStreamDuration; }
            set
            {
                // Only a real change notifies; MediaDuration is raised too because it is computed
                // from this value, and Duration is raised alongside it.
                if (_videoStreamDuration != value)
                {
                    _videoStreamDuration = value;
                    NotifyPropertyChanged("VideoStreamDuration");
                    NotifyPropertyChanged("MediaDuration");
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        private long _audioStreamDuration;

        ///<summary>
        ///gets or sets the length of the audio part of this file.
        ///</summary>
        public long AudioStreamDuration
        {
            // With no audio stream selected (index -1) this reads 0 even though a stored duration
            // is kept, so selecting a stream later can bring that value back.
            get { return HasAudioStream ? _audioStreamDuration : 0; }
            set
            {
                // The comparison uses the raw field, so setting the stored value again while no
                // audio stream is selected raises nothing, even though the getter reads 0.
                if (_audioStreamDuration != value)
                {
                    _audioStreamDuration = value;
                    NotifyPropertyChanged("AudioStreamDuration");
                    NotifyPropertyChanged("MediaDuration");
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        ///<summary>
        ///Gets a value indicating whether this file has audio stream or not.
        ///</summary>
        public bool HasAudioStream
        {
            get
            {
                // -1 is the "none" value used by both index fields; any index from 0 up counts as
                // a present audio stream.
                return _audioStreamIndex >= 0;
            }
        }

        /// <summary>
        /// Starts at -1 until a video stream is chosen; LoadThumbnail passes it to the frame
        /// grabber.
        /// </summary>
        private int _videoStreamIndex = -1;

        ///<summary>
        ///gets or sets the current video stream index choosen from the file's available video streams.
        ///</summary>
        public int VideoStreamIndex
        {
            get { return _videoStreamIndex; }
            internal set
            {
                if (_videoStreamIndex != value)
                {
                    _videoStreamIndex = value;
                    NotifyPropertyChanged("VideoStreamIndex");
                }
            }
        }

        private int _audioStreamIndex = -1;

        ///<summary>
        ///gets or sets the current audio stream index choosen from the file's available audio streams.
        ///</summary>
        public int AudioStreamIndex
        {
            get { return _audioStreamIndex; }
            internal set
            {
                if (_audioStreamIndex != value)
                {
                    // Records the old and new index as an undo step before the field changes.
                    ObjectUndoUnit.SetProperty(this, "AudioStreamIndex", _audioStreamIndex, value);
                    _audioStreamIndex = value;

                    // The field is updated first, so HasAudioStream already sees the new index
                    // when the duration setter raises MediaDuration. If the new index has no
                    // stored duration, the previous stream's duration stays in place.
                    if (AudioStreamDurationsDic != null && AudioStreamDurationsDic.ContainsKey(value))
                    {
                        AudioStreamDuration = AudioStreamDurationsDic[value];
                    }

                    NotifyPropertyChanged("AudioStreamIndex");
                    NotifyPropertyChanged("HasAudioStream");
                }
            }
        }

        /// <summary>
        /// Gets the video format of the video data.
        /// </summary>
        /// <value>The video format.</value>
        public VideoFormat VideoFormat
        {
            get { return _videoFormat; }

            internal set
            {
                // No equality check here: every assignment notifies, and Width and Height are
                // raised because they read from the format.
                _videoFormat = value;
                NotifyPropertyChanged("Width");
                NotifyPropertyChanged("Height");
                NotifyPropertyChanged("VideoFormat");
            }
        }

        /// <summary>
        /// Gets the audio format of the audio data.
        /// </summary>
        /// <value>The audio format.</value>
        public AudioFormat AudioFormat
        {
            get
            {
                // The internal setter accepts null, so the getter restores a default format rather
                // than returning null.
                if (_audioFormat == null)
                    _audioFormat = new AudioFormat();

                return _audioFormat;
            }

            internal set
            {
                _audioFormat = value;
                NotifyPropertyChanged("AudioFormat");
            }
        }

        ///<summary>
        ///gets the length of this file.
        ///</summary>
        public override long MediaDuration
        {
            get
            {
                // Without an audio stream the length is the video length; with one it is the
                // longer of the two, e.g. video 100 and audio 120 give 120.
                if (HasAudioStream)
                {
                    return Math.Max(VideoStreamDuration, AudioStreamDuration);
                }
                else
                {
                    return VideoStreamDuration;
                }
            }
        }

        private bool _isSlideShow;

        /// <summary>
        /// Must be true before SlideArray is assigned, because GetSlidesAssetList returns null for
        /// files not marked as slideshows.
        /// </summary>
        public bool IsSlideShow
        {
            get { return _isSlideShow; }
            set { _isSlideShow = value; }
        }

        ///<summary>
        ///gets the count of audio streams of the media file.
        ///</summary>
        public int AudioStreamCount
        {
            get
            {
                // Counts every audio format known for the file, not only the selected stream; a
                // null dictionary reads as 0.
                if (AudioFormatsDic != null)
                {
                    return AudioFormatsDic.Count;
                }
                return 0;
            }
        }

        private Dictionary<int, AudioFormat> _audioFormatsDic;

        ///<summary>
        ///gets the audio formats of the media file.
        ///</summary>
        public Dictionary<int, AudioFormat> AudioFormatsDic
        {
            get { return _audioFormatsDic; }
            set { _audioFormatsDic = value; }
        }

        private Dictionary<int, long> _audioStreamDurationsDic;

        ///<summary>
        /// gets the audio stream durations of the media file.
        ///</summary>
        public Dictionary<int, long> AudioStreamDurationsDic
        {
            get { return _audioStreamDurationsDic; }
            set { _audioStreamDurationsDic = value; }
        }

        Collection<SlideshowSegment> _slideArray;
        internal Collection<SlideshowSegment> SlideArray
        {
            get { return _slideArray; }
            set
            {
                _slideArray = value;

                // Both lists are rebuilt on every assignment, pictures first because
                // GetSlidesAssetIds reads _slidePictures; assigning null leaves the picture list
                // null and the id list empty.
                _slidePictures = GetSlidesAssetList();
                _slideAssetIds = GetSlidesAssetIds();
            }
        }

        Collection<AssetId> _slideAssetIds;
        public Collection<AssetId> SlideAssetIdList
        {
            get { return _slideAssetIds; }
        }

        Collection<PictureFile> _slidePictures;
        public Collection<PictureFile> SlidePictureFileList
        {
            get { return _slidePictures; }
        }

        #region ctor
        public VideoFile(string fileName)
            : base(MediaTypes.Video, fileName)
        {
        }

        public VideoFile(VideoFile videoFile)
            : base(videoFile)
        {
            if (videoFile == null)
                throw new ArgumentNullException("videoFile");

            // Formats are copied into new objects, while the two per-stream dictionaries below are
            // assigned by reference and so are shared with the source file.
            _videoFormat = new VideoFormat(videoFile._videoFormat);
            _audioFormat = new AudioFormat(videoFile._audioFormat);
            _videoStreamDuration = videoFile._videoStreamDuration;
            _audioStreamDuration = videoFile._audioStreamDuration;
            _videoStreamIndex = videoFile._videoStreamIndex;
            _audioStreamIndex = videoFile._audioStreamIndex;
            _isSlideShow = videoFile._isSlideShow;
            _audioFormatsDic = videoFile._audioFormatsDic;
            _audioStreamDurationsDic = videoFile._audioStreamDurationsDic;
            // _isSlideShow is already copied at this point, so assigning SlideArray rebuilds the
            // picture and id lists instead of leaving them null.
            if (videoFile._slideArray != null)
            {
                SlideArray = new Collection<SlideshowSegment>(videoFile._slideArray);
            }

            // Each source sub clip is rebuilt with this file passed in, and the read-only wrapper
            // is recreated so that it exposes the new list rather than the source's.
            foreach (SubClip subClip in videoFile._subClips)
            {
                SubClip newClip = new SubClip(this, subClip);
                _subClips.Add(newClip);
            }
            _readonlySubClips = new ReadOnlyObservableCollection<SubClip>(_subClips);

            // The inner clip, which GetDataForSave reads for the mark range, is copied the same
            // way when present.
            if (videoFile._innerClip != null)
            {
                _innerClip = new SubClip(this, videoFile._innerClip);
            }
        }
        #endregion

        #region Public OverrideMethods

        internal override void LoadThumbnail()
        {
            // A frame is requested only when there is no thumbnail source yet or its frame is not
            // available; otherwise the existing thumbnail is kept.
            if (_thumbnailSource == null || !_thumbnailSource.IsFrameAvailable())
            {
                //reset size to match Video, otherwise it will send nodatarequest
                Size size = GetActualThumbSize(new Size(160, 120));
                // A format without a usable aspect ratio falls back to the pixel size; if Width
                // and Height are both 0, that size is empty too and the AssetFrame constructor
                // throws.
                Size aspectRatio = FormatSettings.ConvertAspectRatioToSize(VideoFormat.AspectRatio);
                if (aspectRatio.IsEmpty)
                    aspectRatio = new Size(Width, Height);
                // Position 0 asks for the start of the file, and AssetFrame shrinks the size to
                // the ratio: a 1920x1080 video asks for 160x120 and, at 16:9, ends up at 160x90.
                AssetFrame frame = new AssetFrame(0, size, aspectRatio);
                // These handlers run when the frame's FrameSource is set: null raises
                // RetrieveFailed, and a source with an available frame raises RetrieveCompleted.
                frame.RetrieveCompleted += new EventHandler(OnRetrieveCompleted);
                frame.RetrieveFailed += new EventHandler(OnRetrieveFailed);
                FrameGrabber grabber = new MediaFileGrabber(FullName, AssetID.MediaAsset.FrameRate.DoubleValue, VideoStreamIndex, NMDStreamType.Video);
                grabber.IsSkipBlackFrame = true;
                FrameManager.Instance.RetrieveFrame(grabber, frame);
            }
        }

        /// <summary>
        /// Keeps the requested box unless the video is smaller in both dimensions, so small videos
        /// are not scaled up: 120x90 inside 160x120 stays 120x90, while 200x90 gets 160x120 because
        /// only its height is smaller.
        /// </summary>
        private Size GetActualThumbSize(Size original)
        {
            int width = original.Width;
            int height = original.Height;

            if (VideoFormat.Width < original.Width && VideoFormat.Height < original.Height)
            {
                // Use the original size if possible
                width = VideoFormat.Width;
                height = VideoFormat.Height;
            }

            return new Size(width, height);
        }

        public override object Clone()
        {
            return new VideoFile(this);
        }

        public override FavoriteData GetDataForSave()
        {
            FavoriteData favData = new FavoriteData();
            favData.Type = FavoriteType.Video;
            favData.IsSubClip = false;
            // The saved mark range comes from the inner clip when there is one; otherwise it
            // covers the whole file, from 0 to MediaDuration.
            if (_innerClip != null)
            {
                favData.MarkIn = _innerClip.MarkIn;
                favData.MarkOut = _innerClip.MarkOut;
            }
            else
            {
                //reset inner clip
                favData.MarkIn = 0L;
                favData.MarkOut = MediaDuration;
            }

            // Regular files are identified by their full path; sample files get an id from
            // AssetHelper instead.
            if (!IsSampleFile)
                favData.ID = FullName;
            else
                favData.ID = AssetHelper.GetSampleFileID(FullName);

            return favData;
        }
        #endregion

        #region SlideShow Interface

        /// <summary>
        /// Finds the stream whose audio reference id equals streamId and stores that stream's
        /// id, as the detection does, as the audio stream index. The field is written
        /// directly, so no undo step, duration lookup or change notification happens. If no stream
        /// matches, or the media query throws ArgumentException or COMException, the index stays as
        /// it was.
        /// </summary>
        public void UpdateAudioStream(byte streamId)
        {
            try
            {
                INeMediaInfo mediaInfo = AssetHelper.NeMediaDetector.GetMediaInfo(FullName, null);
                uint streamCount = mediaInfo.StreamsCount;
                for (uint i = 0; i < streamCount; i++)
                {
                    INeStreamInfo streamInfo = mediaInfo.GetStreamInfo(i);

                    if (streamInfo.AudioInfo.refStrmID == streamId)
                    {
                        _audioStreamIndex = streamInfo.ID;
                        break;
                    }
                    if (System.Runtime.InteropServices.Marshal.IsComObject(streamInfo)) System.Runtime.InteropServices.Marshal.ReleaseComObject(streamInfo);
                }
                if (System.Runtime.InteropServices.Marshal.IsComObject(mediaInfo)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mediaInfo);
            }
            catch (System.ArgumentException)
            {
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        /// <summary>
        /// Returns null for files not marked as slideshows or with no segments. Each segment's
        /// picture is looked up by path, and lookups that do not yield a PictureFile are skipped,
        /// so the list can be shorter than the segments. Each asset that is found gets the
        /// segment's duration written onto it.
        /// </summary>
        public Collection<PictureFile> GetSlidesAssetList()
        {
            if (!_isSlideShow || _slideArray == null || _slideArray.Count <= 0)
                return null;

            Collection<PictureFile> list = new Collection<PictureFile>();
            foreach (SlideshowSegment oneElm in _slideArray)
            {
                PictureFile assetInfo = MediaAssetManager.Instant.TryGetMediaAsset(oneElm.PicturePath) as PictureFile;
                if (assetInfo != null)
                {
                    assetInfo.Duration = oneElm.Duration;
                    list.Add(assetInfo);
                }
            }
            return list;
        }

        /// <summary>
        /// Never returns null: with no pictures the id list is empty.
        /// </summary>
        private Collection<AssetId> GetSlidesAssetIds()
        {
            Collection<AssetId> list = new Collection<AssetId>();
            if (_slidePictures == null)
                return list;

            foreach (PictureFile assetInfo in _slidePictures)
            {
                list.Add(assetInfo.AssetID);
            }
            return list;
        }
        #endregion
    }

    /// <summary>
    /// This struct is a header for the data in a waveform cache file.
    /// </summary>
    public struct WaveformCacheHeader : IEquatable<WaveformCacheHeader>
    {
        #region Fields

        private byte _size;
        private byte _audioStreamId;
        private byte _secondsPerGrabbing;
        private byte _samplesPerFrameMax;
        private byte _frameRateMax;
        private byte _audioChannels;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="WaveformCacheHeader"/> for joining. It defines your amount of joint samples already.
        /// </summary>
        /// <param name="audioStreamId">The id of the audio stream this data was grabbed from.</param>
        /// <param name="secondsPerGrabbing">The amount of seconds represented by one peak.</param>
        /// <param name="samplesPerFrameMax">The maximum amount of peaks displayed per frame.</param>
        /// <param name="frameRateMax">The maximum frame rate joint.</param>
        public WaveformCacheHeader(byte audioStreamId, byte secondsPerGrabbing, byte samplesPerFrameMax, byte frameRateMax)
        {
            // Zero is rejected for each of these three values; a default-initialized struct never
            // runs this constructor and keeps every field at 0.
            if (secondsPerGrabbing == 0)
                throw new ArgumentNullException("secondsPerGrabbing");

            if (samplesPerFrameMax == 0)
                throw new ArgumentNullException("samplesPerFrameMax");

            if (frameRateMax == 0)
                throw new ArgumentNullException("frameRateMax");

            // Stores the struct's own marshalled size, so adding or removing fields changes this
            // value, and headers with a different layout compare unequal.
            _size = (byte)Marshal.SizeOf(typeof(WaveformCacheHeader));
            _audioStreamId = audioStreamId;
            _secondsPerGrabbing = secondsPerGrabbing;
            _samplesPerFrameMax = samplesPerFrameMax;
            _frameRateMax = frameRateMax;
            // Every header built here starts with one audio channel; the setter can change it
            // afterwards.
            _audioChannels = 1;
        }

        #endregion // Constructors

        #region Public Properties

        /// <summary>
        /// The size of this structure.
        /// </summary>
        public byte Size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// The id of the audio stream this data was grabbed from.
        /// </summary>
        public byte AudioStreamId
        {
            get { return _audioStreamId; }
            set { _audioStreamId = value; }
        }

        /// <summary>
        /// The amount of seconds represented by one peak.
        /// </summary>
        public byte SecondsPerGrabbing
        {
            get { return _secondsPerGrabbing; }
            set { _secondsPerGrabbing = value; }
        }

        /// <summary>
        /// The maximum amount of peaks displayed per frame.
        /// </summary>
        public byte SamplesPerFrameMax
        {
            get { return _samplesPerFrameMax; }
            set { _samplesPerFrameMax = value; }
        }

        /// <summary>
        /// The maximum frame rate joint.
        /// </summary>
        public byte FrameRateMax
        {
            get { return _frameRateMax; }
            set { _frameRateMax = value; }
        }

        /// <summary>
        /// The amount of audio channels.
        /// </summary>
        public byte AudioChannels
        {
            get { return _audioChannels; }
            set { _audioChannels = value; }
        }
        #endregion // Public Properties

        #region Public Methods

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // * binds tighter than <<, and << tighter than |, so this is (Size << 3) OR the
            // product. Example: Size 6, stream 1, seconds 1, samples 2 and frame rate 30 give 48 |
            // 60 = 60. Only fields that Equals compares are used, so equal headers get equal
            // hashes.
            return _size << 3 | _audioStreamId * _secondsPerGrabbing * _samplesPerFrameMax * _frameRateMax * _audioStreamId;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a header, including null, is unequal; a boxed header is
            // unboxed and compared through the typed overload.
            if (!(obj is WaveformCacheHeader))
                return false;

            return Equals((WaveformCacheHeader)obj);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(WaveformCacheHeader other)
        {
            // Compares size, stream id, seconds per grabbing, peaks per frame and frame rate.
            if (_size != other._size
                || _audioStreamId != other._audioStreamId
                || _secondsPerGrabbing != other._secondsPerGrabbing
                || _samplesPerFrameMax != other._samplesPerFrameMax
                || _frameRateMax != other._frameRateMax)
                return false;

            return true;
        }

        #endregion // Public Methods

        #region Operators

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="waveformCacheHeader1">The waveform cache header1.</param>
        /// <param name="waveformCacheHeader2">The waveform cache header2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(WaveformCacheHeader waveformCacheHeader1, WaveformCacheHeader waveformCacheHeader2)
        {
            // Goes through the typed Equals, so comparing two headers involves no boxing.
            return waveformCacheHeader1.Equals(waveformCacheHeader2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="waveformCacheHeader1">The waveform cache header1.</param>
        /// <param name="waveformCacheHeader2">The waveform cache header2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(WaveformCacheHeader waveformCacheHeader1, WaveformCacheHeader waveformCacheHeader2)
        {
            return !(waveformCacheHeader1 == waveformCacheHeader2);
        }

        #endregion // Operators
    }
}
