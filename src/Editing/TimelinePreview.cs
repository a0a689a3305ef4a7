/*
 * Wraps a DirectShow timeline player that runs on its own dispatcher thread. Every player call is
 * marshalled through that player's Dispatcher, while cached state is kept and PlaybackEventChanged
 * is raised on the thread that created this object. Player media events enter through
 * OnPlaybackEventChanged, which updates the cached state and position, drives a 100 ms position
 * timer in HWnd render mode, and replays a coalesced Load once the player reports an image, an
 * open or an update. Load, Seek, Play, Pause and Stop share _state, the loading flags and the seek
 * and pause flags, so a pause caused by a seek suppresses stale position reports. Background
 * rendering starts when playback goes from running to paused or when video updates, and it is
 * stopped before each Load and Play.
 */
using System;

using Ellemex.EditingEngine;
using NEE;
using SelleVan.Preview.Interface;
using SelleVan.Editing.Interface;
using SelleVan.Utilities;
using RenderMode = SelleVan.Editing.Interface.RenderMode;

using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;


namespace SelleVan.Editing
{
    /// <summary>
    /// Derives from DispatcherObject, so Dispatcher is the dispatcher of the creating thread; all
    /// cached fields are read and written there, while _player is only touched through
    /// _player.Dispatcher.
    /// </summary>
    public class TimelinePreview : System.Windows.Threading.DispatcherObject, IPlayback, IBackgroundRender, IDisposable
    {        
        /// <summary>
        /// Used until Load or UpdateAudioFormat supplies a rate; every conversion between frame
        /// counts and player durations goes through it.
        /// </summary>
        private double _frameRate = 29.97;
        TimelinePlayer _player;
        BGRendering _bgRendering;
        NeTimeline _timeline = null;
        string _timelineId = null;
        bool _isTimelineLoaded = false;

        bool _disposed = false;
        /// <summary>
        /// Held in player duration units, not frames; CurrentPosition converts it to a frame number
        /// on read.
        /// </summary>
        long _currentPosition = 0;

        /// <summary>
        /// True from the moment a Load is dispatched to the player until ReloadLastPending runs on
        /// an image, open or update event.
        /// </summary>
        bool _isloading;               
        /// <summary>
        /// Marks a Load that arrived while another was in flight; ReloadLastPending replays it with
        /// the latest stored timeline.
        /// </summary>
        bool _isNeedload;     
        /// <summary>
        /// Environment.TickCount of the last dispatched load, used to decide whether an in-flight
        /// load has stalled.
        /// </summary>
        long _lastPendingLoading;

        PlaybackState _state = PlaybackState.Stopped;
        /// <summary>
        /// Set when a seek interrupts running playback; NotifyPlaybackEventAsync and the image
        /// handler drop PositionChanged while it is set, and only Play clears it.
        /// </summary>
        bool _isRunningSeek = false;
        /// <summary>
        /// Set by Pause of running playback; the next Seek turns it into _isRunningSeek so that
        /// late image positions from the paused run are not reported.
        /// </summary>
        bool _isRunningPause = false;
        /// <summary>
        /// Requests one synchronous position read and PositionChanged on the next MediaUpdated; it
        /// is set when Load or UpdateAudioFormat pauses running playback.
        /// </summary>
        bool _isForceUpdatePosition = false;

        /// <summary>
        /// Created lazily, and only in HWnd render mode, on the first StateChanged.
        /// </summary>
        DispatcherTimer _positionChangedTimer;

        public event EventHandler<PlaybackEventArgs> PlaybackEventChanged;


        /// <summary>
        /// The hidden HwndSource with WindowStyle 0 is handed to the player as its window source;
        /// player events are subscribed here and removed in Dispose.
        /// </summary>
        public TimelinePreview()
        {
            HwndSource hwndSource = new HwndSource(new HwndSourceParameters("TimelinePlayer") { WindowStyle = 0 });
            this._player = DirectShowPlayer.CreatePlayer<TimelinePlayer>(true);
            _player.WinSource = hwndSource;
            _player.MediaEventHappened += OnPlaybackEventChanged;
            
        }

