/*
 * Turns a media file path into a typed asset by probing it with the native media detector. Each
 * stream is read through COM, one video, one audio and one image stream are chosen, and the result
 * becomes a VideoFile, MusicAsset, AudioFile or PictureFile, tried in that order. GetFileAsset
 * runs under the shared LockObject, may ask the user about files whose only audio is an HD format,
 * and, when an external detector is registered, checks DRM and license limits and takes durations
 * from it. GetFileAssetSwiftly does a lighter pass without the lock or the external detector. COM
 * objects are released in finally blocks, and GetMediaAssetType and StreamToFrame are standalone
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using NEE;
using Ellemex.License;
using SelleVan.Common;
using SelleVan.Assets;
using SelleVan.Editing;
using SelleVan.Editing.Assets.AssetsManager;
using SelleVan.NVResources;



namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Helper class for get media info.
    /// </summary>
    public sealed class FileAssetDetector
    {
        /// <summary>
        /// Private constructor: the class is used only through its static members.
        /// </summary>
        private FileAssetDetector()
        {
        }

        /// <summary>
        /// Passes no AddAVInfo and no dialog, with hasDispatcher false. An HD-only audio file that
        /// FilePathManager does not clear therefore always ends in AssetUnknownAudioException,
        /// because canImport can only become true through a dialog.
        /// </summary>
        internal static FileAsset GetFileAsset(string fullName)
        {
            return GetFileAsset(fullName, null, null);
        }

        /// <summary>
        /// One lock covers all detection in GetFileAsset, because AssetHelper.NeMediaDetector is
        /// shared and its IsThoroughParsing flag is set on every call. LockObject lets other code
        /// take the same lock.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// The lock object used while detecting media info.
        /// </summary>
        public static object LockObject
        {
            get { return _lockObject; }
        }

        /// <summary>
        /// Gets the instance of file asset by the filename.
        /// </summary>
        /// <param name="fullName">The absolute path of the file.</param>
        /// <returns>File asset instance if valued.</returns>
        public static FileAsset GetFileAsset(string fullName, AddAVInfo addInfo, ICallbackDialog callbaclDialog = null, bool hasDispatcher = false)
        {
            // A missing file yields null before any detection.
            if (!File.Exists(fullName))
                return null;

            // The extension is the text after the last dot; a path with no dot leaves the whole
            // path as the last element. For C:\clips\raw.DNG the last part is DNG, and the method
            // returns null regardless of case.
            string[] array = fullName.Split(new char[] { '.' });

            if (string.Compare(array[array.Length - 1], "DNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return null;
            }

            INeMediaInfo mediaInfo = null;
            IStream iStreamAnimatedFilm = null;
            INeStreamInfo streamInfo = null;
            ExternalMediaInfo extInfo = null;
            // Everything below runs while the lock is held, including a possible dialog call
            // through the UI dispatcher.
            lock (LockObject)
            {
                try
                {
                    AssetHelper.NeMediaDetector.IsThoroughParsing = true;
                    mediaInfo = AssetHelper.NeMediaDetector.GetMediaInfo(fullName, null);
                    // The container's format description gives the MIME type shared by every asset
                    // built below.
                    VMDMimeType vmdMimeType = VMDMimeType.FromString(Convert.ToString(mediaInfo.FormatDescription));
                    VideoFormat videoFormat = new VideoFormat();
                    AudioFormat audioFormat = new AudioFormat();
                    ImageFormat imageFormat = new ImageFormat();
                    // A value of -1 means not found. aindex is the audio stream to use. audioIndex
                    // is set only together with aindex, and only when the picked stream is not a
                    // DNH stream with unknown channels and zero bits per sample, so such a stream
                    // is only a fallback choice.
                    int vindex = -1;
                    int aindex = -1;
                    int audioIndex = -1;
                    int iindex = -1;
                    long vDuration = 0;
                    long audioDuration = 0;
                    NMDVideoCodec videoCodec = NMDVideoCodec.NMD_VIDEO_CODEC_UNKNOWN;
                    NMDAudioCodec audioCodec = NMDAudioCodec.NMD_AUDIO_CODEC_UNKNOWN;

                    // Keyed by stream ID, these hold the format and duration of each audio stream
                    // whose codec is neither official DTS nor unknown. A repeated ID would throw
                    // from Add.
                    Dictionary<int, AudioFormat> audiosFormats = new Dictionary<int, AudioFormat>();
                    Dictionary<int, long> audiosDurations = new Dictionary<int, long>();
                    uint streamsCount = mediaInfo.StreamsCount;
                    for (uint i = 0; i < streamsCount; ++i)
                    {
                        // The previous stream's COM object is released before the next one is
                        // fetched; the last one is released in finally.
                        if (streamInfo != null && Marshal.IsComObject(streamInfo)) Marshal.ReleaseComObject(streamInfo);
                        streamInfo = mediaInfo.GetStreamInfo(i);
                        // Only the first video stream is taken.
                        if (streamInfo.Type == NMDStreamType.NMDS_VIDEO && vindex == -1)
                        {
                            GetVideoStreamInfo(streamInfo, ref videoFormat, out vindex, out vDuration);
                            videoCodec = streamInfo.VideoInfo.videoCodec;
                            videoFormat.StreamFormat = VMDStreamFormat.FromString(streamInfo.GetStringValue("NMDS.MetaData.StreamFormat"));
                            // BitDepth stays 0 when the metadata read throws.
                            videoFormat.BitDepth = 0; //set default value
                            try
                            {
                                videoFormat.BitDepth = streamInfo.GetLongValue("NMDS.MetaData.BitDepth");
                            }
                            catch { }
                        }
                        else if (streamInfo.Type == NMDStreamType.NMDS_AUDIO)
                        {
                            int currentAudioInexd = streamInfo.ID;
                            AudioFormat asFormat = new AudioFormat();
                            // This overwrites audioDuration with each audio stream's duration,
                            // including DTS and unknown-codec streams. After the loop the value is
                            // therefore the last stream's, until the chosen stream's duration is
                            // restored below.
                            GetAudioStreamInfo(streamInfo, ref asFormat, out currentAudioInexd, out audioDuration);

                            // Official DTS and unknown-codec streams are never selected. They only
                            // set the StreamFormat of the outer audioFormat, which the HD audio
                            // check below reads when no stream was chosen.
                            if (streamInfo.AudioInfo.audioCodec == NMDAudioCodec.NMD_AUDIO_CODEC_OFFICIAL_DTS || streamInfo.AudioInfo.audioCodec == NMDAudioCodec.NMD_AUDIO_CODEC_UNKNOWN)
                            {
                                audioFormat.StreamFormat = VMDStreamFormat.FromString(streamInfo.GetStringValue("NMDS.MetaData.StreamFormat"));
                            }
                            else
                            {
                                // A stream matching the requested AudioStreamId replaces aindex
                                // even if another stream was already chosen, without touching
                                // audioIndex.
                                if (addInfo != null && addInfo.AudioStreamId == streamInfo.AudioInfo.refStrmID)
                                {
                                    aindex = currentAudioInexd;
                                }
                                else if (aindex == -1 || audioIndex == -1)
                                {
                                    // Worked case: a DNH stream with unknown channels and 0 bits,
                                    // followed by an ordinary stream. The first sets only aindex,
                                    // and the second sets both to its ID, so the ordinary stream
                                    // wins. In the reverse order the ordinary stream sets both
                                    // first and the DNH stream is skipped.
                                    if (audioIndex == -1 && aindex == -1)
                                    {
                                        if (streamInfo.AudioInfo.audioCodec == NMDAudioCodec.NMD_AUDIO_CODEC_DNH && streamInfo.AudioInfo.Channels == NMDChannels.NMD_CHANNELS_UNKNOWN && streamInfo.AudioInfo.lBitsPerSample == 0)
                                        {
                                            aindex = currentAudioInexd;
                                        }
                                        else
                                        {
                                            aindex = currentAudioInexd;
                                            audioIndex = currentAudioInexd;
                                        }
                                    }
                                    else if (audioIndex == -1 && aindex != -1)
                                    {
                                        if (streamInfo.AudioInfo.audioCodec != NMDAudioCodec.NMD_AUDIO_CODEC_DNH || streamInfo.AudioInfo.Channels != NMDChannels.NMD_CHANNELS_UNKNOWN || streamInfo.AudioInfo.lBitsPerSample != 0)
                                        {
                                            aindex = currentAudioInexd;
                                            audioIndex = currentAudioInexd;
                                        }
                                    }
                                }

                                asFormat.StreamFormat = VMDStreamFormat.FromString(streamInfo.GetStringValue("NMDS.MetaData.StreamFormat"));
                                // audioCodec ends up as the codec of the last selectable audio
                                // stream, not necessarily the chosen one.
                                audioCodec = streamInfo.AudioInfo.audioCodec;
                                audiosFormats.Add(currentAudioInexd, asFormat);
                                audiosDurations.Add(currentAudioInexd, audioDuration);
                            }
                        }
                        else if (streamInfo.Type == NMDStreamType.NMDS_IMAGE && iindex == -1)
                        {
                            // Only the first image stream is taken, and its StreamFormat comes
                            // from the container description.
                            GetImageStreamInfo(streamInfo, ref imageFormat, out iindex);
                            imageFormat.StreamFormat = VMDStreamFormat.FromString(Convert.ToString(mediaInfo.FormatDescription));
                        }

                    }//get property information

                    if (audiosFormats != null && audiosDurations != null)
                    {
                        // Restores the chosen stream's duration and format. When aindex is -1,
                        // neither key exists and the loop's leftover values remain.
                        if (audiosDurations.ContainsKey(aindex))
                        {
                            audioDuration = audiosDurations[aindex];
                        }
                        if (audiosFormats.ContainsKey(aindex))
                        {
                            audioFormat = audiosFormats[aindex];
                        }
                    }

                    // 判断是不是有HDA的文件，找回替换音频流。
                    if (!EditingSolution.IsLoadingMovie && aindex < 0)
                    {
                        // Runs only when no audio stream was chosen and no movie is loading. The
                        // compared StreamFormat comes from the last official-DTS or unknown-codec
                        // stream, or keeps the new AudioFormat's value when there was none.
                        if (audioFormat.StreamFormat == VMDStreamFormat.FromString("HDA") ||
                            audioFormat.StreamFormat == VMDStreamFormat.FromString("HDA_HD") ||
                            audioFormat.StreamFormat == VMDStreamFormat.FromString("HDA_HD_Lossless") ||
                            audioFormat.StreamFormat == VMDStreamFormat.FromString("UNKNOWN"))
                        {
                            // When CheckAndRemove returns false, the user is asked. With
                            // hasDispatcher true the dialog is called on the current thread;
                            // otherwise it is called synchronously through the application
                            // dispatcher. A null dialog leaves canImport false, and the method
                            // throws.
                            if (!FilePathManager.Instance.CheckAndRemove(fullName))
                            {
                                bool canImport = false;
                                if (hasDispatcher)
                                {
                                    if (null != callbaclDialog)
                                    {
                                       canImport = callbaclDialog.CheckResult(fullName);
                                    }
                                }
                                else
                                {
                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        if (null != callbaclDialog)
                                        {
                                            canImport = callbaclDialog.CheckResult(fullName);
                                        }
                                    }));
                                }
                                if (!canImport)
                                {
                                    throw new AssetUnknownAudioException("The file only include HD Audio.");
                                }
                            }
                        }
                    }//find sd audio

                    // Get file exported with "Apple ProRes 4444" codec
                    // ProRes 4444 (HQ) Options: 24-bit alpha channel
                    // NED has the limitation of "Render Clip Editor - No support for exporting or importing color alpha (32bpp)" in its multiplexer.
                    // NED's demuxer doesn't support rendering alpha channel.
                    // So we have to check that help user.
                    bool hasAlpha = true;
                    // hasAlpha starts true and turns false if any intercepted license limitation
                    // has the value 0. Below, it only decides whether an audio-only file may
                    // become an AudioFile.
                    Dictionary<LicenseLimitationId, int> limitationDic = null;

                    // if the old detection can be done, get the limitation from new detection, otherwise, create the mdp through old detection
                    if (Router.ExternalFunctionManager != null)
                    {
                        // The external detector is consulted only when it is registered and a
                        // video or audio stream was found. A DRM-protected file throws here; that
                        // exception, like the other non-COM exceptions in this method, reaches the
                        // caller after finally runs.
                        if (vindex >= 0 || aindex >= 0)
                        {
                            extInfo = Router.ExternalFunctionManager.GetMediaDetector().GetMediaInfo(fullName);
                            if (extInfo != null)
                            {
                                if (extInfo.ProtectedByDRM)
                                {
                                    throw new AssetProtectedByDRMException("The file is protected by DRM.");
                                }
                                else
                                {
                                    if (extInfo.InterceptedLimitations != null && extInfo.InterceptedLimitations.Count > 0)
                                    {
                                        limitationDic = LicenseHelper.GetLimitationValues(extInfo.InterceptedLimitations, true);

                                        if (limitationDic.Count > 0)
                                        {
                                            foreach (var keyValuePair in limitationDic)
                                            {
                                                if (keyValuePair.Value == 0) //Value is 0, no permission
                                                {
                                                    hasAlpha = false;
                                                }
                                            }
                                        }
                                    }
                                }

                                NVTrace.TraceOutput("Media info from old detector: video duration = {0}, audio duration = {1}"
                                    , extInfo.VideoDuration, extInfo.AudioDuration);
                                // For HAP video with a known external audio duration, both
                                // durations take the external video duration.
                                if (videoCodec == NMDVideoCodec.NMD_VIDEO_CODEC_HAP && (extInfo.AudioDuration != -1) )
                                {
                                    vDuration = extInfo.VideoDuration;
                                    audioDuration = extInfo.VideoDuration;
                                }
                                else
                                {
                                    vDuration = extInfo.VideoDuration;
                                    // Otherwise the video duration is replaced by the external
                                    // value. When a non-fallback audio stream exists but the
                                    // external audio duration is -1, audio borrows the video
                                    // duration, for example 5000 becomes the audio duration; if
                                    // the video duration is also -1, the native audio duration
                                    // stays. In every other case the external audio value is used,
                                    // even -1, which then fails the positive-duration tests below.
                                    if (audioIndex != -1 && extInfo.AudioDuration == -1)
                                    {
                                        if (vDuration != -1)
                                        {
                                            audioDuration = vDuration;
                                        }
                                    }
                                    else
                                    {
                                        audioDuration = extInfo.AudioDuration;
                                    }
                                }
                            }
                        }
                    }

                    //decoder is exsit or not
                    bool needFindQuickTimeDecoder = false;
                    // && binds tighter than ||, so this is true when HaveQuickTime() returns false
                    // and either a found video stream uses the listed video codec, or aindex is
                    // set and the last selectable audio codec is the listed one.
                    if (vindex != -1 && videoCodec == NMDVideoCodec.NMD_VIDEO_CODEC_APPLE_PRORES && !ExternalDecoderDetector.HaveQuickTime() ||
                        aindex != -1 && audioCodec == NMDAudioCodec.NMD_AUDIO_CODEC_APPLE_LOSSLESS && !ExternalDecoderDetector.HaveQuickTime())
                    {
                        needFindQuickTimeDecoder = true;
                    }
                    // The LackDecoderException is thrown only when
                    // DetectQuickTimeDecoder(fullName) also returns true.
                    if (needFindQuickTimeDecoder && ExternalDecoderDetector.DetectQuickTimeDecoder(fullName))
                    {
                        throw new LackDecoderException(ExternalDecoder.QuickTime, "The quick time is missing in this system.");
                    }


                    // Get the file asset,here don't recalculate the duration of asset,
                    // because some anomaly pictures may cause the requirement of recalculate.

                    if (vindex != -1 && vDuration > 0)  // Create VideoFile
                    {
                        // A video stream with a positive duration wins over audio and image. A
                        // duration set to -1 by the external detector sends the file on to the
                        // audio and image checks.
                        VideoFile vf = new VideoFile(fullName);

                        vf.CheckSum = AssetHelper.GetFileAssetCheckSum(vf);
                        vf.MimeType = vmdMimeType;
                        vf.VideoFormat = videoFormat;
                        vf.VideoStreamIndex = vindex;
                        vf.VideoStreamDuration = vDuration;
                        vf.AudioFormat = audioFormat;

                        if (extInfo != null)
                        {
                            //If the video has alpha channel will use old video detector to detect.
                            if (extInfo.SampleFormatType != SampleFormatTypes.None)
                            {
                                // The external sample format overrides the native FrameStruct:
                                // progressive stays progressive, both interlace orders become
                                // Interlaced, and any other value becomes Unknown.
                                switch (extInfo.SampleFormatType)
                                {
                                    case SampleFormatTypes.Progressive: // 兼容Old Detector获取VideoFormat.FrameStruct
                                        vf.VideoFormat.FrameStruct = FrameStruct.Progressive;
                                        break;
                                    case SampleFormatTypes.InterlaceTopFirst:
                                    case SampleFormatTypes.InterlaceBottomFirst:
                                        vf.VideoFormat.FrameStruct = FrameStruct.Interlaced;
                                        break;
                                    default:
                                        vf.VideoFormat.FrameStruct = FrameStruct.Unknown;
                                        break;
                                }
                            }

                            //copy slide show array
                            if (extInfo.IsSlideshow)
                            {
                                vf.IsSlideShow = true;
                                vf.SlideArray = extInfo.SlideArray;
                            }
                        }
                        // Audio is attached only with a positive duration, and the full per-stream
                        // maps go with it, including streams that were not chosen.
                        if (aindex != -1 && audioDuration > 0)
                        {
                            vf.AudioStreamIndex = aindex;
                            vf.AudioStreamDuration = audioDuration;
                            vf.AudioStreamDurationsDic = audiosDurations;
                            vf.AudioFormatsDic = audiosFormats;
                        }
                        // Both sides must exceed the limits, so 7680x4320 counts while 4320x7680
                        // fails on width; either way, only an analytics event is sent.
                        if (vf.VideoFormat.Width > 4320 && vf.VideoFormat.Height > 2304)//8K
                        {
                            GAnalyticsHelper.Instance.TrackEvent("Level 3", "Import 8K video in editing", "8K", "Editing screen");
                        }

                        NVTrace.TraceOutput("Import video file = {0}: {1}, {2}, {3}, {4}"
                            , vf.FullName, vf.VideoFormat.ToString(), vf.VideoStreamDuration, vf.AudioFormat, vf.AudioStreamDuration);

                        return vf;
                    }
                    else if (aindex != -1 && audioDuration > 0) // Create MusicAsset or AudioFile
                    {
                        //Non-sample NSLA file will be always detected as an audio file. Move it into library as a music asset.
                        if (vmdMimeType.IsNSLA)
                        {
                            // NSLA audio always becomes a MusicAsset with its bitrate forced to
                            // 192000, regardless of hasAlpha. The external audio duration is used
                            // when that detector reports audio.
                            MusicAsset ma = new MusicAsset(fullName);
                            ma.CheckSum = AssetHelper.GetFileAssetCheckSum(ma);
                            ma.MimeType = vmdMimeType;
                            audioFormat.Bitrate = 192000;
                            ma.AudioFormat = audioFormat;
                            ma.AudioStreamIndex = aindex;
                            if (extInfo != null && extInfo.HasAudio)
                            {
                                ma.AudioStreamDuration = extInfo.AudioDuration;
                            }
                            else
                            {
                                ma.AudioStreamDuration = audioDuration;
                            }
                            return ma;
                        }
                        else if (hasAlpha || (extInfo != null && extInfo.HasAudio))
                        {
                            AudioFile af = new AudioFile(fullName);

                            af.CheckSum = AssetHelper.GetFileAssetCheckSum(af);
                            af.MimeType = vmdMimeType;
                            af.AudioFormat = audioFormat;
                            af.AudioStreamIndex = aindex;
                            if (extInfo != null && extInfo.HasAudio)
                            {
                                af.AudioStreamDuration = extInfo.AudioDuration;
                            }
                            else
                            {
                                af.AudioStreamDuration = audioDuration;
                            }
                            af.Album = mediaInfo.GetStringValue("NMDS.MetaData.Album");
                            af.Artist = mediaInfo.GetStringValue("NMDS.MetaData.AlbumArtist");
                            // Artist falls back to the Creator tag when AlbumArtist is empty.
                            if (string.IsNullOrEmpty(af.Artist))
                            {
                                af.Artist = mediaInfo.GetStringValue("NMDS.MetaData.Creator");
                            }
                            af.Genre = mediaInfo.GetStringValue("NMDS.MetaData.Genre");

                            NVTrace.TraceOutput("Import audio file = {0}: {1}, {2}", af.FullName, af.AudioFormat.ToString(), af.AudioStreamDuration);

                            return af;
                        }
                    }

                    // Also reached when the audio branch above did not return.
                    if (iindex != -1) // Create PictureFile
                    {
                        PictureFile pf = new PictureFile(fullName);

                        pf.CheckSum = AssetHelper.GetFileAssetCheckSum(pf);
                        pf.MimeType = vmdMimeType;
                        pf.ImageFormat = imageFormat;
                        pf.ImageStreamIndex = iindex;

                        NVTrace.TraceOutput("Import picture file = {0}: {1}", pf.FullName, pf.ImageFormat.ToString());

                        return pf;
                    }
                }
                catch (COMException ex)
                {
                    // Only COM failures are logged and turned into null.
                    NVTrace.ErrorOutput("Fail to get media info: {0}. Exception: {1}", fullName, ex.Message);
                    return null;
                }
                finally
                {
                    // Releases the detector and the last stream object however the try block
                    // ended.
                    if (mediaInfo != null)
                    {
                        if (Marshal.IsComObject(mediaInfo)) Marshal.ReleaseComObject(mediaInfo);
                        mediaInfo = null;
                    }
                    if (iStreamAnimatedFilm != null)
                    {
                        if (Marshal.IsComObject(iStreamAnimatedFilm)) Marshal.ReleaseComObject(iStreamAnimatedFilm);
                        iStreamAnimatedFilm = null;
                    }
                    if (streamInfo != null)
                    {
                        if (Marshal.IsComObject(streamInfo)) Marshal.ReleaseComObject(streamInfo);
                        streamInfo = null;
                    }
                }
            }
            // Reached when no usable stream was found or an audio-only file was refused above.
            return null;
        }


        /// <summary>
        /// Gets the instance of file asset by the filename.
        /// </summary>
        /// <param name="fullName">The filename.</param>
        /// <returns>File asset instance if valued.</returns>
        public static FileAsset GetFileAssetSwiftly(string fullName)
        {
            if (!File.Exists(fullName))
                return null;

            INeMediaInfo mediaInfo = null;
            IStream iStreamAnimatedFilm = null;
            INeStreamInfo streamInfo = null;
            try
            {
                // Unlike GetFileAsset, this pass takes no lock, leaves IsThoroughParsing
                // unchanged, and skips both the DNG test and the external detector. It rejects
                // .wtv and .dvr-ms by name, and the early return still runs the finally block.
                if (fullName.EndsWith(".wtv", StringComparison.CurrentCultureIgnoreCase) ||
                    fullName.EndsWith(".dvr-ms", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Unsupported formats.
                    return null;
                }

                mediaInfo = AssetHelper.NeMediaDetector.GetMediaInfo(fullName, null);
                VMDMimeType vmdMimeType = VMDMimeType.FromString(Convert.ToString(mediaInfo.FormatDescription));

                VideoFormat videoFormat = new VideoFormat();
                int vindex = -1;
                int aindex = -1;
                int iindex = -1;
                long vDuration = 0;
                long audioDuration = 0;
                NMDVideoCodec videoCodec = NMDVideoCodec.NMD_VIDEO_CODEC_UNKNOWN;
                NMDAudioCodec audioCodec = NMDAudioCodec.NMD_AUDIO_CODEC_UNKNOWN;
                ImageFormat imageFormat = new ImageFormat();
                uint streamsCount = mediaInfo.StreamsCount;
                for (uint i = 0; i < streamsCount; ++i)
                {
                    if (streamInfo != null && Marshal.IsComObject(streamInfo)) Marshal.ReleaseComObject(streamInfo);
                    streamInfo = mediaInfo.GetStreamInfo(i);

                    if (streamInfo.Type == NMDStreamType.NMDS_VIDEO && vindex == -1)
                    {
                        GetVideoStreamInfo(streamInfo, ref videoFormat, out vindex, out vDuration);
                        videoCodec = streamInfo.VideoInfo.videoCodec;
                    }
                    else if (streamInfo.Type == NMDStreamType.NMDS_AUDIO)
                    {
                        // Every audio stream overwrites the previous one, so the last audio stream
                        // is used, with no codec filter or selection rules.
                        aindex = streamInfo.ID;
                        audioDuration = streamInfo.Duration;
                        audioCodec = streamInfo.AudioInfo.audioCodec;
                    }
                    else if (streamInfo.Type == NMDStreamType.NMDS_IMAGE && iindex == -1)
                    {
                        GetImageStreamInfo(streamInfo, ref imageFormat, out iindex);
                        imageFormat.StreamFormat = VMDStreamFormat.FromString(Convert.ToString(mediaInfo.FormatDescription));
                    }
                }

                //decoder is exsit or not
                bool needFindQuickTimeDecoder = false;
                // Same decoder test as GetFileAsset, here using the last audio stream's codec.
                if (vindex != -1 && videoCodec == NMDVideoCodec.NMD_VIDEO_CODEC_APPLE_PRORES && !ExternalDecoderDetector.HaveQuickTime() ||
                    aindex != -1 && audioCodec == NMDAudioCodec.NMD_AUDIO_CODEC_APPLE_LOSSLESS && !ExternalDecoderDetector.HaveQuickTime())
                {
                    needFindQuickTimeDecoder = true;
                }
                if (needFindQuickTimeDecoder && ExternalDecoderDetector.DetectQuickTimeDecoder(fullName))
                {
                    throw new LackDecoderException(ExternalDecoder.QuickTime, "The quick time is missing in this system.");
                }

                // The returned assets carry only what this pass read: audio assets get just their
                // path, with no checksum, MIME type or format.
                if (vindex != -1 && vDuration > 0)
                {
                    return new VideoFile(fullName) { VideoFormat = videoFormat, VideoStreamIndex = vindex, VideoStreamDuration = vDuration };
                }
                else if (aindex != -1 && audioDuration > 0)
                {
                    if (vmdMimeType.IsNSLA)
                    {
                        return new MusicAsset(fullName);
                    }
                    else
                    {
                        return new AudioFile(fullName);
                    }
                }
                else if (iindex != -1)
                {
                    return new PictureFile(fullName) { ImageFormat = imageFormat, ImageStreamIndex = iindex };
                }
            }
            catch (COMException ex)
            {
                NVTrace.ErrorOutput("Fail to get media info. Exception: {0}", ex.Message);
                return null;
            }
            finally
            {
                if (mediaInfo != null)
                {
                    if (Marshal.IsComObject(mediaInfo)) Marshal.ReleaseComObject(mediaInfo);
                    mediaInfo = null;
                }
                if (iStreamAnimatedFilm != null)
                {
                    if (Marshal.IsComObject(iStreamAnimatedFilm)) Marshal.ReleaseComObject(iStreamAnimatedFilm);
                    iStreamAnimatedFilm = null;
                }
                if (streamInfo != null)
                {
                    if (Marshal.IsComObject(streamInfo)) Marshal.ReleaseComObject(streamInfo);
                    streamInfo = null;
                }
            }

            return null;
        }


        /// <summary>
        /// Gets the media type by the file name.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static MediaTypes GetMediaAssetType(string fileName)
        {
            // Classifies by extension only, without opening the file. Null or empty input throws,
            // and a name with no extension gives None.
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            string ext = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext))
                return MediaTypes.None;
            // The list gets a trailing ';' and the probe is '*' + ext + ';', so the video list's
            // last entry matches too, and case does not matter. The leading '*' stops partial
            // hits: .ts finds the *.ts; entry but not the *.m2ts; entry. Video is tested first,
            // then image, then audio.
            if ((Consts.VideoFileExtensions + ";").IndexOf("*" + ext + ";", StringComparison.OrdinalIgnoreCase) >= 0)
                return MediaTypes.Video;
            else if ((Consts.ImageFileExtensions + ";").IndexOf("*" + ext + ";", StringComparison.OrdinalIgnoreCase) >= 0)
                return MediaTypes.Image;
            else if ((Consts.AudioFileExtensions + ";").IndexOf("*" + ext + ";", StringComparison.OrdinalIgnoreCase) >= 0)
                return MediaTypes.Audio;

            return MediaTypes.None;
        }

        public static BitmapFrame StreamToFrame(IStream imageStream)
        {
            // Reads the whole stream into memory from its current position, using the size
            // reported by Stat, and decodes it as a WPF BitmapFrame.
            if (imageStream == null)
                throw new ArgumentNullException("imageStream");

            System.Runtime.InteropServices.ComTypes.STATSTG stg;
            imageStream.Stat(out stg, 0);
            byte[] data = new byte[stg.cbSize];
            // The size is cast to int, and IntPtr.Zero means the number of bytes actually read is
            // not reported.
            imageStream.Read(data, (int)stg.cbSize, IntPtr.Zero);

            return BitmapFrame.Create(new MemoryStream(data));
        }

        #region Private constants

        /// <summary>
        /// Semicolon-separated *.ext patterns read by GetMediaAssetType; the image and audio lists
        /// end with ';' and the video list does not.
        /// </summary>
        private static class Consts
        {
            public static string VideoFileExtensions = "*.mpg;*.mpeg;*.mpe;*.m2p;*.m2v;*.mod;*.mp4;*.divx;*.m2ts;*.m2t;*.mts;*.ts;*.tod;*.trp;*.vob;*.avi;*.asf;*.wmv;*.flv;*.mov;*.mkv;*.dv;*.dvsd;*.dat;*.m4v";
            public static string ImageFileExtensions = "*.jpg;*.jpeg;*.heic;*.heif;*.webp;*.jif;*.png;*.bmp;*.dib;*.rle;*.gif;*.pcx;*.pbm;*.ppm;*.tif;*.tiff;*.tga;*.wmf;*.wpg;";
            public static string AudioFileExtensions = "*.mp3;*.m4a;*.aac;*.ac3;*.wav;*.wma;*.nsla;*.ogg;";
        }

        #endregion

        #region Get info from Nee

        /// <summary>
        /// Copies the native video info into videoFormat and returns the stream's ID and duration.
        /// The metadata aspect ratio is used when it is non-zero; otherwise the native aspect ratio
        /// value is converted. An unknown frame structure is taken as progressive.
        /// </summary>
        private static void GetVideoStreamInfo(INeStreamInfo neStreamInfo, ref VideoFormat videoFormat, out int index, out long duration)
        {
            NMDVideoInfo videoInfo = neStreamInfo.VideoInfo;
            videoFormat.Width = videoInfo.lWidth;
            videoFormat.Height = videoInfo.lHeight;

            videoFormat.FrameRate = GMDSProvider.ConvertFrameRate(Convert.ToDouble(videoInfo.fRealFrameRate));

            double scaleFactor = neStreamInfo.GetDoubleValue("NMDS.MetaData.AspectRatio");
            if (scaleFactor != default(double))
            {
                videoFormat.AspectRatio = GMDSProvider.ConvertAspectRatio(scaleFactor);
            }
            else
            {
                videoFormat.AspectRatio = FormatSettings.ConvertFromNeAspectRatio(videoInfo.AspectRatio);
            }

            videoFormat.FrameStruct = videoInfo.frameStruct == NMDFrameStruct.NMD_FRM_UNKNOWN ?
                FrameStruct.Progressive : FormatSettings.ConvertFromNeFrameStruct(videoInfo.frameStruct);
            videoFormat.Bitrate = FormatSettings.ConvertFromNeBitrate(videoInfo.lBitrate);
            videoFormat.SampleFormat = FormatSettings.ConvertFromNeTvFormat(videoInfo.tvForamt);



            // The raw frame rate is kept alongside the converted FrameRate.
            videoFormat.RealFrameRate = videoInfo.fRealFrameRate;

            index = neStreamInfo.ID;
            duration = neStreamInfo.Duration;

            // Rotation comes from the stream metadata.
            videoFormat.Rotation = neStreamInfo.GetDoubleValue("NMDS.MetaData.Rotation"); ;
        }

        /// <summary>
        /// Copies channel, bit depth, sample rate and bitrate and returns the stream's ID and
        /// duration; the caller sets the stream format.
        /// </summary>
        private static void GetAudioStreamInfo(INeStreamInfo neStreamInfo, ref AudioFormat audioFormat, out int index, out long duration)
        {
            NMDAudioInfo audioInfo = neStreamInfo.AudioInfo;
            audioFormat.Channel = FormatSettings.ConvertFromNeAudioChannel(audioInfo.Channels);
            audioFormat.BitsPerSample = audioInfo.lBitsPerSample;
            audioFormat.SamplesPerSec = audioInfo.lSamplesPerSec;
            audioFormat.Bitrate = FormatSettings.ConvertFromNeBitrate(audioInfo.lBitrate);

            index = neStreamInfo.ID;
            duration = neStreamInfo.Duration;
        }

        /// <summary>
        /// Copies size, color depth and orientation and returns the stream's ID; the caller sets
        /// StreamFormat.
        /// </summary>
        private static void GetImageStreamInfo(INeStreamInfo neStreamInfo, ref ImageFormat imageFormat, out int index)
        {
            NMDImageInfo imageInfo = neStreamInfo.ImageInfo;
            imageFormat.Width = imageInfo.lWidth;
            imageFormat.Height = imageInfo.lHeight;
            imageFormat.ColorDepth = imageInfo.lColorDepth;
            imageFormat.Orientation = imageInfo.lOrientation;

            index = neStreamInfo.ID;
        }
        #endregion
    }
}
