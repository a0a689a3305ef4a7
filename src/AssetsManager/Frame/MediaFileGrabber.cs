/*
 * Grabs thumbnails from a media file on disk, using the first video or image stream when no stream
 * index is given. The constructor checks that the file exists and sets SourceId from
 * AssetHelper.GetFileAssetCheckSum. Initialize then binds the base grabber to the chosen stream.
 * GrabToCache builds a cache path from SourceId and position and reuses a file already there.
 * Otherwise it grabs and writes a new one, except that position zero asks a helper for the file's
 * own thumbnail. When an alignment frame rate is given, every position is first snapped to a frame
 * boundary.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using NEE;
using SelleVan.Assets.Interface;
using SelleVan.Common;

namespace SelleVan.AssetsManager.Frame
{
    // Manage the current frame, supply the thumbnail on demanded. During the period of current
    // life, if we access the different frame, we will try the cached thumbnail at first, if
    // the faield, the do the normal thumbnail.
    public class MediaFileGrabber : FrameGrabber
    {
        public string FileName
        {
            get
            {
                return _fileName;
            }
        }

        public double AlignFrameRate
        {
            get
            {
                return _alignFrameRate;
            }
        }

        /// <summary>
        /// A rate of zero or less, which is the default, turns alignment off.
        /// </summary>
        public bool NeedAlignFrame
        {
            get
            {
                return _alignFrameRate > 0.0D;
            }
        }

        public MediaFileGrabber(string fileName, double alignFrameRate = 0.0D, int streamIndex = -1,
            NMDStreamType streamType = 0)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name must be specified.", "fileName");
            }

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException();
            }

            _fileName = fileName;
            _streamIndex = streamIndex;
            _streamType = streamType;

            _alignFrameRate = alignFrameRate;

            // SourceId is taken from the file path given, and it names every cache file this
            // grabber writes.
            SourceId = AssetHelper.GetFileAssetCheckSum(fileName, false);
        }

        public override bool Initialize(int width, int height)
        {
            // The base call creates and configures the COM grabber. Binding the file has to follow
            // it, because MediaGrabber is null until then.
            if (!base.Initialize(width, height))
            {
                return false;
            }

            // The file is checked again because it may have gone missing since construction.
            if (!File.Exists(FileName))
            {
                return false;
            }

            try
            {
                // An index of zero or more passed to the constructor is used as it is, together
                // with the stream type passed alongside it.
                if (_streamIndex < 0)
                {
                    // Set video stream as default. If there is no video stream,
                    // then it kept audio stream(-1).
                    //
                    // No matter what the _streamType is, we always determine to
                    // use the visual stream(video/image) as default, due to there
                    // is beyond one codec which supports the same format, for example:
                    // .mp3, .mpg, .mpeg, etc. How could we determine which stream we
                    // should select?
                    _visualStreamInfo = GetVisualStreamInfo(FileName);
                    // GetVisualStreamInfo leaves index -1 and type unknown when the file has no
                    // video or image stream.
                    if (_visualStreamInfo.Index < 0 || _visualStreamInfo.Type == NMDStreamType.NMDST_Unknown)
                    {
                        NVTrace.ErrorOutput("No available visual stream in media file: {0}", _fileName);
                        return false;
                    }

                    // The found index and type are stored, so a later Initialize call skips
                    // detection.
                    _streamIndex = _visualStreamInfo.Index;
                    _streamType = _visualStreamInfo.Type;
                }

                MediaGrabber.GrabbingFromMediaFile(_fileName, _streamIndex);
                return true;
            }
            catch (COMException comEx)
            {
                NVTrace.ErrorOutput(
                    "Initialize MediaGrabber with {0}, stream index {1}, type {2}",
                    _fileName, _streamIndex, _streamType);
                NVTrace.ExceptionOutput(comEx);
            }
            return false;
        }

        public override BitmapFrame Grab(long position)
        {
            if (NeedAlignFrame)
            {
                // Snapping here means two nearby positions that fall in the same frame build the
                // same cache path.
                position = AlignFrame(position);
            }

            // An image stream holds one picture, so every request is served from position zero.
            if (_streamType == NMDStreamType.NMDST_Image)
            {
                return base.Grab(0);
            }

            return base.Grab(position);
        }

        public override SelleVan.Assets.Interface.FrameSource GrabToCache(long position)
        {
            if (NeedAlignFrame)
            {
                position = AlignFrame(position);
            }

            string path = string.Empty;
            // Position zero maps to a file named after SourceId in the app-data cache folder. Any
            // other position goes to the temp folder with the position in the name, for example
            // SourceId_1000.thmb for position 1000.
            if (position == 0)
            {
                path = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}\\{1}.{2}",
                    AppData.AppDataCacheFolder,
                    SourceId,
                    "thmb");
            }
            else
            {
                path = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}\\{1}_{2}.{3}",
                    AppData.AppTempFolder,
                    SourceId,
                    position,
                    "thmb");
            }

            // A file already at the path is reused without checking its contents.
            if (File.Exists(path))
            {
                return new SelleVan.Assets.Interface.FrameSource(path, position);
            }

            // The computed path becomes the target file for a fresh grab.
            return GrabToCache(position, path);
        }

        public override SelleVan.Assets.Interface.FrameSource GrabToCache(long position, string targetFile)
        {
            if (NeedAlignFrame)
            {
                position = AlignFrame(position);
            }

            // At position zero, targetFile is ignored and the result points at the path returned
            // by the thumbnail helper, or is null if the helper returns none.
            if (position == 0)
            {
                // Thumbnail for Video, Thumbnail for Music.
                string thumbnailPath = Router.ExternalFunctionManager.GetThumbnail(_fileName);
                if (string.IsNullOrEmpty(thumbnailPath))
                {
                    return null;
                }

                return new SelleVan.Assets.Interface.FrameSource(thumbnailPath, position);
            }

            // Grab aligns the position again and, for an image stream, always reads position zero.
            BitmapFrame frame = Grab(position);
            if (frame != null)
            {
                return AssetFrame.TryCreateJPGFromBitmap(frame, targetFile, position);
            }

            return null;
        }

        #region private Members

        private struct StreamInfo : IEquatable<StreamInfo>
        {
            public NMDStreamType Type;

            public int Index;

            public bool Equals(StreamInfo other)
            {
                return Type == other.Type && Index == other.Index;
            }
        }

        /// <summary>
        /// Walks the streams in order and stops at the first video or image stream. If there is
        /// none, the result keeps index -1 and type unknown. Each stream info object and the media
        /// info object are released explicitly.
        /// </summary>
        private StreamInfo GetVisualStreamInfo(string fileName)
        {
            StreamInfo visualStreamInfo = new StreamInfo
            {
                Type = NMDStreamType.NMDST_Unknown,
                Index = -1
            };
            INeMediaInfo mediaInfo = AssetHelper.NeMediaDetector.GetMediaInfo(fileName, null);
            // Find the video stream(image).
            for (uint i = 0; i < mediaInfo.StreamsCount; ++i)
            {
                INeStreamInfo stream = mediaInfo.GetStreamInfo(i);
                if (stream.Type == NMDStreamType.NMDST_Video || stream.Type == NMDStreamType.NMDST_Image)
                {
                    visualStreamInfo.Index = (int)i;
                    visualStreamInfo.Type = stream.Type;
                    if (Marshal.IsComObject(stream)) Marshal.ReleaseComObject(stream);
                    break;
                }

                if (Marshal.IsComObject(stream)) Marshal.ReleaseComObject(stream);
            }

            if (Marshal.IsComObject(mediaInfo)) Marshal.ReleaseComObject(mediaInfo);
            return visualStreamInfo;
        }


        //
        // We align the current frame position in my way. This is a special case, when we pan a
        // video clip, we get a series pf position(0,33, 66 ...), we convert those position into
        // frame first, and then try convert it back into millisecond, and then we get the thumbnail
        // of that frame.
        //
        private long AlignFrame(long position)
        {
            // Negative positions are clamped to zero before conversion.
            if (position < 0)
            {
                position = 0;
            }

            // Converting to a frame count at the alignment rate and back snaps the position to a
            // frame boundary. RefTime decides how a position between frames is rounded.
            return RefTime.FrameCountToDuration(
                RefTime.DurationToFrameCount(position, _alignFrameRate),
                _alignFrameRate);
        }

        private string _fileName;

        private NMDStreamType _streamType;
        /// <summary>
        /// -1 tells Initialize to find the visual stream itself.
        /// </summary>
        private int _streamIndex = -1;

        private StreamInfo _visualStreamInfo;
        private double _alignFrameRate;
        #endregion
    }

}
