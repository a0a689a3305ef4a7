/*
 * Builds a small timeline from asset metadata and hands it to a DirectShowPlayer-created
 * TimelinePlayer, routing every player call through the player's own Dispatcher, either
 * synchronously or queued. Callers use an Open overload, which fills _trimTimeline and calls Load;
 * play, pause, seek and step commands then act on the built graph. Player events come back through
 * OnPlaybackEventChanged, which moves to this object's dispatcher, updates the shared flags
 * (_isloading, _needLoad, _isSeeking, _currentPosition, IsTimelineLoaded) and raises them again
 * through StateUpdated. Load or reload requests made while a build is in flight collapse into one
 * follow-up Reload.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Ellemex.EditingEngine;
using NEE;
using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Preview.Interface;
using SelleVan.Utilities;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO;
using System.Diagnostics.Contracts;
using System.Drawing;

namespace SelleVan.Editing
{
    /// <summary>
    /// Derives from DispatcherObject, so Dispatcher is the thread that constructed it. StateUpdated
    /// handlers run on that thread, while every _player call goes through _player.Dispatcher.
    /// </summary>
    public class TrimPreview : DispatcherObject, IPreTrimViewer, IDisposable
    {        

        /// <summary>
        /// Created in the constructor and set to null only by Dispose; most public members test it
        /// for null before use.
        /// </summary>
        private TimelinePlayer _player;
        /// <summary>
        /// Replaced by each Open call. Load, Reload and Seek read its Duration, and a missing or
        /// zero-length timeline makes Load and Reload fall back to Reset.
        /// </summary>
        private NETLTimeline _trimTimeline = null;
        private bool _disposed = false;
        /// <summary>
        /// Mirrors the payload of the player's last StateChanged event. Pause, Stop, Seek, Load and
        /// Reload check it for Running before acting.
        /// </summary>
        private PlaybackState _state = PlaybackState.Stop;
        /// <summary>
        /// Last size given to SetWindowSize. Once set, TranslateSuitableResolution uses it instead
        /// of the asset resolution for timelines opened afterwards.
        /// </summary>
        private System.Drawing.Size _outputSize;
        /// <summary>
        /// Created lazily on the first StateChanged event; ticks every 10 ms only while the state
        /// is Running.
        /// </summary>
        private DispatcherTimer _positionChangedTimer = null;
        /// <summary>
        /// True from the moment a graph build is queued until ReloadLastPending runs after
        /// MediaOpened or ImageUpdated. Requests that arrive meanwhile only set _needLoad, so they
        /// turn into a single Reload later.
        /// </summary>
        private bool _isloading = false;
        /// <summary>
        /// Set when a seek interrupts running or just-paused playback, and cleared only by Play.
        /// While it is set, PositionChanged from image updates is suppressed, so the UI is not
        /// pulled back to the old position.
        /// </summary>
        private bool _isSeeking = false;
        /// <summary>
        /// Records that Pause was issued from Running, so the next Seek is also treated as a seek
        /// over paused playback.
        /// </summary>
        private bool _isPausing = false;

        private bool _needLoad = false;

        /// <summary>
        /// Set when Reload pauses running playback. The next MediaUpdated event reads the player's
        /// real position once and then clears it.
        /// </summary>
        private bool _isForceUpdatePosition = false;

        public event StateUpdatedEventHandler StateUpdated;

        /// <summary>
        /// -1 means no known position. It is set from ImageUpdated payloads, timer ticks and forced
        /// updates, and reset by ClearPendingReloads.
        /// </summary>
        private long _currentPosition = -1;
        /// <summary>
        /// Step size used by PlayByFrameStep: the frame length of the video group the last Open
        /// built (the rebuild's own MediaClosed must not clear it).
        /// </summary>
        private long _frameDuration = -1;

        /// <summary>
        /// False when CreateVideoGroup built a placeholder group with no media source; ImageUpdated
        /// events are then not passed on to StateUpdated.
        /// </summary>
        private bool _imageUpdateAllowed = false;

        /// <summary>
        /// The HwndSource is handed to the player through WinSource, so the player keeps it
        /// referenced. The MediaEventHappened subscription made here drives every later state
        /// update.
        /// </summary>
        public TrimPreview()
        {
            //HwndSource must remain alive otherwise the GDI/DWM output device may be lost
            HwndSourceParameters parameter = new HwndSourceParameters(new Guid().ToString());
            parameter.WindowStyle = 0;
            HwndSource source = new HwndSource(parameter);

            _player = DirectShowPlayer.CreatePlayer<TimelinePlayer>(true);
            _player.WinSource = source;
            _player.MediaEventHappened += OnPlaybackEventChanged;

            IsTimelineLoaded = false;
        }
        /// <summary>
        /// Runs Dispose(false), which drops the player reference without disposing the player on
        /// its dispatcher.
        /// </summary>
        ~TrimPreview()
        {
            Dispose(false);
        }

        #region IDsiposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the disposing path disposes the player, synchronously on its dispatcher. Both paths
        /// unhook the event, drop _player and stop the timer. Once _disposed is set, later calls do
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                IsTimelineLoaded = false;
                if (disposing)
                {
                    if (_player != null)
                    {
                        _player.Dispatcher.Invoke(new System.Action(delegate()
                            {
                                _player.Dispose();
                            }));
                    }
                }

                if (_player != null)
                {
                    _player.MediaEventHappened -= OnPlaybackEventChanged;
                    _player = null;
                }

                if (_positionChangedTimer != null)
                {
                    _positionChangedTimer.Stop();
                }
            }
            _disposed = true;
        }

        /// <summary>
        /// True from an accepted Load or a MediaOpened event until MediaClosed or Dispose. Play,
        /// Pause, Stop, Seek, Refresh, SetMute and the capability query refuse to act while it is
        /// false.
        /// </summary>
        private bool IsTimelineLoaded
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Reads Position synchronously on the player's dispatcher through GetProperty, because
        /// Invoke returns the delegate's result as an object. It then raises PositionChanged
        /// immediately on this object's thread.
        /// </summary>
        private void _positionChangedTimer_Tick(object sender, EventArgs e)
        {
            _currentPosition = (long)_player.Dispatcher.Invoke(new GetProperty(() => { return _player.Position; }));
            NotifyPlaybackEvent(this, new PlaybackEventArgs(PlaybackEvent.PositionChanged, _currentPosition));
        }


        private void NotifyPlaybackEvent(object sender, PlaybackEventArgs e)
        {
            if (StateUpdated != null)
                StateUpdated(sender, e);
        }

        /// <summary>
        /// Queues the notification. The _isSeeking test runs when the queued action executes, so a
        /// seek started after posting still drops a stale PositionChanged.
        /// </summary>
        private void NotifyPlaybackEventAsync(object sender, PlaybackEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new System.Action(
                    () =>
                    {
                        if ((e.Event == PlaybackEvent.PositionChanged) && _isSeeking)
                            return;

                        if (StateUpdated != null)
                            StateUpdated(sender, e);
                    }),
                null);
        }

        /// <summary>
        /// Player events may arrive on another thread. OutOfMemory is handled at once and delivered
        /// synchronously, and any exception thrown by handlers is swallowed. Every other event is
        /// queued to this object's dispatcher, where it first updates local state and is then
        /// raised again unchanged through StateUpdated.
        /// </summary>
        private void OnPlaybackEventChanged(object sender, PlaybackEventArgs e)
        {
            if (e.Event == PlaybackEvent.OutOfMemory)
            {
                ClearPendingReloads();
                _isForceUpdatePosition = false;
                try
                {
                    // Compares against the calling thread's dispatcher so Invoke is avoided when
                    // already on the right thread.
                    if (Dispatcher.CurrentDispatcher == Dispatcher)
                        NotifyPlaybackEvent(sender, e);
                    else
                        Dispatcher.Invoke(new System.Action(() => { NotifyPlaybackEvent(sender, e); }));
                }
                catch
                {
                    ;
                }
                return;
            }

            Dispatcher.BeginInvoke(
                new Action(
                    () =>
            {
                try
                {
                    // An arriving image means the graph is producing frames, so the load marked in
                    // flight is finished and any pending reload is replayed.
                    if (e.Event == PlaybackEvent.ImageUpdated)
                    {
                        ReloadLastPending();
                        PresentImageArgs args = (PresentImageArgs)e.Data;
                        _currentPosition = args.Position;
                        if (!_isSeeking)
                        {
                            NotifyPlaybackEventAsync(this, new PlaybackEventArgs(PlaybackEvent.PositionChanged, _currentPosition));
                        }
                        // Skips the final forwarding of ImageUpdated for placeholder timelines;
                        // the position notification above is already queued.
                        if (!_imageUpdateAllowed)
                        {
                            return;
                        }
                    }
                    else if (e.Event == PlaybackEvent.MediaFailed || e.Event == PlaybackEvent.OutOfMemory)
                    {
                        ClearPendingReloads();
                        _isForceUpdatePosition = false;
                    }
                    else if (e.Event == PlaybackEvent.StateChanged)
                    {
                        // The timer is created on this dispatcher, so its Tick handler also runs
                        // here.
                        _state = (PlaybackState)e.Data;
                        if (_positionChangedTimer == null)
                        {
                            _positionChangedTimer = new DispatcherTimer();
                            _positionChangedTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
                            _positionChangedTimer.Tick += new EventHandler(_positionChangedTimer_Tick);
                        }
                        if (_state == PlaybackState.Running)
                        {
                            _positionChangedTimer.Start();
                        }
                        else
                        {
                            _positionChangedTimer.Stop();
                        }
                    }
                    else if (e.Event == PlaybackEvent.MediaClosed)
                    {
                        ClearPendingReloads();
                        IsTimelineLoaded = false;
                        _isForceUpdatePosition = false;
                    }
                    else if (e.Event == PlaybackEvent.MediaOpened)
                    {
                        // Replays any reload requested while the graph was being built, then
                        // allows playback commands.
                        ReloadLastPending();
                        IsTimelineLoaded = true;
                    }
                    else if (e.Event == PlaybackEvent.MediaUpdated)
                    {
                        // The current position may undergo a short jump immediately after playback.
                        if (_isForceUpdatePosition)
                        {
                            _player.Dispatcher.Invoke(new System.Action(() => { _currentPosition = _player.Position; }));
                            NotifyPlaybackEvent(this, new PlaybackEventArgs(PlaybackEvent.PositionChanged, _currentPosition));
                            _isForceUpdatePosition = false;
                        }
                    }
                    // Reached for every event except placeholder image updates, so subscribers see
                    // the original event only after local state has changed.
                    NotifyPlaybackEvent(sender, e);
                }
                catch (Exception ex)
                {
                    NVTrace.ExceptionOutput(ex);
                }
            }), null);
        }

        /// <summary>
        /// Drops any queued reload and forgets the position. Called on failure, on close and by
        /// Reset, so the next load does not replay an old request.
        /// </summary>
        protected void ClearPendingReloads()
        {
            _isloading = false;
            _needLoad = false;
            _currentPosition = -1;
        }

        /// <summary>
        /// Builds a new graph for _trimTimeline on the player's dispatcher and leaves it paused.
        /// Returns true as soon as the build is queued or deferred, not when it completes. A call
        /// made while another load is in flight only marks _needLoad, which ReloadLastPending later
        /// turns into a Reload (UpdateGraph), not a second BuildGraph.
        /// </summary>
        private bool Load()
        {
            if (_trimTimeline == null || _trimTimeline.Duration <= 0)
            {
                Reset();
                return false;
            }

            if (_state == PlaybackState.Running)
            {
                Pause();
            }

            if (_isloading)
            {
                _needLoad = true;
                return true;
            }

            _isloading = true;
            _needLoad = false;

            _player.Dispatcher.BeginInvoke(new System.Action(
                () =>
                {
                    NeTimeline timeline = _trimTimeline.INETLObject as NeTimeline;
                    _player.BuildGraph(timeline);
                    _player.SetEditingMode(false);
                    _player.Pause();
                }));

            return true;
        }

        /// <summary>
        /// Follows the same flow as Load but calls UpdateGraph on the existing graph; used after
        /// output size changes and for deferred requests. Pausing running playback here also sets
        /// _isForceUpdatePosition, so the position is read again once the graph reports
        /// MediaUpdated.
        /// </summary>
        public void Reload()
        {
            if (_trimTimeline == null || _trimTimeline.Duration <= 0)
            {
                Reset();
                return;
            }

            if (_state == PlaybackState.Running)
            {
                _isForceUpdatePosition = true;
                Pause();
            }

            if (_isloading)
            {
                _needLoad = true;
                return;
            }

            _isloading = true;
            _needLoad = false;

            _player.Dispatcher.BeginInvoke(new System.Action(
                () =>
                {
                    NeTimeline timeline = _trimTimeline.INETLObject as NeTimeline;
                    _player.UpdateGraph(timeline);
                    _player.SetEditingMode(false);
                    _player.Pause();
                }));
           
        }

        /// <summary>
        /// Queued rather than run inline, so it executes after the current event handler. It clears
        /// _isloading first so the Reload it may start is not itself deferred.
        /// </summary>
        protected void ReloadLastPending()
        {
            Dispatcher .BeginInvoke(new System.Action(() =>
                {
                    _isloading = false;
                    if (_needLoad)
                    {
                        _needLoad = false;
                        Reload();
                    }
                }));
        }

        /// <summary>
        /// Pauses before closing so the usual pause path runs. Close is invoked synchronously, so
        /// the graph is gone when this returns. Always returns true, which Close passes on.
        /// </summary>
        private bool Reset()
        {
            ClearPendingReloads();

            if (_state == PlaybackState.Running)
            {
                Pause();
            }
            if (_player != null)
            {
                _player.Dispatcher.Invoke(new System.Action(() =>
                            {
                                _player.Close();
                            }));
            }

            return true;
        }

        /// <summary>
        /// Clearing _isSeeking and _isPausing lets position notifications flow again once playback
        /// resumes.
        /// </summary>
        private bool Play()
        {
            if (!IsTimelineLoaded || (_player == null))
                return false;
            _isSeeking = false;
            _isPausing = false;
            _player.Dispatcher.Invoke(new System.Action(() => { _player.Play(); }));

            return true;
        }

        /// <summary>
        /// When not Running it does nothing but report success. The Refresh after pausing asks the
        /// player to redraw the current frame.
        /// </summary>
        private bool Pause()
        {
            if (!IsTimelineLoaded || (_player == null))
                return false;

            if (_state == PlaybackState.Running)
            {
                _isPausing = true;
                _player.Dispatcher.Invoke(new System.Action(() => { _player.Pause(); }));

                // refresh video output
                Refresh();
            }

            return true;
        }

        /// <summary>
        /// Pauses first when running, so _isPausing and the redraw happen as in PauseMovie, then
        /// stops synchronously.
        /// </summary>
        private bool Stop()
        {
            if (!IsTimelineLoaded || (_player == null))
                return false;

            if (_state == PlaybackState.Running)
            {
                Pause();
            }
            _player.Dispatcher.Invoke(new System.Action(() => { _player.Stop(); }));
            return true;
        }

        /// <summary>
        /// Queued, so it returns before the redraw happens; it is ignored while no timeline is
        /// loaded.
        /// </summary>
        public void Refresh()
        {
            if (!IsTimelineLoaded || (_player == null))
            {
                return;
            }

            _player.Dispatcher.BeginInvoke(new System.Action(() => { _player.SeekCurrent(); }));
        }

        private bool Seek(Int64 position)
        {
            return Seek(position, true);
        }

        /// <summary>
        /// Returns true without touching the player when the position is already current, even if
        /// nothing is loaded. Positions past the end are clamped to the last tick: with a Duration
        /// of 10000000, a request for 12000000 seeks to 9999999. The seek itself is queued, so true
        /// only means it was issued.
        /// </summary>
        private bool Seek(Int64 position, bool async)
        {
            if (_currentPosition == position)
                return true;

            if (!IsTimelineLoaded || (_player == null))
                return false;

            if (_state == PlaybackState.Running)
            {
                Pause();
                _isSeeking = true;
            }

            if (_isPausing)
            {
                _isSeeking = true;
                _isPausing = false;
            }

            if ((_trimTimeline != null) && (_trimTimeline.Duration > 0))
            {
                if (position >= _trimTimeline.Duration)
                    position = _trimTimeline.Duration - 1;

                _player.Dispatcher.BeginInvoke(new System.Action(() => { _player.Seek(position, async); }));
            }
            return true;
        }

        public bool OpenMovie(string fileName)
        {
            return OpenMovie(fileName, AssetType.Video | AssetType.Audio);
        }

        /// <summary>
        /// With async a BackgroundWorker hands each open to this object's dispatcher, where player
        /// events update the same state. Calls made while the worker is busy only
        /// replace _fileToOpen, and the worker's loop picks up the latest path, so intermediate
        /// requests are skipped.
        /// </summary>
        public bool OpenMovie(string fileName, bool async)
        {
            if (!async)
            {
                return OpenMovie(fileName);
            }

            if (_worker == null)
            {
                _worker = new BackgroundWorker();
                _worker.DoWork += new DoWorkEventHandler(OpenMovie_DoWork);
            }

            _fileToOpen = fileName;

            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }

            return true;
        }

        /// <summary>
        /// The field is cleared before each open, so the loop ends unless another call stored an
        /// existing path in the meantime.
        /// </summary>
        private void OpenMovie_DoWork(object sender, DoWorkEventArgs e)
        {
            while (File.Exists(_fileToOpen))
            {
                string file = _fileToOpen;
                _fileToOpen = string.Empty;
                Dispatcher.Invoke(new System.Action(() => { OpenMovie(file); }));
            }
        }

        /// <summary>
        /// Returns false when the asset manager has no asset for the path or when Open fails.
        /// </summary>
        public bool OpenMovie(string fileName, AssetType mediaType)
        {
            Asset mediaAsset = MediaAssetManager.Instant.TryGetMediaAsset(fileName, false);
            if ((mediaAsset != null) && Open(mediaAsset.AssetID, mediaType))
                return true;
            return false;
        }

        private BackgroundWorker _worker;

        private string _fileToOpen = string.Empty;

        /// <summary>
        /// Builds a video-only group whose single source covers the trim range starting at timeline
        /// zero. Without a format it builds a placeholder of 80 by 60 at 25 fps with no media name,
        /// so the timeline still has a length, and it turns off image forwarding. Returns null for
        /// an empty or reversed range.
        /// </summary>
        private NETLGroup CreateVideoGroup(string fileName, VideoFormat videoFormat, REFERENCE_TIME_SPAN mediaTime, int streamIndex)
        {
            _imageUpdateAllowed = true;
            if (videoFormat == null)
            {
                _imageUpdateAllowed = false;

                videoFormat = new VideoFormat();
                videoFormat.AspectRatio = AspectRatio.AR_4_3;
                videoFormat.RealFrameRate = 25.0;
                videoFormat.Width = 80;
                videoFormat.Height = 60;
            }

            REFERENCE_TIME_SPAN timelineTime = new REFERENCE_TIME_SPAN();
            timelineTime.StartTime = 0;
            // Example: MarkIn 20000000 and MarkOut 50000000 give a timeline span from 0 to
            // 30000000.
            timelineTime.StopTime = mediaTime.StopTime - mediaTime.StartTime;
            if (timelineTime.StopTime <= 0)
                return null;

            NETLGroup group = new NETLGroup();
            if (group == null)
                return null;

            group.Type = TLGroupType.GROUP_TYPE_VIDEO_ONLY;

            TLOutputFormat outputFormat = new TLOutputFormat();
            TLVideoFormat fmt = new TLVideoFormat();
            // The output is always 4:3 YV12; only width, height and frame rate come from
            // videoFormat.
            fmt.AspectRatio = TLAspectRatio.ASPECT_RATIO_4_3;
            fmt.Color = TLColorSpace.COLOR_SPACE_YV12;
            fmt.Width = videoFormat.Width;
            fmt.Height = videoFormat.Height;
            // Frame length in 100-nanosecond units: 25 fps gives 10000000 / 25 = 400000.
            fmt.FrameDuration = (long)(RefTime.Units / videoFormat.RealFrameRate);
            _frameDuration = fmt.FrameDuration;

            outputFormat.Type = TLGroupType.GROUP_TYPE_VIDEO_ONLY;
            outputFormat.VideoFormat = fmt;

            group.OutputFormat = outputFormat;

            NETLSource source = new NETLSource();
            if (_imageUpdateAllowed)
            {
                source.MediaName = fileName;
                source.StreamIndex = streamIndex;
                source.MediaTime = mediaTime;
            }
            source.TimelineTime = timelineTime;

            NETLTrack track = new NETLTrack();
            track.IsMixable = false;
            track.AddSource(source);
            group.AddVTrackBefore((NETLVTrack)track);

            return group;
        }

        /// <summary>
        /// Uses the same span rule as the video group. The output is fixed at 32 bits per sample
        /// and stereo; only the sample rate is taken from audioFormat.
        /// </summary>
        private static NETLGroup CreateAudioGroup(string fileName, AudioFormat audioFormat, REFERENCE_TIME_SPAN mediaTime, int streamIndex)
        {
            REFERENCE_TIME_SPAN timelineTime = new REFERENCE_TIME_SPAN();
            timelineTime.StartTime = 0;
            timelineTime.StopTime = mediaTime.StopTime - mediaTime.StartTime;
            if (timelineTime.StopTime <= 0)
                return null;

            NETLGroup group = new NETLGroup();
            if (group == null)
                return null;

            group.Type = TLGroupType.GROUP_TYPE_AUDIO_ONLY;

            TLAudioFormat fmt = new TLAudioFormat();
            fmt.BitsPerSample = 32;
            fmt.Channels = TLAudioChannels.AUDIO_CHANNEL_STEREO;
            fmt.SamplesPerSecond = audioFormat.SamplesPerSec;

            TLOutputFormat outputFormat = new TLOutputFormat();
            outputFormat.Type = TLGroupType.GROUP_TYPE_AUDIO_ONLY;
            outputFormat.AudioFormat = fmt;

            group.OutputFormat = outputFormat;

            NETLSource source = new NETLSource();
            source.MediaName = fileName;
            source.TimelineTime = timelineTime;
            source.MediaTime = mediaTime;
            source.StreamIndex = streamIndex;

            NETLTrack track = new NETLTrack();
            track.AddSource(source);
            group.AddVTrackBefore((NETLVTrack)track);

            return group;
        }

        /// <summary>
        /// When an output size is set, it replaces the asset resolution and is doubled until both
        /// sides reach 320 by 240, so 200x150 becomes 400x300. Both sides are then rounded up to a
        /// multiple of 16, so 300 becomes 304 and 1080 becomes 1088.
        /// </summary>
        private void TranslateSuitableResolution(ref int width, ref int height)
        {
            if (!_outputSize.IsEmpty)
            {
                width = (int)_outputSize.Width;
                height = (int)_outputSize.Height;

                // The positivity test keeps the loop from running forever on a zero or negative
                // size.
                while ((width > 0) && (height > 0) && ((width < 320) || (height < 240)))
                {
                    width = width << 1;
                    height = height << 1;
                }
            }

            width = ((width + 15) & ~15);
            height = ((height + 15) & ~15);
        }

        public bool Open(AssetId assetID)
        {
            return Open(assetID, AssetType.Video | AssetType.Audio);
        }

        /// <summary>
        /// Builds the trim timeline from the asset's MarkIn to MarkOut. The Video flag takes format
        /// and stream from the asset. Image is honored only when it is the sole flag and uses a
        /// fixed 25 fps. In every other case CreateVideoGroup builds a placeholder. An audio group
        /// is added only with the Audio flag and a non-negative audio stream index. Returns true
        /// once the timeline is built, even if Load then reset the player.
        /// </summary>
        public bool Open(AssetId assetID, AssetType mediaType)
        {
            if (assetID == null)
                return false;
            REFERENCE_TIME_SPAN timeRange = new REFERENCE_TIME_SPAN();

            IMediaAsset src = assetID.MediaAsset;
            if (src == null)
                return false;
            string fileName = src.FullName;

            timeRange.StartTime = src.MarkIn;
            timeRange.StopTime = src.MarkOut;

            try
            {
                _trimTimeline = new NETLTimeline();

                VideoFormat videoFormat = null;
                int streamIndex = -1;
                if ((mediaType & AssetType.Video) != 0)
                {
                    videoFormat = new VideoFormat();
                    videoFormat.AspectRatio = src.AspectRatio.ToAspectRatio();
                    videoFormat.RealFrameRate = src.FrameRate.DoubleValue;
                    videoFormat.Width = src.Resolution.Width;
                    videoFormat.Height = src.Resolution.Height;
                    TranslateSuitableResolution(ref videoFormat.Width, ref videoFormat.Height);
                    streamIndex = src.VideoStreamIndex;
                }
                else if (mediaType == AssetType.Image)
                {
                    videoFormat = new VideoFormat();
                    videoFormat.Width = src.Resolution.Width;
                    videoFormat.Height = src.Resolution.Height;
                    TranslateSuitableResolution(ref videoFormat.Width, ref videoFormat.Height);
                    videoFormat.RealFrameRate = 25;
                    streamIndex = src.ImageStreamIndex;
                }

                NETLGroup videoGroup = CreateVideoGroup(fileName, videoFormat, timeRange, streamIndex);

                if (videoGroup != null)
                {
                    _trimTimeline.AddGroup(videoGroup);
                }

                if ((mediaType & AssetType.Audio) != 0)
                {
                    AudioFormat format = new AudioFormat();
                    format.SamplesPerSec = src.SamplingRate.Value;
                    format.Channel = src.AudioChannel.ToAudioChannel();
                    int audioStreamIndex = src.AudioStreamIndex;

                    if ((format != null) && (audioStreamIndex >= 0))
                    {
                        NETLGroup audioGroup = CreateAudioGroup(fileName, format, timeRange, audioStreamIndex);
                        if (audioGroup != null)
                        {
                            _trimTimeline.AddGroup(audioGroup);
                        }
                    }
                }
            }
            catch (COMException e)
            {
                NVTrace.ExceptionOutput(e);
                throw;
            }

            // IsTimelineLoaded is set as soon as the build is queued, before MediaOpened arrives.
            if (Load())
                IsTimelineLoaded = true; ;
            return true;
        }

        /// <summary>
        /// Pairs a video or image asset with a separate audio asset. Both groups span zero to the
        /// video's full Duration, ignoring mark points, so the audio is cut to the same length.
        /// Without a video asset the audio group spans the audio's full Duration.
        /// </summary>
        public bool Open(AssetId videoAssetID, AssetId audioAssetID)
        {
            REFERENCE_TIME_SPAN timeRange = new REFERENCE_TIME_SPAN();

            string videoFile = string.Empty;
            string audioFile = string.Empty;

            IMediaAsset videoSrc = null;
            IMediaAsset audioSrc = null;

            if (videoAssetID != null)
            {
                videoSrc = videoAssetID.MediaAsset;
                videoFile = videoSrc.FullName;

                timeRange.StartTime = 0;
                timeRange.StopTime = videoSrc.Duration;
            }

            if (audioAssetID != null)
            {
                audioSrc = audioAssetID.MediaAsset;
                audioFile = audioSrc.FullName;

                if (videoSrc == null)
                {
                    timeRange.StartTime = 0;
                    timeRange.StopTime = audioSrc.Duration;
                }
            }

            try
            {
                _trimTimeline = new NETLTimeline();

                if (videoSrc != null)
                {
                    VideoFormat fmt = null;
                    int videoStreamIndex = -1;
                    // Uses the asset's own Type rather than a caller flag; any other type leaves
                    // fmt null and yields a placeholder group.
                    if (videoAssetID.Type == AssetType.Video)
                    {
                        fmt = new VideoFormat();
                        fmt.AspectRatio = videoSrc.AspectRatio.ToAspectRatio();
                        fmt.RealFrameRate = videoSrc.FrameRate.DoubleValue;
                        fmt.Width = videoSrc.Resolution.Width;
                        fmt.Height = videoSrc.Resolution.Height;
                        TranslateSuitableResolution(ref fmt.Width, ref fmt.Height);
                        videoStreamIndex = videoSrc.VideoStreamIndex;
                    }
                    else if (videoAssetID.Type == AssetType.Image)
                    {
                        fmt = new VideoFormat();
                        fmt.Width = videoSrc.Resolution.Width;
                        fmt.Height = videoSrc.Resolution.Height;
                        TranslateSuitableResolution(ref fmt.Width, ref fmt.Height);
                        fmt.RealFrameRate = 25;
                        videoStreamIndex = videoSrc.ImageStreamIndex;
                    }

                    NETLGroup videoGroup = CreateVideoGroup(videoFile, fmt, timeRange, videoStreamIndex);

                    if (videoGroup != null)
                    {
                        _trimTimeline.AddGroup(videoGroup);
                    }
                }

                if (audioSrc != null)
                {
                    AudioFormat format = new AudioFormat();
                    format.SamplesPerSec = audioSrc.SamplingRate.Value;
                    format.Channel = audioSrc.AudioChannel.ToAudioChannel();
                    int audioStreamIndex = audioSrc.AudioStreamIndex;

                    if ((format != null) && (audioStreamIndex >= 0))
                    {
                        NETLGroup audioGroup = CreateAudioGroup(audioFile, format, timeRange, audioStreamIndex);
                        if (audioGroup != null)
                        {
                            _trimTimeline.AddGroup(audioGroup);
                        }
                    }
                }
            }
            catch (COMException e)
            {
                NVTrace.ExceptionOutput(e);
                throw;
            }

            if (Load())
                IsTimelineLoaded = true;
            return true;
        }

        /// <summary>
        /// Continues if either path resolves to an asset. A path without an asset is passed on as
        /// null, and its group is skipped.
        /// </summary>
        public bool Open(string videoFile, string audioFile)
        {
            Asset videoAsset = MediaAssetManager.Instant.TryGetMediaAsset(videoFile, false);
            Asset audioAsset = MediaAssetManager.Instant.TryGetMediaAsset(audioFile, false);
            if ((videoAsset == null) && (audioAsset == null))
                return false;
            AssetId videoId = videoAsset != null ? videoAsset.AssetID : null;
            AssetId audioId = audioAsset != null ? audioAsset.AssetID : null;
            return Open(videoId, audioId);
        }

        public bool OpenImage(string fileName)
        {
            return OpenMovie(fileName, AssetType.Image);
        }

        public bool PlayMovie()
        {
            return Play();
        }

        public bool StopMovie()
        {
            return Stop();
        }

        public bool PauseMovie()
        {
            return Pause();
        }

        public bool Close()
        {
            return Reset();
        }

        /// <summary>
        /// Steps one _frameDuration from the last known position and seeks only to a strictly
        /// positive result. For example, at 400000 with a step of 400000, a backward step gives 0
        /// and returns false without seeking.
        /// </summary>
        public bool PlayByFrameStep(bool forward)
        {
            long pos = _currentPosition + (forward ? _frameDuration : -_frameDuration);
            return pos > 0 ? Seek(pos) : false;
        }

        /// <summary>
        /// Applied synchronously on the player's dispatcher; always reports true.
        /// </summary>
        public bool SetPlaySpeed(double ratio)
        {
            _player.Dispatcher.Invoke(new System.Action(() => { _player.SpeedRatio = ratio; }));
            return true;
        }

        public bool SetCurrentPosition(long pos)
        {
            return Seek(pos);
        }

        public bool SetCurrentPosition(long pos, bool async)
        {
            return Seek(pos, async);
        }

        /// <summary>
        /// The size is kept for future opens. For a loaded timeline whose first group is
        /// video-only, that group's output is resized to the exact values given, without the
        /// doubling and 16-alignment of TranslateSuitableResolution, and the graph is updated
        /// through Reload.
        /// </summary>
        public bool SetWindowSize(int width, int height)
        {
            _outputSize.Width = width;
            _outputSize.Height = height;

            if (IsTimelineLoaded)
            {
                NETLGroup group = _trimTimeline.GetGroup(0);
                if (group != null && group.OutputFormat.Type == TLGroupType.GROUP_TYPE_VIDEO_ONLY)
                {
                    TLOutputFormat fmt = group.OutputFormat;
                    fmt.VideoFormat.Width = width;
                    fmt.VideoFormat.Height = height;
                    group.OutputFormat = fmt;
                    Reload();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false without any change while nothing is loaded.
        /// </summary>
        public bool SetMute(bool mute)
        {
            if (IsTimelineLoaded)
            {
                _player.Dispatcher.Invoke(new System.Action(() => { _player.Volume = mute ? 0 : 10000; })); // [0,10000] mapping to [-10000, 0]
                return true;
            }
            return false;
        }

        public long GetCurrentPosition()
        {
            return _currentPosition;
        }

        public double GetCurrentPlaySpeed()
        {
            double ratio = 0;
            // Reads the ratio synchronously on the player's dispatcher, so the captured local
            // holds the value when Invoke returns.
            _player.Dispatcher.Invoke(new System.Action(() => { ratio = _player.SpeedRatio; }));
            return ratio;
        }

        /// <summary>
        /// Only CanSeek depends on the player; every other flag is granted whenever a timeline is
        /// loaded, and None is returned otherwise.
        /// </summary>
        public PlaybackCapability GetPlaybackCapability()
        {
            if (IsTimelineLoaded)
            {
                PlaybackCapability result = PlaybackCapability.None;
                _player.Dispatcher.Invoke(new System.Action(() => { result = _player.CanSeek ? PlaybackCapability.CanSeek : PlaybackCapability.None; }));
                return result |
                    PlaybackCapability.CanPause |
                    PlaybackCapability.CanStop |
                    PlaybackCapability.CanStepBackward |
                    PlaybackCapability.CanStepForward |
                    PlaybackCapability.CanPlay |
                    PlaybackCapability.CanChangeSpeed;
            }
            return PlaybackCapability.None;
        
        }

        #region properties

        public long MediaDuration
        {
            get;
            set;
        }

        /// <summary>
        /// Lets Dispatcher.Invoke hand back a value, which the position timer casts to long.
        /// </summary>
        private delegate object GetProperty();

        public uint ProgressUpdateFrequency { get; set; }

        /// <summary>
        /// Forwards to the player; after Dispose it reads IntPtr.Zero and ignores writes.
        /// </summary>
        public IntPtr PreviewHWnd
        {
            get
            {
                return _player != null ? _player.PlayerHWnd : IntPtr.Zero; 
            }
            set 
            {
                if (_player != null)
                    _player.PlayerHWnd = value;
            }
        }
        /// <summary>
        /// This method and the two below queue their work, so they return before the player acts
        /// and do nothing after Dispose.
        /// </summary>
        public void UpdateHWndPosition(int left, int top, int width, int height)
        {
            if (_player != null)
            {
                _player.Dispatcher.BeginInvoke(new System.Action(() => { _player.UpdateHWndPosition(left, top, width, height); }));
            }
        }
        public void RepaintVideo(IntPtr hwnd, IntPtr hdc)
        {
            if (_player != null)
            {
                _player.Dispatcher.BeginInvoke(new System.Action(() => { _player.RepaintVideo(hwnd, hdc); }));
            }
        }
        public void DisplayModeChanged()
        {
            if (_player != null)
            {
                _player.Dispatcher.BeginInvoke(new System.Action(() => { _player.DisplayModeChanged(); }));
            }
        }
        #endregion
    }
}