        /// <summary>
        /// Passes false, so the player and the renderer are not disposed through their dispatchers;
        /// only event unsubscription and the renderer's dispatcher shutdown run.
        /// </summary>
        ~TimelinePreview()
        {
            Dispose(false);
        }


        /// <summary>
        /// Runs on this object's dispatcher every 100 ms while playing; it blocks on the player
        /// thread for Position and raises PositionChanged synchronously with the frame number.
        /// </summary>
        private void _positionChangedTimer_Tick(object sender, EventArgs e)
        {
            this._currentPosition = (long)_player.Dispatcher.Invoke(new GetProperty(() => { return _player.Position; }));

            NotifyPlaybackEvent(this, new PlaybackEventArgs(PlaybackEvent.PositionChanged, this.CurrentPosition));
            
        }

        /// <summary>
        /// The _isRunningSeek check runs when the queued operation executes, not when it is queued,
        /// so a seek started in between still drops the stale position.
        /// </summary>
        private void NotifyPlaybackEventAsync(object sender, PlaybackEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.Event == PlaybackEvent.PositionChanged && _isRunningSeek)
                {
                    return;
                }

                var eventHandler = PlaybackEventChanged;
                if (eventHandler != null)
                {
                    eventHandler(sender, e);
                }

            }));
        }

        /// <summary>
        /// Copying the delegate to a local keeps a handler removed between the null check and the
        /// call from causing a NullReferenceException.
        /// </summary>
        private void NotifyPlaybackEvent(object sender, PlaybackEventArgs e)
        {
            var eventHandler = PlaybackEventChanged;
            if (eventHandler != null)
            {
                eventHandler(sender, e);
            }
        }

        #region media events

        /// <summary>
        /// Out-of-memory is handled at once on the raising thread: pending reloads and the forced
        /// update are dropped and the event is raised synchronously, with any exception swallowed.
        /// Every other event is queued to this object's dispatcher and handled in arrival order.
        /// </summary>
        protected void OnPlaybackEventChanged(object sender, PlaybackEventArgs e)
        {
            if (e.Event == PlaybackEvent.OutOfMemory)
            {
                ClearPendingReloads();
                _isForceUpdatePosition = false;

                try
                {
                    // Raises directly when already on the owning thread and otherwise blocks on
                    // Dispatcher.Invoke, so subscribers always see the event on this object's
                    // thread.
                    if (System.Windows.Threading.Dispatcher.CurrentDispatcher == this.Dispatcher)
                    {
                        NotifyPlaybackEvent(sender, e);
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(() =>
                            {
                                NotifyPlaybackEvent(sender, e);
                            }));
                    }
                }
                catch{}

                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (e.Event == PlaybackEvent.ImageUpdated)
                    {
                        // A presented image means the player finished the last graph change, so
                        // the loading flag is cleared and any Load queued meanwhile is replayed.
                        ReloadLastPending();

                        var imgArgs = (PresentImageArgs)e.Data;
                        _currentPosition = imgArgs.Position;

                        // No PositionChanged is reported for images whose Pts does not exceed one
                        // frame's duration at _frameRate, or while a seek-triggered pause is in
                        // effect.
                        if (imgArgs.Pts > TimelineHelper.FrameCountToDuration(1, _frameRate) && !_isRunningSeek)
                        {
                            NotifyPlaybackEventAsync(this, new PlaybackEventArgs(PlaybackEvent.PositionChanged, this.CurrentPosition));
                        }

                    }
                    else if (e.Event == PlaybackEvent.MediaFailed ||
                        e.Event == PlaybackEvent.OutOfMemory)
                    {
                        // A failure ends any in-flight load, so queued reloads are discarded
                        // rather than replayed.
                        ClearPendingReloads();
                        _isForceUpdatePosition = false;

                    }
                    else if (e.Event == PlaybackEvent.StateChanged)
                    {
                        // Compares the old _state before it is overwritten; only a Running to
                        // Paused transition starts background rendering.
                        if (_state == PlaybackState.Running && (PlaybackState)e.Data == PlaybackState.Paused)
                        {
                            this.StartBR();
                        }

                        _state = (PlaybackState)e.Data;

                        // In HWnd mode positions are polled by the timer while running and polling
                        // stops in any other state.
                        if (EditingSolution.Configuration.Preview.RenderMode == RenderMode.HWnd)
                        {
                            if (_positionChangedTimer == null)
                            {
                                _positionChangedTimer = new DispatcherTimer();
                                _positionChangedTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                                _positionChangedTimer.Tick += _positionChangedTimer_Tick;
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

                    }
                    else if (e.Event == PlaybackEvent.MediaClosed)
                    {
                        // After close, Play, Pause, Stop, Refresh and Seek become no-ops until
                        // MediaOpened sets the loaded flag again.
                        ClearPendingReloads();
                        _isTimelineLoaded = false;
                        _isForceUpdatePosition = false;

                    }
                    else if (e.Event == PlaybackEvent.MediaOpened)
                    {
                        // In HWnd mode an open also ends the loading window; the loaded flag is
                        // set in every mode.
                        if (EditingSolution.Configuration.Preview.RenderMode == RenderMode.HWnd)
                        {
                            ReloadLastPending();
                        }
                        _isTimelineLoaded = true;

                    }
                    else if (e.Event == PlaybackEvent.MediaUpdated)
                    {
                        if (EditingSolution.Configuration.Preview.RenderMode == RenderMode.HWnd)
                        {
                            ReloadLastPending();
                        }

                        // Reads Position synchronously on the player thread and then raises
                        // PositionChanged, so subscribers see where a rebuilt graph left playback.
                        if (_isForceUpdatePosition)
                        {
                            _player.Dispatcher.Invoke(new Action(() =>
                            {
                                _currentPosition = _player.Position;
                            }));

                            NotifyPlaybackEvent(this, new PlaybackEventArgs(PlaybackEvent.PositionChanged, this.CurrentPosition));
                            _isForceUpdatePosition = false;
                        }

                    }
                    else if (e.Event == PlaybackEvent.VideoUpdated)
                    {
                        // Video updates only restart background rendering; the return keeps them
                        // from reaching subscribers.
                        this.StartBR();
                        return;
                    }

                    // All events that reach this line are forwarded after local bookkeeping,
                    // including ImageUpdated, StateChanged, MediaOpened and MediaClosed.
                    NotifyPlaybackEvent(sender, e);
                }
                catch (Exception ex)
                {
                    // Exceptions from bookkeeping or from subscribers are logged here instead of
                    // escaping the dispatcher operation.
                    NVTrace.ExceptionOutput(ex);
                }
            }));
        }

        #endregion

        #region BGRendering events

        /// <summary>
        /// Relays renderer state as a BGRenderingState event on this object's dispatcher, passing
        /// the renderer's event args as the data.
        /// </summary>
        protected void BGRenderingStateChanged(object sender, BGRenderingkEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    NotifyPlaybackEvent(sender, new PlaybackEventArgs(PlaybackEvent.BGRenderingState, e));
                }
                catch (Exception ex)
                {
                    NVTrace.ExceptionOutput(ex);
                }
            }));
        }

        #endregion


        /// <summary>
        /// With both flags cleared the next Load dispatches immediately and any queued Load is
        /// forgotten.
        /// </summary>
        protected void ClearPendingReloads()
        {
            _isloading = false;
            _isNeedload = false;
        }

        /// <summary>
        /// Queued rather than run inline, so it executes on this dispatcher after the current
        /// handler; the replay uses the latest stored timeline, rate and id with isForceRebuild
        /// false.
        /// </summary>
        protected void ReloadLastPending()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _isloading = false;
                if (_isNeedload == true)
                {
                    _isNeedload = false;
                    this.Load(_timeline, _frameRate, false, _timelineId);
                }
            }));
        }

        /// <summary>
        /// Pauses running playback first and then closes the player synchronously on its thread;
        /// _isTimelineLoaded is cleared only later, by MediaClosed.
        /// </summary>
        private void Reset()
        {
            ClearPendingReloads();

            if (_state == PlaybackState.Running)
            {
                Pause();
            }

            if (_player != null)
            {
                _player.Dispatcher.Invoke(new Action(() =>
                {
                    _player.Close();
                }));
            }
        }


        public void Dispose()
        {
            Dispose(true);
            _timeline = null;
            GC.SuppressFinalize(this);

        }

        /// <summary>
        /// Returns the output size of the first video group, or 640 by 480 when the timeline has
        /// none; _timeline must not be null.
        /// </summary>
        private VMDResolution GetResolution()
        {
            for (int i = 0; i < _timeline.GroupsCount; i++)
            {
                if (_timeline.GetGroup(i).Type == TLGroupType.TLG_VIDEO)
                {
                    return VMDResolution.FromInt(_timeline.GetGroup(i).OutputFormat.VideoFormat.Width,
                                                            _timeline.GetGroup(i).OutputFormat.VideoFormat.Height);
                }
            }

            return VMDResolution.FromInt(640, 480);
        }


        /// <summary>
        /// The player and the renderer are disposed synchronously on their own dispatchers only
        /// when disposing is true; unsubscription and the renderer's dispatcher shutdown run on
        /// both paths, and _disposed makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (this._positionChangedTimer != null)
                    {
                        this._positionChangedTimer.Stop();
                        this._positionChangedTimer.Tick -= _positionChangedTimer_Tick;
                    }

                    if (this._bgRendering != null)
                    {
                        this._bgRendering.Dispatcher.Invoke(new Action(() => { this._bgRendering.Dispose(); }));
                    }

                    if (this._player != null)
                    {
                        this._player.Dispatcher.Invoke(new Action(() => { this._player.Dispose(); }));
                    }
                }

                if (this._player != null)
                {
                    this._player.MediaEventHappened -= OnPlaybackEventChanged;
                    this._player = null;
                }

                if (this._bgRendering != null)
                {
                    this._bgRendering.StateChanged -= BGRenderingStateChanged;
                    this._bgRendering.Dispatcher.InvokeShutdown();
                    this._bgRendering = null;
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Stores the arguments before any check, so a coalesced reload later replays the latest
        /// timeline. An empty or null timeline resets the player, and running playback is paused
        /// with a forced position report.
        /// </summary>
        public void Load(NeTimeline timeline, double frameRate, bool isForceRebuild, string timelineId)
        {
            this.StopBR();

            _timelineId = timelineId;

            _timeline = timeline;
            _frameRate = frameRate;

            if (_timeline == null || _timeline.Duration <= 0)
            {
                this.Reset();
                return;
            }

            if (_state == PlaybackState.Running)
            {
                _isForceUpdatePosition = true;
                this.Pause();
            }

            // A load is still in flight for up to 10 s when nothing is loaded and up to 6 s when a
            // timeline is loaded; within that window the call is only queued. For example, with a
            // loaded timeline a previous load 4000 ms ago queues this one, while 7000 ms ago
            // dispatches it anew.
            if (_isloading == true &&
                (IsTimelineLoaded == true || Environment.TickCount - _lastPendingLoading <= 10000) &&
                (IsTimelineLoaded == false || Environment.TickCount - _lastPendingLoading <= 6000))
            {
                _isNeedload = true;
                return;
            }

            _isloading = true;
            _isNeedload = false;
            _lastPendingLoading = Environment.TickCount;

            // Builds a new graph when nothing is loaded or a rebuild is forced, otherwise updates
            // the existing graph, and leaves it paused in editing mode.
            _player.Dispatcher.BeginInvoke(new Action(() =>
            {
                NeTimeline current = _timeline;
                if (current == null || current.Duration <= 0)
                {
                    return;
                }

                if (IsTimelineLoaded == false || isForceRebuild)
                {
                    _player.BuildGraph(current);
                }
                else
                {
                    _player.UpdateGraph(current);
                }
                 
                _player.SetEditingMode(true);
                _player.Pause();
            }));
        }


        /// <summary>
        /// Like Load but without load coalescing and without stopping background rendering; an
        /// empty or null timeline resets the player.
        /// </summary>
        public void UpdateAudioFormat(NeTimeline timeline, double frameRate)
        {
            _timeline = timeline;
            _frameRate = frameRate;

            if (timeline != null && timeline.Duration > 0)
            {
                if (_state == PlaybackState.Running)
                {
                    _isForceUpdatePosition = true;
                    this.Pause();
                }

                _player.Dispatcher.BeginInvoke(new Action(() =>
                {
                    NeTimeline current = _timeline;
                    if (current == null || current.Duration <= 0)
                    {
                        return;
                    }

                    _player.UpdateAudioFormat(current);
                    _player.SetEditingMode(true);
                    _player.Pause();
                }));
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Clears both seek and pause flags, so position reports resume, then turns editing mode
        /// off and starts playback synchronously on the player thread.
        /// </summary>
        public void Play()
        {
            if (!IsTimelineLoaded)
            {
                return;
            }

            StopBR();

            _isRunningSeek = false;
            _isRunningPause = false;

            _player.Dispatcher.Invoke(new Action(() =>
            {
                _player.SetEditingMode(false);
                _player.Play();
            }));
        }

        /// <summary>
        /// Acts only on running playback; Refresh then queues SeekCurrent on the player thread to
        /// redisplay the current frame.
        /// </summary>
        public void Pause()
        {
            if (!IsTimelineLoaded)
            {
                return;
            }

            if (_state == PlaybackState.Running)
            {
                _isRunningPause = true;

                _player.Dispatcher.Invoke(new Action(() =>
                {
                    _player.SetEditingMode(true);
                    _player.Pause();
                }));

                Refresh();
            }
        }

        /// <summary>
        /// Running playback is paused first, so the pause flag and editing mode apply before the
        /// synchronous stop.
        /// </summary>
        public void Stop()
        {
            if (!IsTimelineLoaded)
            {
                return;
            }

            if (_state == PlaybackState.Running)
            {
                Pause();
            }

            _player.Dispatcher.Invoke(new Action(() => { _player.Stop(); }));
        }

        public void Refresh()
        {
            if (!IsTimelineLoaded)
            {
                return;
            }

            _player.Dispatcher.BeginInvoke(new Action(() => { _player.SeekCurrent(); }));
        }

        /// <summary>
        /// PositionChanged with the requested frame is raised before any check, even when nothing
        /// is loaded, so listeners follow the request immediately.
        /// </summary>
        public void Seek(long position, bool async)
        {
            NotifyPlaybackEvent(this, new PlaybackEventArgs(PlaybackEvent.PositionChanged, position));

            if (!IsTimelineLoaded)
            {
                return;
            }

            // A seek during playback pauses it and marks a seek-triggered pause; a seek right
            // after Pause gets the same mark.
            if (_state == PlaybackState.Running)
            {
                Pause();
                _isRunningSeek = true;
            }

            if (_isRunningPause)
            {
                _isRunningSeek = true;
                _isRunningPause = false;
            }

            if (_timeline != null && _timeline.Duration > 0)
            {
                long duration = TimelineHelper.DurationToFrameCount(_timeline.Duration, _frameRate);

                // Clamps to the last frame: with a 300-frame timeline a seek to 450 becomes 299,
                // and the frame number is then converted to player duration units.
                if (position >= duration)
                {
                    position = duration - 1;
                }

                long lCurrent = TimelineHelper.FrameCountToDuration(position, _frameRate);

                _player.Dispatcher.BeginInvoke(new Action(() => { _player.Seek(lCurrent, async); }));

            }
        }


        /// <summary>
        /// Each player property below blocks on the player thread; GetProperty returns object, so
        /// results are cast back to their type.
        /// </summary>
        public bool HasVideo
        {
            get { return (bool)_player.Dispatcher.Invoke(new GetProperty(() => { return _player.HasVideo; })); }
        }

        /// <summary>
        /// Converts the cached duration-unit position to a frame number at the current rate, and
        /// returns 0 while no timeline is loaded.
        /// </summary>
        public long CurrentPosition
        {
            get
            {
                if (IsTimelineLoaded)
                {
                    return TimelineHelper.DurationToFrameCount(_currentPosition, _frameRate);
                }

                return 0;
            }
        }

        public long NaturalDuration { get { return (long)_player.Dispatcher.Invoke(new GetProperty(() => { return _player.Duration; })); } } 

        public int NaturalvideoHeight { get { return (int)_player.Dispatcher.Invoke(new GetProperty(() => { return _player.NaturalVideoHeight; })); } }

        public int NaturalvideoWidth { get { return (int)_player.Dispatcher.Invoke(new GetProperty(() => { return _player.NaturalVideoWidth; })); } }

        public double SpeedRatio 
        { 
            get { return (double)_player.Dispatcher.Invoke(new GetProperty(() => { return _player.SpeedRatio; })); }
            set { _player.Dispatcher.Invoke(new Action(() => { _player.SpeedRatio = value; })); } 
        }


        public double Volume 
        { 
            get { return (double)_player.Dispatcher.Invoke(new GetProperty(() => { return _player.Volume; })); } 
            set { _player.Dispatcher.Invoke(new Action(() => { _player.Volume = value; })); } 
        }

        public bool CanSeek { get { return (bool)_player.Dispatcher.Invoke(new GetProperty(() => { return _player.CanSeek; })); } }

        public bool IsTimelineLoaded 
        { 
            get { return _isTimelineLoaded; }
        }

        /// <summary>
        /// Reads and writes the player window handle without going through the player's dispatcher;
        /// returns IntPtr.Zero after Dispose.
        /// </summary>
        public IntPtr PreviewHWnd 
        { 
            get 
            {
                if (this._player != null)
                {
                    return this._player.PlayerHWnd;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
            set
            {
                if (this._player != null)
                {
                    this._player.PlayerHWnd = value;
                }
            }
        }


        /// <summary>
        /// Queued to the player thread and ignored after Dispose; RepaintVideo and
        /// DisplayModeChanged follow the same pattern.
        /// </summary>
        public void UpdateHWndPosition(int left, int top, int width, int height)
        {
            if (this._player != null)
            {
                this._player.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _player.UpdateHWndPosition(left, top, width, height);
                }));
            }
        }

        public void RepaintVideo(IntPtr hwnd, IntPtr hdc)
        {
            if (this._player != null)
            {
                this._player.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _player.RepaintVideo(hwnd, hdc);
                }));
            }
        }

        public void DisplayModeChanged()
        {
            if (this._player != null)
            {
                this._player.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _player.DisplayModeChanged();
                }));
            }
        }

        /// <summary>
        /// Returns the allocation reported by the memory control, or -1 when no control exists or
        /// the call throws.
        /// </summary>
        public static int SetRemainMemory(int mb)
        {
            try
            {
                var ctrl = TimelinePlayer.NeMemeoryControl;
                if (ctrl != null)
                {
                    int allocated = 0;
                    ctrl.SetRemainMemorySize(mb, out allocated);
                    return allocated;
                }
            }
            catch (Exception ex)
            {
                NVTrace.ExceptionOutput(ex);
            }

            return -1;
        }

        private delegate object GetProperty();


        #region IBackgroundRender implementation

        /// <summary>
        /// Background rendering needs it enabled in configuration, a player whose video pin
        /// supports INeBackgroundRendering, a loaded timeline, and no video group with a 16:9
        /// aspect ratio.
        /// </summary>
        private bool CanDoBR()
        {
            if (!EditingSolution.Configuration.BGRendering.IsEnabled)
            {
                return false;
            }

            if(_player == null ||
                _player._sourceFilter == null ||
                (_player._neeVideoPin as INeBackgroundRendering) == null)
            {
                return false;
            }

            if (!IsTimelineLoaded)
            {
                return false;
            }

            for (int i = 0; i < _timeline.GroupsCount; i++)
            {
                if (_timeline.GetGroup(i).Type == TLGroupType.TLG_VIDEO &&
                    _timeline.GetGroup(i).OutputFormat.VideoFormat.AspectRatio == TLAspectRatio.TLA_16x9)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the renderer once and subscribes to its state, then queues Start on the
        /// renderer's dispatcher. The player check is repeated there because the player may be
        /// released before the queued work runs.
        /// </summary>
        public void StartBR()
        {
            if (!CanDoBR())
            {
                return;
            }

            if (_bgRendering == null)
            {
                _bgRendering = BGRendering.CreateBGRendering();
                _bgRendering.StateChanged += BGRenderingStateChanged;
            }

            if (_bgRendering != null)
            {
                VMDResolution resolution = GetResolution();
                _bgRendering.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_player == null ||
                        _player._sourceFilter == null ||
                        (_player._neeVideoPin as INeBackgroundRendering) == null)
                    {
                        return;
                    }

                    _bgRendering.Start(_player._neeVideoPin as INeBackgroundRendering,
                        _timelineId,
                        _frameRate,
                        resolution);
                }));
            }
        }

        /// <summary>
        /// Returns early when the player lacks a background-rendering pin; otherwise queues Stop on
        /// the renderer's dispatcher without waiting.
        /// </summary>
        public void StopBR()
        {
            if (_player == null ||
                        _player._sourceFilter == null ||
                        (_player._neeVideoPin as INeBackgroundRendering) == null)
            {
                return;
            }

            if (_bgRendering != null)
            {
                _bgRendering.Dispatcher.BeginInvoke(new Action(() =>
                { _bgRendering.Stop(); }));
            }
        }

        /// <summary>
        /// Disabling disposes the renderer on the calling thread, but only while the player still
        /// exposes the pin. It then unsubscribes, shuts down the renderer's dispatcher and drops
        /// the instance, so the next StartBR creates a new one.
        /// </summary>
        public void EnableBR(bool isEnable)
        {
            if (isEnable)
            {
                StartBR();
            }
            else
            {
                if (this._bgRendering != null)
                {
                    if (this._player != null &&
                        this._player._sourceFilter != null &&
                        (this._player._neeVideoPin as INeBackgroundRendering) != null)
                    {
                        this._bgRendering.Dispose();
                    }

                    this._bgRendering.StateChanged -= BGRenderingStateChanged;
                    this._bgRendering.Dispatcher.InvokeShutdown();
                    this._bgRendering = null;
                }
            }
        }

        /// <summary>
        /// Passes the region to the renderer directly on the calling thread, not through the
        /// renderer's dispatcher.
        /// </summary>
        public void UpdateBRRegion(long start, long duration)
        {
            if (_player == null ||
                _player._sourceFilter == null ||
                (_player._neeVideoPin as INeBackgroundRendering) == null)
            {
                return;
            }

            if (_bgRendering != null)
            {
                _bgRendering.UpdateRegion(start, duration);
            }
        }
        #endregion
    }
}
