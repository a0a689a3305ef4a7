/*
 * Wraps a media player that lives on its own dispatcher thread and forwards every command from the
 * caller's thread to it. Calls that need a result or must finish first use the player dispatcher's
 * Invoke; the rest are queued with BeginInvoke, so they run in the order they were posted. Player
 * events come back through OnPlaybackEventChanged onto this object's dispatcher. That handler
 * drives the position timer and the play-range checks in NotifyPlaybackEvent before subscribers
 * see each event. The player is created lazily by OpenPlayer unless preloading is requested, and
 * one instance is reused for later loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using SelleVan.Assets.Interface;
using SelleVan.Preview.Interface;
using SelleVan.Utilities;
using SelleVan.Editing.Interface;
using RenderMode = SelleVan.Editing.Interface.RenderMode;

namespace SelleVan.Editing
{
    public class MediaFilePreview : DispatcherObject, IDisposable
    {
        #region Private members

        /// <summary>
        /// Created once by OpenPlayer and then reused; it is null before that and after Dispose,
        /// and most members silently do nothing while it is null.
        /// </summary>
        private MediaFilePlayer _player;
        private bool _disposed;
        /// <summary>
        /// Set by Load from its position argument and overwritten on each timer tick with the
        /// player's Position; MediaOpened seeks back to it.
        /// </summary>
        private long _currentPosition;
        /// <summary>
        /// Compared by the Load overloads to skip rebuilding the graph for the same path; Reset
        /// clears it so the next Load always rebuilds.
        /// </summary>
        private string _currentFilePath;
        /// <summary>
        /// Changed only by StateChanged events from the player, so it lags behind Play and Pause
        /// calls until the player reports back.
        /// </summary>
        private PlaybackState _state;
        private DispatcherTimer _positionChangedTimer;
        private double _frameRate = 29.97;
        /// <summary>
        /// Kept here so a handle assigned before the player exists is still handed to it when
        /// OpenPlayer runs.
        /// </summary>
        private nint _playerHWnd = IntPtr.Zero;
        /// <summary>
        /// Stored by SetWindowSize and pushed to the player only by UpdateWindowSize.
        /// </summary>
        private int outputWidth;
        private int outputHeight;
        private long totalDuration;
        /// <summary>
        /// A start or end bound of 0 turns that side of the play range off.
        /// </summary>
        private long startPosition;
        private long endPosition;

        private RenderMode _renderMode;
        #endregion

        #region Events

        public event EventHandler<PlaybackEventArgs> PlaybackEventChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// When isPreload is false, the player is built on the first Load call with a non-empty
        /// path. Sample mode is always replaced by D3DImage, so the player never receives Sample.
        /// </summary>
        public MediaFilePreview(bool isPreload, RenderMode renderMode = RenderMode.HWnd)
        {
			_renderMode = renderMode;
            if (_renderMode == RenderMode.Sample)
            {
                _renderMode = RenderMode.D3DImage;
            }

            if (isPreload)
            {
                OpenPlayer();
            }
        }

        private void OpenPlayer()
        {
            if (_player != null)
            {
                return;
            }

            // WindowStyle 0 gives the host window no style flags.
            var hWndParent = new HwndSource(new HwndSourceParameters("MediaFilePlayer")
            {
                WindowStyle = 0
            });
            _player = DirectShowPlayer.CreatePlayer<MediaFilePlayer>(true);
            _player.PlayerHWnd = _playerHWnd;
            _player.WinSource = hWndParent;  
            _player.RenderMode = _renderMode;

            // The handler is attached before the renderer is created, so events raised while it is
            // being created are also handled.
            _player.MediaEventHappened += OnPlaybackEventChanged;
            // Invoke blocks until the renderer exists on the player thread, so the graph-building
            // calls queued later by Load find it ready.
            _player.Dispatcher.Invoke(new Action(() => _player.CreateVMR9Render()));    
        }

        private void ClosePlayer()
        {

        }

        #endregion

        #region Destructor

        ~MediaFilePreview()
        {
            Dispose(false);
        }

        #endregion
        
        #region UI Events

        /// <summary>
        /// Runs every 10 ms while the state is Running. It blocks on the player thread to read
        /// Position, then reports it through NotifyPlaybackEvent so the range checks run.
        /// </summary>
        private void _positionChangedTimer_Tick(object sender, EventArgs e)
        {
            _currentPosition = (long) _player.Dispatcher.Invoke(new GetProperty(() => _player.Position));

            NotifyPlaybackEvent(this, new PlaybackEventArgs(PlaybackEvent.PositionChanged, _currentPosition));
        }

        private void NotifyPlaybackEvent(object sender, PlaybackEventArgs e)
        {
            // Queued on this object's dispatcher, so subscribers run after the current work item
            // and on the thread that owns this object.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Event == PlaybackEvent.PositionChanged && _state == PlaybackState.Running)
                    {
                        // Range example with startPosition 100 and endPosition 500: a reported
                        // position of 520 stops playback, a position of 40 jumps to 100, and 300
                        // passes unchanged. The checks run only for position events while Running.
                        var currentPosition = (long) e.Data;
                        //判断是否开始播放或者结束播放
                        if (endPosition > 0 && currentPosition >= endPosition)
                        {
                            Stop();
                        }
                        else if (startPosition > 0 && currentPosition < startPosition)
                        {
                            SetCurrentPosition(startPosition);
                        }
                    }
                    // Copying the delegate first means a handler removed on another thread cannot
                    // leave a null reference between the check and the call.
                    var evHandler = PlaybackEventChanged;
                    if (evHandler != null)
                    {
                        evHandler(sender, e);
                    }
                }));
        }

        protected void OnPlaybackEventChanged(object sender, PlaybackEventArgs e)
        {
            // Player events arrive from the player side and are moved onto this object's
            // dispatcher before any state or timer is touched. NotifyPlaybackEvent then queues
            // them once more before subscribers see them.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (e.Event == PlaybackEvent.MediaOpened)
                        {
                            // After a new file opens, the position requested by Load is applied
                            // again.
                            SetCurrentPosition(_currentPosition);
                        }
                        else if (e.Event == PlaybackEvent.StateChanged)
                        {
                            _state = (PlaybackState)e.Data;
                            if (_positionChangedTimer == null)
                            {
                                // The timer is created on first need inside this dispatcher
                                // callback, so it ticks on this object's thread.
                                _positionChangedTimer = new DispatcherTimer();
                                _positionChangedTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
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
                        else if (e.Event == PlaybackEvent.MediaEnded)
                        {
                            // The three calls are queued in order on the player thread: move to
                            // the end bound (0 when none is set), stop, then seek to frame 0.
                            SetCurrentPosition(endPosition);
                            Stop();

                            Seek(0, false);
                        }

                        NotifyPlaybackEvent(sender, e);
                    }
                    catch (Exception ex)
                    {
                        // A failure in one event is traced and swallowed so later events are still
                        // delivered; subscribers are not notified of that event.
                        NVTrace.ExceptionOutput(ex);
                    }
                }));
        }

        #endregion

        #region IDisposable Pattern

        /// <summary>
        /// Pause is synchronous, but Close is only queued, so the player may still be closing when
        /// this returns. Clearing the path forces the next Load to rebuild the graph even for the
        /// same file.
        /// </summary>
        public void Reset()
        {
            if (_state == PlaybackState.Running)
            {
                Pause();
            }

            if (_player != null)
                _player.Dispatcher.BeginInvoke(new Action(() => _player.Close()));

            _currentFilePath = string.Empty;
            _currentPosition = 0;
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the Dispose() path disposes the player on its own thread; the finalizer path skips
        /// that step and only drops references and stops the timer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_player != null)
                    {
                        _player.Dispatcher.Invoke(new Action(() => _player.Dispose()));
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
                    _positionChangedTimer = null;
                }
            }

            _disposed = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the graph synchronously with video and audio at speed 1.0. Unlike the other
        /// overloads, it does not apply the window size, pause, or seek. Calling it again with the
        /// same path does nothing.
        /// </summary>
        public void Load(string filePath, int aspectX, int aspectY)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                Reset();
                ClosePlayer();
                return;
            }

            if (_currentFilePath != filePath)
            {
                Reset();
                OpenPlayer();

                _player.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => _player.BuildFileGraph(filePath, AssetType.Video | AssetType.Audio, aspectX, aspectY, 1.0)));

                _currentFilePath = filePath;
            }
        }

        /// <summary>
        /// Graph building is queued, and the Seek at the end is queued after it, so the player
        /// opens the file before it seeks. With the same path, only the seek runs and the frameRate
        /// argument is ignored, because _frameRate changes only when the file changes.
        /// </summary>
        public void Load(string filePath, long position, double frameRate, AssetType assetType, int aspectX, int aspectY, double speedRatio)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                Reset();
                ClosePlayer();
                return;
            }

            if (_currentFilePath != filePath)
            {
                Reset();
                OpenPlayer();

                // The size stored by SetWindowSize must be set before this call for it to reach
                // the new player.
                UpdateWindowSize();

                _player.Dispatcher.BeginInvoke(new Action(() =>
                    
                    {
                        // Images go through BuildGraph, which takes no asset type or speed; every
                        // other type goes through BuildFileGraph.
                        if (assetType == AssetType.Image)
                        {
                            _player.BuildGraph(filePath, aspectX, aspectY);
                        }
                        else
                        {
                            _player.BuildFileGraph(filePath, assetType, aspectX, aspectY, speedRatio);
                        }
                        _player.Pause();
                    }));

                _currentFilePath = filePath;
                _frameRate = frameRate;
            }

            _currentPosition = TimelineHelper.FrameCountToDuration(position, _frameRate);
            Seek(position, true);
        }

        /// <summary>
        /// Same flow as the overload above, but the graph is always built as video only.
        /// </summary>
        public void Load(string filePath, long position, double frameRate, int aspectX, int aspectY, double speedRatio)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                Reset();
                ClosePlayer();
                return;
            }

            if (_currentFilePath != filePath)
            {
                Reset();
                OpenPlayer();

                UpdateWindowSize();

                _player.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _player.BuildFileGraph(filePath, AssetType.Video, aspectX, aspectY, speedRatio);
                        _player.Pause();
                    }));

                _currentFilePath = filePath;
                _frameRate = frameRate;
            }

            _currentPosition = TimelineHelper.FrameCountToDuration(position, _frameRate);
            Seek(position, true);
        }

        /// <summary>
        /// Only stores the size; it reaches the player the next time a file-changing Load calls
        /// UpdateWindowSize.
        /// </summary>
        public void SetWindowSize(int width, int height)
        {
            outputWidth = width;
            outputHeight = height;
        }

        private void UpdateWindowSize()
        {
            if (_player != null)
                _player.Dispatcher.Invoke(new Action(() => _player.SetWindowSize(outputWidth, outputHeight)));
        }

        public void Play()
        {
            if (_player != null)
                _player.Dispatcher.Invoke(new Action(() => _player.Play()));
        }

        public void Pause()
        {
            if (_player != null)
                _player.Dispatcher.Invoke(new Action(() => _player.Pause()));
        }

        public void Stop()
        {
            // Queued rather than blocking, so Stop can be called from event handling without
            // waiting on the player thread.
            if (_player != null)
                _player.Dispatcher.BeginInvoke(new Action(() => _player.Stop()));
        }

        public void Refresh()
        {
            if (_player != null)
                _player.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _player.SeekCurrent();
                    }));
        }

        public void Seek(long current, bool async)
        {
            if(_player != null)
            {
                // The frame count is turned into a duration with the current _frameRate on the
                // caller's thread before the seek is queued. For example, at the default 29.97
                // frames per second, the seek uses TimelineHelper's duration for that many frames.
                long lCurrent = TimelineHelper.FrameCountToDuration(current, _frameRate);
                _player.Dispatcher.BeginInvoke(new Action(() =>
                { 
                    _player.Seek(lCurrent, async); 
                }));
            }
        }

        /// <summary>
        /// 获取当前位置
        /// </summary>
        public long GetCurrentPosition()
        {
            return _currentPosition;
        }

        /// <summary>
        /// 设置当前位置
        /// </summary>
        public void SetCurrentPosition(long currentPosition)
        {
            if (_player != null)
            {
                _player.Dispatcher.BeginInvoke(new Action(() =>
                { 
                    // The value goes to the player unchanged, without a frame-to-duration
                    // conversion, so it is in the player's own position units, as used by the
                    // range checks.
                    _player.Seek(currentPosition, true); 
                }));
            }
        }

        /// <summary>
        /// 设置播放区间
        /// </summary>
        public bool SetPlayRange(long start, long end)
        {
            // If either bound is 0 or negative, the call always succeeds and negatives become 0.
            // For example, (−5, 300) stores 0 and 300, so only the end bound applies. With two
            // positive bounds, end must exceed start: (200, 100) and (100, 100) return false and
            // leave the old range in place.
            if (start <= 0 || end <=0)
            {
                startPosition = start > 0 ? start : 0;
                endPosition = end > 0 ? end : 0;
                return true;
            }

            if (end <= start)
            {
                return false;
            }

            startPosition = start;
            endPosition = end;

            return true;
        }

        public void SetMute(bool mute)
        {
            // Unmuting always sets 10000 rather than restoring any earlier volume.
            Volume = mute ? 0 : 10000;
        }

        public double GetCurrentPlaySpeed()
        {
            // Returns 1.0 when no player exists.
            return SpeedRatio;
        }

        public bool SetPlaySpeed(double ratio)
        {
            // Ignored while no player exists, yet true is still returned.
            SpeedRatio = ratio;
            return true;
        }

        public bool IsNoResize
        {
            get
            {
                return _player != null && _player.IsNoResize;
            }
            set
            {
                if (_player != null)
                {
                    _player.IsNoResize = value;
                }
            }
        }

        /// <summary>
        /// 当前播放时间帧数
        /// </summary>
        public long CurrentPosition
        {
            // _currentPosition is converted back to frames with the current _frameRate.
            get { return TimelineHelper.DurationToFrameCount(_currentPosition, _frameRate); }
        }

        /// <summary>
        /// 视频持续时间
        /// </summary>
        public long NaturalDuration
        {
            get
            {
                // Blocks the caller until the player thread returns the value; the same holds for
                // the natural size, Volume and CanSeek.
                return (long)_player.Dispatcher.Invoke(new GetProperty(() => _player.Duration));
            }
        }

        /// <summary>
        /// 视频原始高度
        /// </summary>
        public int NaturalvideoHeight
        {
            get
            {
                return (int)_player.Dispatcher.Invoke(new GetProperty(() => _player.NaturalVideoHeight));
            }
        }

        /// <summary>
        /// 视频原始宽度
        /// </summary>
        public int NaturalvideoWidth
        {
            get
            {
                return (int)_player.Dispatcher.Invoke(new GetProperty(() => _player.NaturalVideoWidth));
            }
        }

        /// <summary>
        /// 帧显示长度
        /// </summary>
        public long MediaDuration
        {
            get
            {
                // Without a player, the getter returns the last value passed to the setter.
                if (_player != null)
                {
                    return (long)_player.Dispatcher.Invoke(new GetProperty(() => _player.MediaDuration));
                }
                return totalDuration;
            }
            set
            {
                totalDuration = value;
                if (_player != null)
                {
                    _player.Dispatcher.Invoke(new Action(() =>  _player.MediaDuration = value));
                }
            }
        }

        /// <summary>
        /// 加速比
        /// </summary>
        public double SpeedRatio
        {
            get
            {
                if (_player != null)
                {
                    return (double)_player.Dispatcher.Invoke(new GetProperty(() => _player.SpeedRatio));
                }
                return 1.0;
            }
            set
            {
                if (_player != null)
                {
                    _player.Dispatcher.Invoke(new Action(() => _player.SpeedRatio = value));
                }
            }
        }

        public double Volume
        {
            get
            {
                return (double)_player.Dispatcher.Invoke(new GetProperty(() => _player.Volume));
            }
            set
            {
                if (_player != null)
                    _player.Dispatcher.Invoke(new Action(() => _player.Volume = value));
            }
        }

        /// <summary>
        /// Returns object so that Dispatcher.Invoke hands back the value, which callers cast to the
        /// property type.
        /// </summary>
        private delegate object GetProperty();

        public bool CanSeek
        {
            get
            {
                return (bool) _player.Dispatcher.Invoke(new GetProperty(() => _player.CanSeek));
            }
        }

        public nint PreviewHWnd
        {
            get
            {
                if (_player != null)
                {
                    return _player.PlayerHWnd;
                }
                return _playerHWnd;
            }
            set
            {
                if (_player != null)
                {
                    _player.PlayerHWnd = value;
                }
                _playerHWnd = value;
            }
        }

        public void UpdateOutputWindow(nint hWnd)
        {
            // The handle is stored synchronously through PreviewHWnd, and the window update is
            // then queued on the player thread.
            PreviewHWnd = hWnd;

            if (_player != null)
            {
                _player.Dispatcher.BeginInvoke(new Action(() => _player.UpdateOutputWindow(hWnd)));
            }
        }

        public void UpdateHWndPosition(int left, int top, int width, int height)
        {
            if (_player != null)
            { 
                // Queued, so the new bounds take effect only after the player thread processes
                // work posted earlier.
                _player.Dispatcher.BeginInvoke(new Action(() => _player.UpdateHWndPosition(left, top, width, height)));
            }
        }

        public void RepaintVideo(nint hwnd, nint hdc)
        {
            if (_player != null)
            {
                _player.Dispatcher.BeginInvoke(new Action(() => _player.RepaintVideo(hwnd, hdc)));
            }
        }

        public void DisplayModeChanged()
        {
            if (_player != null)
            {
                _player.Dispatcher.BeginInvoke(new Action(() => _player.DisplayModeChanged()));
            }
        }
        #endregion
    }
}
