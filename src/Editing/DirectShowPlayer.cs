/*
 * Drives a DirectShow filter graph for preview playback from a WPF dispatcher thread. A subclass
 * builds _graph and then calls SetupFilterGraph, which caches the graph's audio, control, event
 * and seeking interfaces and points graph notifications at the HwndSource set through WinSource.
 * WndProcHook drains those notifications and replays them on the dispatcher through OnMediaEvent,
 * which raises MediaEventHappened. Seeks go through SetPositionAsync, which lets one seek run at a
 * time and stacks later requests; SeekLastPending then applies only the newest and drops the rest.
 * That release is driven by a 100 ms timer in HWnd mode, or by each frame the VMR9 custom
 * allocator presents in D3DImage mode. Most members call VerifyAccess, so they must be used on the
 * thread that owns the player's dispatcher, which CreatePlayer chooses.
 */
namespace SelleVan.Editing
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Windows;
    using System.Runtime.InteropServices;
    using SelleVan.Editing.Interop;
    using SelleVan.Utilities;
    using SelleVan.Editing.Interface;
    using SelleVan.Preview.Interface;
    using RenderMode = SelleVan.Editing.Interface.RenderMode;

    /// <summary>
    /// Derives from DispatcherObject, so each instance is bound to the dispatcher of the thread
    /// that created it and checks that thread on most calls.
    /// </summary>
    internal abstract class DirectShowPlayer : DispatcherObject, IDisposable
    {
        protected static string AUDIORENDERNAME = "Editing Audio Render";
        /// <summary>
        /// HWnd-mode methods find the video renderer in the graph by this exact name through
        /// FindFilterByName, so the renderer must be added to the graph under it; when the lookup
        /// fails they return without doing anything.
        /// </summary>
        protected static string VIDEORENDERNAME = "Ediiting Video Render";

        protected static string NEESOURCEFILTERNAME = "Editing NEE Source Filter";
        protected static string NECOLORCONVERTFILTERNAME = "Editing NeColorConvert Filter";
        protected static string NERESIZEFILTERNAME = "Editing NEResize Filter";
        protected static string NEMEDIASOURCEFILTERNAME = "Editing NeMediaSource Filter";
        protected static string NEFILESOURCEFILTERNAME = "Edting NeFileSource Filter";

        private delegate object GetPlayer();

        #region SeekItem
        /// <summary>
        /// Arguments for one IMediaSeeking.SetPositions call, kept so a seek can be stacked and
        /// issued later. Current and Stop are in the graph's time format, which SetupFilterGraph
        /// sets to media time; Seek always passes Stop as -1 with NoPositioning, so the stop
        /// position stays as it is.
        /// </summary>
        protected class SeekItem
        {
            public SeekItem(long current, AMSeekingSeekingFlags currFlags, long stop, AMSeekingSeekingFlags stopFlags)
            {
                this.Current = current;
                this.CurrentFlags = currFlags;
                this.Stop = stop;
                this.StopFlags = stopFlags;
            }

            public long Current { get; set; }

            public AMSeekingSeekingFlags CurrentFlags { get; set; }

            public long Stop { get; set; }

            public AMSeekingSeekingFlags StopFlags { get; set; }
        }
        #endregion

        #region IMediaPlayer events
        /// <summary>
        /// Single outlet for all playback notifications; each Notify method builds a
        /// PlaybackEventArgs of its own PlaybackEvent kind and raises it synchronously on the
        /// calling thread.
        /// </summary>
        public event EventHandler<PlaybackEventArgs> MediaEventHappened;
        #endregion


        /// <summary>
        /// One second in media-time units of 100 nanoseconds, the format SetMediaSeekingInterface
        /// selects; for example 2.5 s is 25,000,000 units.
        /// </summary>
        protected const long DSHOW_ONE_SECOND_UNIT = 10000000;

        /// <summary>
        /// IBasicAudio volume is in hundredths of a decibel, from -10000 for silence up to 0 for
        /// full volume; the Volume property maps this range linearly onto [0,1].
        /// </summary>
        private const int DSHOW_VOLUME_SILENCE = -10000;
        private const int DSHOW_VOLUME_MAX = 0;
        /// <summary>
        /// IBasicAudio balance runs from -10000 (left only) to 10000 (right only); the Balance
        /// property divides by this to expose [-1,1].
        /// </summary>
        private const int DSHOW_BALACE_MAX_ABS = 10000;

        #region WndProc codes
        //************************************************************************************
        // WndProc codes
        //************************************************************************************
        
        private const int WM_GRAPH_NOTIFY = 0x0400 + 13;


        #endregion

        #region Imports
        //************************************************************************************
        // Imports
        //************************************************************************************

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool GetWindowRect(IntPtr hwnd, [Out] DsRect rect);
        #endregion

        #region Initialization
        //************************************************************************************
        // Initialization
        //************************************************************************************
        static int GRAPH_INSTANCES;

        /// <summary>
        /// Passed as the user id when the VMR9 is advised of the custom allocator in
        /// CreateVideoMixingRenderer9; readonly, so every allocator of this player is advised with
        /// the same value.
        /// </summary>
        private readonly IntPtr _userId = new IntPtr(-559038737); // DEADBEEF
        /// <summary>
        /// Seek requests that arrived while an earlier seek was still running. It is a stack so Pop
        /// returns the newest request; SeekLastPending applies that one and discards the others. 64
        /// is only the starting capacity, not a limit.
        /// </summary>
        private Stack<SeekItem> _pendingSeeks = new Stack<SeekItem>(64);

        /// <summary>
        /// Handed to every VMR9 custom allocator this player creates and to listeners with
        /// MediaOpened, so both sides work with the same instance.
        /// </summary>
        private PresentHelper _presentHelper = new PresentHelper(1);

        /// <summary>
        /// Selects the VMR9 interfaces when true and the older VMR interfaces when false, both in
        /// CreateVideoMixingRenderer and in every HWnd-mode renderer call; it has to match the
        /// renderer actually placed in the graph, because those calls cast with as and then use the
        /// result directly.
        /// </summary>
        protected bool _isVmr9 = true;

        public DirectShowPlayer()
        {
        }

        ~DirectShowPlayer()
        {
            this.Dispose(false);
        }
        #endregion

        #region Low level Events handling
        //************************************************************************************
        // Low level Events handling
        //************************************************************************************

        private void SeekTimer_Tick(object sender, EventArgs e)
        {
            // In HWnd mode SeekLastPending stops this timer, so it fires once per burst of seeks
            // and applies only the newest stacked one; the async argument is not used on that
            // path.
            SeekLastPending(true); // async
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Set only on the disposing path, after resources are freed, so a second Dispose returns
        /// early.
        /// </summary>
        private bool _disposed;

        public virtual void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops and releases the graph and the allocator through FreeResources, then unhooks from
        /// the window so no more graph notifications reach this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                this.FreeResources();
                this.RemoveWndProcHook();

                _disposed = true;
            }
        }
        #endregion

        #region Event notification
        //************************************************************************************
        // Event notification
        //************************************************************************************
        protected virtual void OnMediaEvent(EventCode code, int param1, int param2)
        {
            // Runs on the dispatcher thread, queued by WndProcHook; both params arrive already
            // narrowed to int.
            switch (code)
            {
                // In D3DImage mode the flush below is queued again on the dispatcher, so it runs
                // after the MediaEnded handlers have returned; in HWnd mode it runs right away.
                case EventCode.Complete:
                    // message clip playback finished
                    this.NotifyMediaEnded();

                    // move to last position in case there are too many pending positions
                    SeekLastPending(true);
                    break;

                // For ErrorAbort, param1 carries the failing HRESULT; only E_OUTOFMEMORY becomes a
                // notification, raised with needUndoAction false, and other abort codes are
                // ignored here.
                case EventCode.ErrorAbort:
                    // E_OUTOFMEMORY
                    if (param1 == unchecked((int)0x8007000E))
                    {
                        this.NotifyOutOfMemory(false);
                    }
                    break;

                // UserAbort and Paused are accepted without action; the method is virtual, so a
                // subclass can add handling for them.
                case EventCode.UserAbort:
                    // There was a User cancellation
                    break;

                case EventCode.Paused:
                    break;
            }
        }
        #endregion

        #region Window/rendering
        //************************************************************************************
        // Window/rendering
        //************************************************************************************
        public virtual RenderMode RenderMode
        {
            get { return renderMode; }
            set { renderMode = value; }
        }

        /// <summary>
        /// Starts from the application's preview configuration; it picks between the window-based
        /// path (HWnd) and the frame-presentation path (D3DImage) in the seek and renderer methods.
        /// </summary>
        private RenderMode renderMode = EditingSolution.Configuration.Preview.RenderMode;

        /// <summary>
        /// Window whose message loop receives WM_GRAPH_NOTIFY and whose handle the VMR9 custom
        /// allocator is created with; it must be set through WinSource before SetupFilterGraph or
        /// CreateVideoMixingRenderer9, since both read _hwnd.Handle.
        /// </summary>
        private HwndSource _hwnd;

        /// <summary>
        /// Detaches the graph's notification first, so the graph stops posting to the window before
        /// the hook goes away. RemoveHook works with a new delegate because delegates to the same
        /// method on the same instance compare equal.
        /// </summary>
        private void RemoveWndProcHook()
        {
            // remove event notification reporter
            this.UnsetMediaEventExNotifyWindow();

            if (_hwnd == null) return;

            _hwnd.RemoveHook(new HwndSourceHook(WndProcHook));
        }

        private void AddWndProcHook()
        {
            if (_hwnd == null) return;

            _hwnd.AddHook(new HwndSourceHook(WndProcHook));
        }

        /// <summary>
        /// Runs on the window's thread. It only reacts to WM_GRAPH_NOTIFY whose lParam equals this
        /// player's GraphInstanceId, so several players can share one window; handled stays false,
        /// so other hooks still see every message.
        /// </summary>
        private IntPtr WndProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_GRAPH_NOTIFY) return IntPtr.Zero;                
            if (lParam != (IntPtr)this.GraphInstanceId) return IntPtr.Zero;
            if (_mediaEvent == null) return IntPtr.Zero;

            IntPtr param1, param2;
            var code = EventCode.Complete;

            // GetEvent with a zero timeout returns 0 while events are queued, so one message
            // drains every queued event without waiting.
            while (_mediaEvent.GetEvent(out code, out param1, out param2, 0) == 0)
            {
                // Copied into locals declared inside the loop because code, param1 and param2 are
                // reused by later iterations and freed right after; the delegate must capture this
                // iteration's values.
                EventCode c = code;
                long p1 = param1.ToInt64();
                long p2 = param2.ToInt64();
                // Invoke async, to make sure clip ended event is after any possible pending SeekItem
                this.Dispatcher.BeginInvoke(
                    new System.Action(
                    delegate()
                    {
                        this.OnMediaEvent(c, (int)p1, (int)p2);
                    }));

                // Each GetEvent is paired with FreeEventParams; the queued callback only uses the
                // copies made above.
                _mediaEvent.FreeEventParams(code, param1, param2);
            }

            return IntPtr.Zero;
        }

        private void UnsetMediaEventExNotifyWindow()
        {
            if (_mediaEvent == null) return;

            // A zero window handle stops the graph from posting WM_GRAPH_NOTIFY messages.
            _mediaEvent.SetNotifyWindow(IntPtr.Zero, WM_GRAPH_NOTIFY, (IntPtr)this.GraphInstanceId);
        }

        public virtual HwndSource WinSource
        {
            get { return _hwnd; }
            set
            {
                // Moves the hook from the old window to the new one. RemoveWndProcHook also clears
                // the graph's notify window and only SetupFilterGraph sets it again, so an already
                // set-up graph sends no further notifications to the new window until
                // SetupFilterGraph runs again.
                this.RemoveWndProcHook();

                _hwnd = value;

                this.AddWndProcHook();
            }
        }
        #endregion

        #region DirectShow
        //************************************************************************************
        // DirectShow
        //************************************************************************************        
        private int? _graphInstanceId;

        /// <summary>
        /// Assigned lazily on first use and then kept; Interlocked.Increment keeps ids unique
        /// across players living on different dispatcher threads, and the first player to ask gets
        /// 1. The id tags this player's messages in SetNotifyWindow and is matched in WndProcHook.
        /// </summary>
        protected virtual int GraphInstanceId
        {
            get
            {
                if (_graphInstanceId.HasValue)
                {
                    return _graphInstanceId.Value;
                }

                _graphInstanceId = Interlocked.Increment(ref GRAPH_INSTANCES);
                return _graphInstanceId.Value;
            }
        }

        /// <summary>
        /// Built by a subclass; the interface fields below are COM casts of this same object and
        /// are cleared together with it in ResetLocalGraphResources.
        /// </summary>
        protected IFilterGraph _graph;

        /// <summary>
        /// Call after _graph is built and WinSource is set. Video dimensions go first, so a graph
        /// without IBasicVideo also drops any custom allocator; SetMediaEventExInterface needs the
        /// graph to expose IMediaEventEx and reads _hwnd.Handle.
        /// </summary>
        public virtual void SetupFilterGraph()
        {
            this.SetVideoDimensions(_graph as IBasicVideo);
            this.SetBasicAudioInterface(_graph as IBasicAudio);
            this.SetMediaControlInterface(_graph as IMediaControl);
            this.SetMediaEventExInterface(_graph as IMediaEventEx);
            this.SetMediaSeekingInterface(_graph as IMediaSeeking);
        }

        private IMediaSeeking _mediaSeeking;
        private void SetMediaSeekingInterface(IMediaSeeking mediaSeeking)
        {
            _mediaSeeking = mediaSeeking;

            if (mediaSeeking == null)
            {
                _duration = 0;
                return;
            }

            // MediaTime makes every position a count of 100-ns units (see DSHOW_ONE_SECOND_UNIT);
            // Duration, Position and Seek all work in these units.
            Guid format = TimeFormat.MediaTime;
            mediaSeeking.SetTimeFormat(format);
            long l;
            mediaSeeking.GetDuration(out l);

            // Cached at setup; the Duration property asks the graph on every call instead of
            // reading this field.
            _duration = l;
        }

        private IMediaEventEx _mediaEvent;
        private void SetMediaEventExInterface(IMediaEventEx mediaEventEx)
        {
            _mediaEvent = mediaEventEx;

            // From now on the graph posts WM_GRAPH_NOTIFY with this player's id as lParam whenever
            // events are queued, and WndProcHook drains them.
            _mediaEvent.SetNotifyWindow(_hwnd.Handle, WM_GRAPH_NOTIFY, (IntPtr)this.GraphInstanceId);
        }

        private IMediaControl _mediaControl;
        private void SetMediaControlInterface(IMediaControl mediaControl)
        {
            _mediaControl = mediaControl;
        }
        
        /// <summary>
        /// Attaches the windowless renderer to PlayerHWnd and sizes the video to fill it. Acts only
        /// in HWnd mode with a window, a graph and a renderer named VIDEORENDERNAME, otherwise it
        /// returns silently; letterbox mode keeps the aspect ratio and fills the spare area with
        /// borders.
        /// </summary>
        public void SetVideoWindow(IVideoWindow videoWindow)
        {
            if (RenderMode != RenderMode.HWnd)
            {
                return;
            }
            if (PlayerHWnd == IntPtr.Zero || _graph==null)
            {
                return;
            }
            IBaseFilter vmrBaseFilter;
            var result = _graph.FindFilterByName(VIDEORENDERNAME, out vmrBaseFilter);
            if (result != 0 || vmrBaseFilter == null)
            {
                return;
            }            
            if (!_isVmr9)
            {
                var vmrWindow = vmrBaseFilter as IVMRWindowlessControl;

                vmrWindow.SetVideoClippingWindow(PlayerHWnd);

                var aspect = vmrBaseFilter as IVMRAspectRatioControl;
                if (aspect != null)
                {
                    aspect.SetAspectRatioMode(VMRAspectRatioMode.LetterBox);
                }

                var rect = new DsRect();
                GetWindowRect(PlayerHWnd, rect);

                // GetWindowRect returns screen coordinates, so only the size is used and the video
                // is placed at the window's origin; a window at (100,50)-(740,410) gives
                // UpdateHWndPosition(0, 0, 640, 360).
                this.UpdateHWndPosition(0, 0, rect.right - rect.left, rect.bottom - rect.top);
            }
            else
            {
                // Same steps as the branch above, through the VMR9 interfaces.
                var imp = vmrBaseFilter as IVMRWindowlessControl9;
                imp.SetVideoClippingWindow(PlayerHWnd);

                var aspect = vmrBaseFilter as IVMRAspectRatioControl9;
                if (aspect != null)
                {
                    aspect.SetAspectRatioMode(VMR9AspectRatioMode.LetterBox);
                }

                var rect = new DsRect();
                GetWindowRect(PlayerHWnd, rect);

                this.UpdateHWndPosition(0, 0, rect.right - rect.left, rect.bottom - rect.top);
            }
        }

        public virtual IntPtr PlayerHWnd { get; set; }
        /// <summary>
        /// Same steps as SetVideoWindow, but first records hWnd; in HWnd mode the handle is kept
        /// even when there is no graph yet, so a later SetVideoWindow can attach to it.
        /// </summary>
        public void UpdateOutputWindow(IntPtr hWnd)
        {
            if (RenderMode != RenderMode.HWnd)
            {
                return;
            }
            PlayerHWnd = hWnd;
            if (_graph == null || PlayerHWnd == IntPtr.Zero)
            {
                return;
            }
            IBaseFilter vmrBaseFilter;
            var result = _graph.FindFilterByName(VIDEORENDERNAME, out vmrBaseFilter);
            if (result != 0 || vmrBaseFilter == null)
            {
                return;
            }
            if (!_isVmr9)
            {
                var vmrWindow = vmrBaseFilter as IVMRWindowlessControl;

                vmrWindow.SetVideoClippingWindow(PlayerHWnd);

                var aspect = vmrBaseFilter as IVMRAspectRatioControl;
                if (aspect != null)
                {
                    aspect.SetAspectRatioMode(VMRAspectRatioMode.LetterBox);
                }

                var rect = new DsRect();
                GetWindowRect(PlayerHWnd, rect);

                this.UpdateHWndPosition(0, 0, rect.right - rect.left, rect.bottom - rect.top);
            }
            else
            {
                var imp = vmrBaseFilter as IVMRWindowlessControl9;
                imp.SetVideoClippingWindow(PlayerHWnd);

                var aspect = vmrBaseFilter as IVMRAspectRatioControl9;
                if (aspect != null)
                {
                    aspect.SetAspectRatioMode(VMR9AspectRatioMode.LetterBox);
                }

                var rect = new DsRect();
                GetWindowRect(PlayerHWnd, rect);

                this.UpdateHWndPosition(0, 0, rect.right - rect.left, rect.bottom - rect.top);
            }
        }

        private bool _HasVideo;
        public virtual bool HasVideo
        {
            get
            {
                // VerifyAccess throws when called from any thread other than the one that owns
                // this object's dispatcher; the properties below follow the same rule.
                this.VerifyAccess();
                return _HasVideo;
            }
            protected set
            {
                this.VerifyAccess();
                _HasVideo = value;
            }
        }

        private int _NaturalVideoWidth;
        public virtual int NaturalVideoWidth
        {
            get
            {
                this.VerifyAccess();
                return _NaturalVideoWidth;
            }
            protected set
            {
                this.VerifyAccess();
                _NaturalVideoWidth = value;
            }
        }

        private int _NaturalVideoHeight;
        public virtual int NaturalVideoHeight
        {
            get
            {
                this.VerifyAccess();
                return _NaturalVideoHeight;
            }
            protected set
            {
                this.VerifyAccess();
                _NaturalVideoHeight = value;
            }
        }

        /// <summary>
        /// Reads the natural frame size from the graph. A graph without IBasicVideo is treated as
        /// audio only: size 0x0, HasVideo false, and any custom allocator is released because no
        /// frames will be presented.
        /// </summary>
        private void SetVideoDimensions(IBasicVideo basicVideo)
        {
            if (basicVideo == null)
            {
                NaturalVideoHeight = 0;
                NaturalVideoWidth = 0;
                HasVideo = false;
                this.FreeCustomAllocator();
                return;
            }

            int width;
            basicVideo.get_VideoWidth(out width);

            int height;
            basicVideo.get_VideoHeight(out height);

            NaturalVideoWidth = width;
            NaturalVideoHeight = height;
            HasVideo = true;
        }
        #endregion

        #region Audio properties
        //************************************************************************************
        // Audio properties [0,1]
        //************************************************************************************

        public virtual double Volume
        {
            // Maps hundredths of a decibel linearly onto [0,1]: -10000 gives 0, -2500 gives 0.75
            // and 0 gives 1. Returns 0 when the graph has no audio interface.
            get
            {
                this.VerifyAccess();
                if (_basicAudio == null) return 0;

                int db;
                _basicAudio.get_Volume(out db);

                db -= DSHOW_VOLUME_SILENCE; // normalize
                return db / 10000.0;
            }
            set
            {
                this.VerifyAccess();
                if (_basicAudio == null) return;
                
                // At or below 0 means silence and at or above 1 full volume; in between the
                // inverse mapping is used, e.g. 0.75 gives (1 - 0.75) * -10000 = -2500, which the
                // getter reads back as 0.75. Without audio the value is ignored.
                if (value <= 0.0)
                {
                    _basicAudio.put_Volume(DSHOW_VOLUME_SILENCE);
                }
                else if (value >= 1.0)
                {
                    _basicAudio.put_Volume(DSHOW_VOLUME_MAX);
                }
                else
                {
                    int db = (int)((1.0 - value) * (-10000.0));
                    _basicAudio.put_Volume(db);
                }
            }
        }

        private IBasicAudio _basicAudio;
        protected virtual void SetBasicAudioInterface(IBasicAudio basicAudio)
        {
            _basicAudio = basicAudio;
        }
        #endregion

        #region Media properties
        private long _duration;
        /// <summary>
        /// Only stored and returned by MediaDuration; nothing in this class fills it from the
        /// graph.
        /// </summary>
        private long mediaDuration;

        //************************************************************************************
        // Media properties
        //************************************************************************************
        public virtual long Duration
        {
            // Asked from the graph on every call, in 100-ns units; 0 when there is no seeking
            // interface. Seek clamps its target against this value.
            get
            {
                this.VerifyAccess();
                long duration = 0;

                if (_mediaSeeking != null)
                    _mediaSeeking.GetDuration(out duration);

                return duration;
            }
        }

        public virtual long Position
        {
            // Read live from the graph in 100-ns units, 0 without a seeking interface; the default
            // GetPosition uses it to stamp presented frames.
            get
            {
                this.VerifyAccess();
                long position = 0;

                if (_mediaSeeking != null)
                    _mediaSeeking.GetCurrentPosition(out position);

                return position;
            }
        }

        public virtual long MediaDuration
        {
            get
            {
                this.VerifyAccess();
                return mediaDuration;
            }
            set
            {
                this.VerifyAccess();
                mediaDuration = value;
            }
        }

        /// <summary>
        /// Playback rate as a factor of normal speed, 1.0 when there is no seeking interface;
        /// without one the setter does nothing.
        /// </summary>
        public virtual double SpeedRatio
        {
            get
            {
                this.VerifyAccess();
                double rate = 1.0;

                if (_mediaSeeking != null)
                    _mediaSeeking.GetRate(out rate);

                return rate;
            }
            set
            {
                this.VerifyAccess();
                if (_mediaSeeking != null)
                    _mediaSeeking.SetRate(value);
            }
        }

        /// <summary>
        /// Exposes balance as [-1,1]: 0.5 becomes 5000, favouring the right channel, and 5000 reads
        /// back as 0.5. The setter truncates toward zero and leaves the range check to the audio
        /// renderer.
        /// </summary>
        public virtual double Balance
        {
            get
            {
                this.VerifyAccess();
                if (_basicAudio == null) return 0;

                int i;
                _basicAudio.get_Balance(out i);
                return i / (double)DSHOW_BALACE_MAX_ABS;
            }
            set
            {
                this.VerifyAccess();
                if (_basicAudio == null) return;
                int val = (int)(value * DSHOW_BALACE_MAX_ABS);
                _basicAudio.put_Balance(val);
            }
        }

        /// <summary>
        /// True only when the graph reports the CanSeekAbsolute capability; other capability bits
        /// do not count.
        /// </summary>
        public virtual bool CanSeek
        {
            get
            {
                this.VerifyAccess();

                if (_mediaSeeking != null)
                {
                    AMSeekingSeekingCapabilities caps;
                    _mediaSeeking.GetCapabilities(out caps);
                    if ((caps & AMSeekingSeekingCapabilities.CanSeekAbsolute) != 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion

        #region Custom checking

        /// <summary>
        /// Asks the graph for its state, waiting at most 2 ms; reports Stopped when there is no
        /// control interface.
        /// </summary>
        internal virtual FilterState FilterState
        {
            get
            {
                FilterState filterState = FilterState.Stopped;
                if (_mediaControl != null)
                {
                    _mediaControl.GetState(2, out filterState);
                }
                return filterState;
            }
        }
        #endregion

        #region Custom Allocator
        //************************************************************************************
        // Custom Allocator
        //************************************************************************************

        private VMR9CustomAllocator _customAllocator;
        /// <summary>
        /// Keeps at most one allocator: the previous one is unsubscribed and disposed first, and a
        /// null argument just leaves none. Each frame the new allocator presents then arrives in
        /// InvokePresentImage.
        /// </summary>
        protected virtual void RegisterCustomAllocator(VMR9CustomAllocator allocator)
        {
            // clear the previous allocator
            this.FreeCustomAllocator();

            if (allocator == null) return;

            _customAllocator = allocator;
            _customAllocator.OnPresentImage += new EventHandler<PresentImageArgs>(InvokePresentImage);
        }

        /// <summary>
        /// Called for every frame the allocator presents. It stamps the frame with a position,
        /// raises ImageUpdated, then queues release of the newest stacked seek; in D3DImage mode
        /// this is what moves stacked seeks forward, one per presented frame.
        /// </summary>
        protected virtual void InvokePresentImage(object sender, PresentImageArgs args)
        {
            args.Position = GetPosition(args.Pts);

            this.NotifyImageUpdated(args);

            // present next image
            SeekLastPending(true);
        }

        /// <summary>
        /// The default ignores the presentation time and reads the graph position; a subclass can
        /// override it to map pts itself.
        /// </summary>
        protected virtual long GetPosition(long pts)
        {
            return this.Position;
        }

        protected virtual void FreeCustomAllocator()
        {
            if (_customAllocator == null) return;

            // Unsubscribing with a new delegate works because it equals the one added in
            // RegisterCustomAllocator.
            _customAllocator.OnPresentImage -= new EventHandler<PresentImageArgs>(InvokePresentImage);

            _customAllocator.Dispose();
            _customAllocator = null;
        }
        #endregion

        #region Close
        //************************************************************************************
        // Close
        //************************************************************************************

        protected void ResetLocalGraphResources()
        {
            // The cached interfaces are dropped before the graph itself is released. MediaClosed
            // is raised only when a graph was present, so repeated calls notify once.
            _basicAudio = null;
            _mediaControl = null;
            _mediaEvent = null;
            _mediaSeeking = null;

            if (_graph != null)
            {
                if (Marshal.IsComObject(_graph)) Marshal.ReleaseComObject(_graph);
                _graph = null;

                // Notify so the Source can unhook its local event handlers
                NotifyMediaClosed();
            }
        }

        /// <summary>
        /// Synchronized locks this instance, so teardown from Dispose, Close or the finalizer
        /// cannot overlap. The graph is stopped before it is released, and the allocator is freed
        /// last.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected virtual void FreeResources()
        {
            this.StopInternal();

            this.ResetLocalGraphResources();
            
            this.FreeCustomAllocator();
        }
        #endregion


        #region IMediaPlayer Interface
        //************************************************************************************
        // IMediaPlayer Interface
        //************************************************************************************

        public virtual IBaseFilter CreateVideoMixingRenderer9()
        {
            // Builds a VMR9 in renderless mode, where a custom allocator owns the surfaces and
            // presents the frames; this is the D3DImage path. WinSource must be set, since the
            // allocator is created with _hwnd.Handle, and every failing step throws.
            IBaseFilter rendererFilter = new VideoMixingRenderer9() as IBaseFilter;

            // Set the rendering mode.  
            var config = rendererFilter as IVMRFilterConfig9;
            if (config == null) throw new Exception("Could not query filter configuration.");

            int hr = config.SetRenderingMode(VMR9Mode.Renderless);
            DsError.ThrowExceptionForHR(hr);

            // Set VMR9 to a single-stream, default behavior
            hr = config.SetNumberOfStreams(1);
            DsError.ThrowExceptionForHR(hr);

            // Query the ISurfaceAllocatorNotify interface
            var notify = rendererFilter as IVMRSurfaceAllocatorNotify9;
            if (notify == null) throw new Exception("Could not query the VMR surface allocator.");

            VMR9CustomAllocator allocator = new VMR9CustomAllocator(_hwnd.Handle);
            allocator.PresentHelper = _presentHelper;

            // The advise goes both ways: the renderer learns the allocator under _userId, and the
            // allocator keeps the notify interface to call back into the renderer; both must
            // succeed before the allocator is registered.
            hr = notify.AdviseSurfaceAllocator(_userId, allocator);
            DsError.ThrowExceptionForHR(hr);

            hr = allocator.AdviseNotify(notify);
            DsError.ThrowExceptionForHR(hr);
            
            // Registering subscribes InvokePresentImage to the allocator and replaces any earlier
            // allocator.
            RegisterCustomAllocator(allocator);
            return rendererFilter;
        }

        /// <summary>
        /// Builds the renderer for the HWnd path in windowless mode, the older VMR or VMR9 as
        /// _isVmr9 selects, with one input stream. The HWnd-mode methods can only find it once it
        /// has been added to the graph as VIDEORENDERNAME.
        /// </summary>
        public virtual IBaseFilter CreateVideoMixingRenderer()
        {
            IBaseFilter videoRenderer;
            if (!_isVmr9)
            {
                videoRenderer = (IBaseFilter)new VideoMixingRenderer();
                var filteConfig = (IVMRFilterConfig)videoRenderer;
                filteConfig.SetRenderingMode(VMRMode.Windowless);
                filteConfig.SetNumberOfStreams(1);

                return videoRenderer;
            }

            videoRenderer = (IBaseFilter)new VideoMixingRenderer9();
            var filteConfigV9 = (IVMRFilterConfig9)videoRenderer;
            filteConfigV9.SetRenderingMode(VMR9Mode.Windowless);
            filteConfigV9.SetNumberOfStreams(1);

            return videoRenderer;
        }

        public virtual void Play()
        {
            this.VerifyAccess();
            // Balance and Volume are read from the renderer and written back through their setters
            // before the graph runs.
            if (_basicAudio != null)
            {
                this.Balance = Balance;
                this.Volume = Volume;
            }

            if (_mediaControl != null)
            {
                // The newest stacked seek is applied synchronously before Run, so playback starts
                // from the last requested position rather than an older one still in flight.
                this.SeekLastPending(false);
                _mediaControl.Run();

                // StateChanged is raised right after Run returns, without waiting for the graph to
                // report Running; nothing is raised when there is no control interface.
                this.NotifyStateChanged(PlaybackState.Running);
            }
        }

        public virtual void Stop()
        {
            this.VerifyAccess();
            
            // StopInternal blocks until the graph reports Stopped, so listeners only see Stopped
            // once the graph is stopped.
            this.StopInternal();

            this.NotifyStateChanged(PlaybackState.Stopped);
        }
        #endregion

        #region Seek methods
        //************************************************************************************
        // Seek methods
        //************************************************************************************

        public virtual void Seek(long position, bool async)
        {
            // Clamps to [0, Duration]: for 120 s of media (1,200,000,000 units), -5 becomes 0 and
            // 1,300,000,000 becomes 1,200,000,000; without a seeking interface Duration is 0, so
            // every target becomes 0. async goes through the merging logic, otherwise the seek is
            // issued at once and stacked seeks are discarded.
            if (position < 0) position = 0;
            if (position > this.Duration) position = this.Duration;

            // clear pending seeks and set current position
            if(async)
                this.SetPositionAsync(new SeekItem(position, AMSeekingSeekingFlags.AbsolutePositioning, -1, AMSeekingSeekingFlags.NoPositioning));
            else
                this.SetPosition(new SeekItem(position, AMSeekingSeekingFlags.AbsolutePositioning, -1, AMSeekingSeekingFlags.NoPositioning));
        }

        /// <summary>
        /// Seeks by a relative offset of 0, which re-seeks the graph to where it already is. Being
        /// relative, it is dropped whenever other seeks are already stacked.
        /// </summary>
        public virtual void SeekCurrent()
        {
            this.SetPositionAsync(new SeekItem(0, AMSeekingSeekingFlags.RelativePositioning, -1, AMSeekingSeekingFlags.NoPositioning));
        }

        /// <summary>
        /// In D3DImage mode a seek issued less than 2000 ms ago and not yet released counts as
        /// still running, and new requests are stacked for InvokePresentImage or the Complete event
        /// to apply; once 2000 ms have passed the seek runs directly. Example: seeks to 10 s, 20 s
        /// and 30 s in quick succession issue 10 s at once and stack the others, and when the next
        /// frame is presented only 30 s is applied.
        /// </summary>
        protected virtual void SetPositionAsync(SeekItem item)
        {
            this.VerifyAccess();
            if (RenderMode == RenderMode.D3DImage)
            {
                if (_pendingSeeking && Environment.TickCount - _lastPendingTickCount <= 2000)
                {
                    // try to optimize relative seekings only
                    if (_pendingSeeks.Count > 0 && item.CurrentFlags == AMSeekingSeekingFlags.RelativePositioning)
                    {
                        // Relative items are dropped once something is stacked, so they can never
                        // replace the newest absolute target that SeekLastPending will apply.
                        return;
                    }

                    _pendingSeeks.Push(item);
                }
                else
                {
                    SetPosition(item);
                }
            }
            else
            {
                // HWnd mode has no frame callback to release stacked seeks, so a 100 ms
                // DispatcherTimer is created once and restarted on each request, and its tick
                // applies the newest stacked seek. There is no 2000 ms limit on this path.
                if (_seekTimer == null)
                {
                    _seekTimer = new DispatcherTimer();
                    _seekTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    _seekTimer.Tick += SeekTimer_Tick;
                }

                if (_pendingSeeking)
                {
                    // try to optimize relative seekings only
                    if (_pendingSeeks.Count > 0 && item.CurrentFlags == AMSeekingSeekingFlags.RelativePositioning)
                    {
                        return;
                    }

                    // Set position and wait for an async Render() to call 
                    // SeekLastPending again, in which case we call SetPosition()
                    _pendingSeeks.Push(item);
                    _seekTimer.Start();
                }
                else
                {
                    // Time to seek
                    SetPosition(item);
                    // The timer also starts after an immediate seek, so its tick clears
                    // _pendingSeeking even when no further request arrives.
                    _seekTimer.Start();
                }
            }            
        }

        /// <summary>
        /// Issues the seek at once, dropping stacked seeks first because this one replaces them.
        /// Only a successful SetPositions (hr 0) marks a seek as running and records its tick count
        /// for the 2000 ms check; after a failure nothing is pending, so the next async request
        /// runs directly.
        /// </summary>
        protected virtual void SetPosition(SeekItem item)
        {
            this.VerifyAccess();

            this.ClearPendingSeeks();

            if (_mediaSeeking != null)
            {
                int hr = _mediaSeeking.SetPositions(
                    (DsLong)item.Current,
                    item.CurrentFlags,
                    (DsLong)item.Stop,
                    item.StopFlags);

                if (hr == 0)
                {
                    _pendingSeeking = true;
                    _lastPendingTickCount = Environment.TickCount;
                }
            }
        }
        #endregion

        #region Filter Control
        //************************************************************************************
        // Filter Control
        //************************************************************************************
        protected virtual void StopInternal()
        {
            // GetState is polled with a 2 ms timeout until the graph reports Stopped, which blocks
            // the calling thread until then; without a control interface it returns at once.
            FilterState filterState;
            if (_mediaControl != null)
            {
                _mediaControl.Stop();

                _mediaControl.GetState(2, out filterState);
                while (filterState != FilterState.Stopped)
                {
    		        _mediaControl.GetState(2, out filterState);
                }
            }
        }

        /// <summary>
        /// Drops stacked seeks so none is applied after closing, then stops and releases the graph
        /// and allocator; the window hook stays until Dispose.
        /// </summary>
        public virtual void Close()
        {
            this.VerifyAccess();

            this.ClearPendingSeeks();
            this.StopInternal();
            this.FreeResources();
        }

        /// <summary>
        /// Paused is raised right after the request, without waiting for the graph to finish the
        /// state change; nothing is raised without a control interface.
        /// </summary>
        public virtual void Pause()
        {
            this.VerifyAccess();
            if (_mediaControl != null)
            {
                _mediaControl.Pause();
                NotifyStateChanged(PlaybackState.Paused);
            }
        }
        #endregion

        #region Video Renderer Control
        //************************************************************************************
        // Video Renderer Control
        //************************************************************************************
        public virtual void UpdateHWndPosition(int left, int top, int width, int height)
        {
            // Maps the whole native video frame onto the given rectangle of the clipping window.
            // DsRect takes left, top, right and bottom, so left 10, top 20, width 640, height 360
            // gives (10, 20, 650, 380). HWnd mode only; without a graph or renderer it returns
            // silently.
            if (RenderMode != RenderMode.HWnd)
            {
                return;
            }
            if (_graph == null)
            {
                return;
            }
            this.VerifyAccess();

            IBaseFilter vmrBaseFilter;
            var result = _graph.FindFilterByName(VIDEORENDERNAME, out vmrBaseFilter);
            if (result != 0 || vmrBaseFilter == null)
            {
                return;
            }

            if (!_isVmr9)
            {
                var vmrWindow = vmrBaseFilter as IVMRWindowlessControl;
              
                int originWidth, originHeight, arWidth, arHeight;
                vmrWindow.GetNativeVideoSize(out originWidth, out originHeight, out arWidth, out arHeight);

                vmrWindow.SetVideoPosition(new DsRect(0, 0, originWidth, originHeight), new DsRect(left, top, left + width, top + height));
            }
            else
            {
                var imp = vmrBaseFilter as IVMRWindowlessControl9;
                int originWidth, originHeight, arWidth, arHeight;
                imp.GetNativeVideoSize(out originWidth, out originHeight, out arWidth, out arHeight);

                imp.SetVideoPosition(new DsRect(0, 0, originWidth, originHeight), new DsRect(left, top, left + width, top + height));
            }
            
        }

        /// <summary>
        /// Asks the windowless renderer to redraw the current frame onto the given window and
        /// device context. COM exceptions are traced and swallowed, so a failed repaint never
        /// reaches the caller.
        /// </summary>
        public virtual void RepaintVideo(IntPtr hwnd, IntPtr hdc)
        {
            if (RenderMode != RenderMode.HWnd)
            {
                return;
            }
            if (_graph == null)
            {
                return;
            }
            this.VerifyAccess();

            IBaseFilter vmrBaseFilter;
            var result = _graph.FindFilterByName(VIDEORENDERNAME, out vmrBaseFilter);
            if (result != 0 || vmrBaseFilter == null)
            {
                return;
            }
            try
            {
                if (!_isVmr9)
                {
                    var vmrWindow = vmrBaseFilter as IVMRWindowlessControl;
                    vmrWindow.RepaintVideo(hwnd, hdc);
                }
                else
                {
                    var imp = vmrBaseFilter as IVMRWindowlessControl9;
                    imp.RepaintVideo(hwnd, hdc);
                }
            }
            catch (COMException ex)
            {
                Utilities.NVTrace.TraceOutput(ex.ToString());
            }
        }

        /// <summary>
        /// Forwards a display mode change to the windowless renderer, with the same guards as the
        /// methods above.
        /// </summary>
        public virtual void DisplayModeChanged()
        {
            if (RenderMode != RenderMode.HWnd)
            {
                return;
            }
            if (_graph == null)
            {
                return;
            }
            this.VerifyAccess();

            IBaseFilter vmrBaseFilter;
            var result = _graph.FindFilterByName(VIDEORENDERNAME, out vmrBaseFilter);
            if (result != 0 || vmrBaseFilter == null)
            {
                return;
            }

            if (!_isVmr9)
            {
                var vmrWindow = vmrBaseFilter as IVMRWindowlessControl;
                vmrWindow.DisplayModeChanged();
            }
            else
            {
                var imp = vmrBaseFilter as IVMRWindowlessControl9;
                imp.DisplayModeChanged();
            }
            
        }
        #endregion

        #region Seek/Playback Helpers
        //************************************************************************************
        // Seek/Playback Helpers
        //************************************************************************************ 
                
        protected virtual void ClearPendingSeeks()
        {
            // Clearing the flag as well means the next SetPositionAsync issues its seek directly
            // instead of stacking it.
            _pendingSeeking = false;
            _pendingSeeks.Clear();
        }

        /// <summary>
        /// True from a successful SetPosition until SeekLastPending or ClearPendingSeeks releases
        /// it; while true, async requests are stacked.
        /// </summary>
        private bool _pendingSeeking;
        /// <summary>
        /// Environment.TickCount of the last successful seek, compared against the 2000 ms limit in
        /// D3DImage mode.
        /// </summary>
        private long _lastPendingTickCount;
        private DispatcherTimer _seekTimer;

        /// <summary>
        /// Releases the running seek and applies the newest stacked one, discarding the rest. In
        /// HWnd mode it runs at once and stops the seek timer; otherwise async true queues the work
        /// on the dispatcher, so it runs after the current handler, such as the frame callback, has
        /// returned.
        /// </summary>
        protected virtual void SeekLastPending(bool async)
        {
            if (RenderMode == RenderMode.HWnd)
            {
                if (_seekTimer != null)
                    _seekTimer.Stop();
                if (_pendingSeeking)
                {
                    _pendingSeeking = false;
                    if (_pendingSeeks.Count > 0)
                    {
                        // On success SetPosition sets _pendingSeeking again, so the applied seek
                        // becomes the new running one and later requests keep stacking until the
                        // next release.
                        this.SetPosition((SeekItem)_pendingSeeks.Pop());
                        _pendingSeeks.Clear();
                    }
                }
            }
            else
            {
                if (async)
                {
                    // The flag and the stack are checked again inside the queued delegate, because
                    // they may change before it runs.
                    this.Dispatcher.BeginInvoke(new System.Action(
                        delegate()
                        {
                            if (_pendingSeeking)
                            {
                                _pendingSeeking = false;
                                if (_pendingSeeks.Count > 0)
                                {
                                    this.SetPosition((SeekItem)_pendingSeeks.Pop());
                                    _pendingSeeks.Clear();
                                }
                            }
                        }));
                }
                else
                {
                    if (_pendingSeeking)
                    {
                        _pendingSeeking = false;
                        if (_pendingSeeks.Count > 0)
                        {
                            this.SetPosition((SeekItem)_pendingSeeks.Pop());
                            _pendingSeeks.Clear();
                        }
                    }
                }
            }
        }
        #endregion

        #region Notification Code        
        //************************************************************************************
        // Notification Code
        //************************************************************************************                
        protected virtual void NotifyMediaEnded()
        {
            var args = new PlaybackEventArgs(PlaybackEvent.MediaEnded);

            // The handler is copied to a local before the null check, so a handler removed on
            // another thread between the check and the call cannot cause a NullReferenceException;
            // every Notify method below follows this pattern.
            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        protected virtual void NotifyMediaOpened()
        {
            // MediaOpened carries the shared _presentHelper, so listeners receive the same
            // instance the VMR9 allocators use.
            var args = new PlaybackEventArgs(PlaybackEvent.MediaOpened, _presentHelper);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        protected virtual void NotifyMediaUpdated()
        {
            var args = new PlaybackEventArgs(PlaybackEvent.MediaUpdated);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        protected virtual void NotifyMediaClosed()
        {
            var args = new PlaybackEventArgs(PlaybackEvent.MediaClosed);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        protected virtual void NotifyMediaFailed(Exception e)
        {
            var args = new PlaybackEventArgs(PlaybackEvent.MediaFailed, e);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }


        protected virtual void NotifyOutOfMemory(bool needUndoAction)
        {
            // Raised with needUndoAction false from the ErrorAbort case in OnMediaEvent.
            var args = new PlaybackEventArgs(PlaybackEvent.OutOfMemory, needUndoAction);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        protected virtual void NotifyNotEnoughPhysicalMemory()
        {
            var args = new PlaybackEventArgs(PlaybackEvent.NotEnoughPhysicalMemory);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        protected virtual void NotifyPositionChanged(long position)
        {
            var args = new PlaybackEventArgs(PlaybackEvent.PositionChanged, position);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        protected virtual void NotifyImageUpdated(PresentImageArgs args)
        {
            // Wraps the allocator's frame arguments, which InvokePresentImage has already stamped
            // with a position.
            var args2 = new PlaybackEventArgs(PlaybackEvent.ImageUpdated, args);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args2);
            }
        }

        protected virtual void NotifyStateChanged(PlaybackState state)
        {
            // Raised by Play, Stop and Pause right after their graph calls.
            var args = new PlaybackEventArgs(PlaybackEvent.StateChanged, state);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }

        protected virtual void NotifyVideoUpdated()
        {
            var args = new PlaybackEventArgs(PlaybackEvent.VideoUpdated);

            var tmpEvent = MediaEventHappened;
            if (tmpEvent != null)
            {
                tmpEvent(this, args);
            }
        }
        #endregion

        #region Asynchronous Engine
        //************************************************************************************
        // Asynchronous Engine
        //************************************************************************************
        private static Dispatcher _dispatcher;

        /// <summary>
        /// With bAsynchronous the player is created on one shared dispatcher, made on first use and
        /// then reused, so all asynchronous players live on that thread and, because of
        /// VerifyAccess, every call to them must be marshalled there. Otherwise the player is
        /// created on, and bound to, the calling thread.
        /// </summary>
        internal static T CreatePlayer<T>(bool bAsynchronous)
            where T : DirectShowPlayer
        {
            T objt = default(T);
            if (bAsynchronous)
            {
                if (object.ReferenceEquals(_dispatcher, null))
                {
                    _dispatcher = Utilities.DispatcherHelper.CreateDispatcher("NVEditingPreviewDispather");
                }
                objt = DispatcherHelper.CreateDispatcherObject<T>(_dispatcher);
            }
            else
            {
                objt = Activator.CreateInstance<T>();
            }

            return objt;
        }

        #endregion
    }
}
