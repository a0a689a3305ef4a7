/*
 * Wraps a DirectShow player around the editing engine's source filter so that a timeline can be
 * previewed. BuildGraph creates a graph in which the engine filter feeds a video renderer and,
 * when possible, an audio renderer. UpdateGraph and UpdateAudioFormat push new timeline groups
 * into the existing pins without rebuilding, sending group 0 of a timeline to the video output pin
 * and group 1 to the audio output pin. Play, Pause and Stop are ignored until a build or update
 * succeeds and sets the loaded flag. When a render log folder exists, a one-second timer started
 * by Play reads the renderer's quality counters into a fresh log file.
 */
namespace SelleVan.Editing
{
    using Ellemex.EditingEngine;
    using NEE;
    using SelleVan.Editing.Interface;
    using SelleVan.Editing.Interop;
    using SelleVan.Utilities;
    using System;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// This class takes care of playing timeline previews
    /// Timeline graph for TimelinePlayer is defined as title..., i.e:
    ///
    /// AMS ------------->  VRM9
    ///              |----> DSOUND
    ///
    /// </summary>
    /// <remarks>
    /// <para>
    /// Encapsulate the Directshow Player and add NEE support.
    /// </para>
    /// </remarks>
    internal class TimelinePlayer : DirectShowPlayer
    {
        #region Fields

        /// <summary>
        /// Engine source filter, assigned by BuildGraph and cast to the engine mode interface by
        /// SetEditingMode.
        /// </summary>
        internal IBaseFilter _sourceFilter;
        /// <summary>
        /// Output pin 0 of the source filter. Its seeking interface drives Position, SpeedRatio and
        /// GetPosition, and while it is null the update methods fall back to a full build.
        /// </summary>
        internal INeEditingEngineVideoPin _neeVideoPin;
        /// <summary>
        /// Output pin 1 of the source filter. It stays null when no audio renderer could be added
        /// or the pin is missing, and then every audio update is skipped.
        /// </summary>
        private INeEditingEnginePin _neeAudioPin;
        private IPin _videoRenderPin;
        private IPin _audioRenderPin;
        /// <summary>
        /// Set only after a graph was built or updated without error; Play, Pause and Stop do
        /// nothing while it is false.
        /// </summary>
        private bool _isNeeLoaded;
        /// <summary>
        /// Fixed at construction; the timer, the quality interface and the logger are only used
        /// when it is true.
        /// </summary>
        private bool _isLogRenderQualityEnable;
        /// <summary>
        /// Quality interface of the video renderer, read on each timer tick; it is null when the
        /// renderer does not expose it, and then nothing is logged.
        /// </summary>
        private IQualProp _qualProp;
        private DispatcherTimer _updateQualPropTimer;
        private RenderFileLogger _renderLogger;
        /// <summary>
        /// Static, so one memory control instance is shared by every player in the process.
        /// </summary>
        private static INeMemoryControl _neMemeoryControl;

        #endregion

        #region Constructor
        public TimelinePlayer()
        {
            // Logging is turned on by the folder being present: creating the RenderLog folder
            // under the application data folder before a player is constructed enables it for that
            // player.
            this._isLogRenderQualityEnable = Directory.Exists(AppData.AppDataFolder + @"\RenderLog");
			
            if (this._isLogRenderQualityEnable)
            {
                this._updateQualPropTimer = new DispatcherTimer();
                // Each tick appends one block of statistics, so the log grows by one entry per
                // second of playback.
                this._updateQualPropTimer.Interval = TimeSpan.FromMilliseconds(1000);
				this._updateQualPropTimer.Tick += this.OnTick;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the shared memory control of the editing engine.
        /// </summary>
        public static INeMemoryControl NeMemeoryControl
        {
            get
            {
                // Created on first access and reused by every later caller.
                if (_neMemeoryControl == null)
                {
                    _neMemeoryControl = new NeMemoryControlCenterClass();
                }

                return _neMemeoryControl;
            }
        }

        /// <summary>
        /// Gets the current position of the editing engine video pin.
        /// </summary>
        public override long Position
        {
            get
            {
                this.VerifyAccess();

                long position = 0L;
                // Before BuildGraph the pin is null, so the base player's position is returned
                // instead.
                IMediaSeeking mediaSeeking = this._neeVideoPin as IMediaSeeking;
                if (mediaSeeking != null)
                {
                    mediaSeeking.GetCurrentPosition(out position);
                }
                else
                {
                    position = base.Position;
                }

                return position;
            }
        }

        /// <summary>
        /// Gets or sets the playback rate of the editing engine pins.
        /// </summary>
        public override double SpeedRatio
        {
            get
            {
                this.VerifyAccess();

                // Defaults to normal speed and is overwritten by the pin's rate when the pin
                // supports seeking.
                double rate = 1.0;
                IMediaSeeking mediaSeeking = this._neeVideoPin as IMediaSeeking;
                if (mediaSeeking != null)
                {
                    mediaSeeking.GetRate(out rate);
                }
                else
                {
                    rate = base.SpeedRatio;
                }

                return rate;
            }

            set
            {
                // The rate is applied to both engine pins so that audio and video run at the same
                // speed; when neither pin supports seeking, the value is discarded and the base
                // rate is left untouched.
                IMediaSeeking videoSeeking = this._neeVideoPin as IMediaSeeking;
                if (videoSeeking != null)
                {
                    videoSeeking.SetRate(value);
                }

                IMediaSeeking audioSeeking = this._neeAudioPin as IMediaSeeking;
                if (audioSeeking != null)
                {
                    audioSeeking.SetRate(value);
                }
            }
        }

        #endregion

        #region Methods

        public override void Play()
        {
            // Ignored until a graph is loaded, so calling Play before BuildGraph has no effect.
            if (this._isNeeLoaded)
            {
                base.Play();

                if (this._isLogRenderQualityEnable)
                {
                    // Quality statistics are sampled only while playing; Pause stops the timer
                    // again.
                    this._updateQualPropTimer.Start();
                }
            }
        }

        public override void Pause()
        {
            if (this._isNeeLoaded)
            {
                base.Pause();

                if (this._isLogRenderQualityEnable)
                {
                    this._updateQualPropTimer.Stop();
                }
            }
        }

        public override void Stop()
        {
            if (this._isNeeLoaded)
            {
                base.Stop();

                if (this._isLogRenderQualityEnable)
                {
                    this._updateQualPropTimer.Stop();
                }
            }
        }

        public void BuildGraph(NeTimeline timeline)
        {
            this.VerifyAccess();

            // Any previous graph is closed before new filters and pins are assigned to the fields.
            this.Close();

            int hr = 0;
            IBaseFilter renderFilter = null;
            IBaseFilter audioRender = null;
            try
            {
                this._graph = new FilterGraph() as IGraphBuilder;

                this._sourceFilter = new NeEditingEngineFilter() as IBaseFilter;

                NeEditingEngineFilter amcFilter = this._sourceFilter as NeEditingEngineFilter;

                // Adjusted before LoadTimeline so that the threshold already matches this timeline
                // when the engine loads it.
                this.AdjustMemoryThresholdByTimeLine(timeline);

                amcFilter.LoadTimeline(timeline);

                hr = this._graph.AddFilter(this._sourceFilter, DirectShowPlayer.NEESOURCEFILTERNAME);
                DsError.ThrowExceptionForHR(hr);

                // RenderMode picks the renderer: D3DImage output uses the renderer from
                // CreateVideoMixingRenderer9, and window-handle output uses the one from
                // CreateVideoMixingRenderer.
                if (this.RenderMode == RenderMode.D3DImage)
                {
                    renderFilter = this.CreateVideoMixingRenderer9();
                }
                else if (this.RenderMode == RenderMode.HWnd)
                {
                    renderFilter = this.CreateVideoMixingRenderer();
                }

                hr = this._graph.AddFilter(renderFilter, DirectShowPlayer.VIDEORENDERNAME);
                DsError.ThrowExceptionForHR(hr);

                // Audio is optional: any failure while creating or adding an audio renderer is
                // logged, and the build continues with video only.
                bool isAudioExist = false;
                try
                {
                    // Falls back to the plain AudioRender when the engine's audio renderer does
                    // not expose IBaseFilter.
                    audioRender = new NeAudioRender() as IBaseFilter;
                    if (audioRender == null)
                    {
                        audioRender = new AudioRender() as IBaseFilter;
                    }

                    hr = this._graph.AddFilter(audioRender, DirectShowPlayer.AUDIORENDERNAME);
                    DsError.ThrowExceptionForHR(hr);
                    isAudioExist = true;
                }
                catch (Exception ex)
                {
                    NVTrace.ExceptionOutput(ex);
                }

                // The engine filter exposes video on output pin 0 and audio on output pin 1, and
                // both renderers are connected through their input pin 0.
                this._neeVideoPin = DsFindPin.ByDirection(this._sourceFilter, PinDirection.Output, 0) as INeEditingEngineVideoPin;

                if (isAudioExist)
                {
                    this._neeAudioPin = DsFindPin.ByDirection(this._sourceFilter, PinDirection.Output, 1) as INeEditingEnginePin;
                    // A source without a second output pin also falls back to video only.
                    if (this._neeAudioPin == null)
                    {
                        isAudioExist = false;
                    }
                }

                this._videoRenderPin = DsFindPin.ByDirection(renderFilter, PinDirection.Input, 0);

                if (isAudioExist)
                {
                    this._audioRenderPin = DsFindPin.ByDirection(audioRender, PinDirection.Input, 0);
                }

                // The preview configuration chooses whether the engine adjusts quality
                // automatically or stays at preview quality.
                if (EditingSolution.Configuration.Preview.IsAutoQualityMode)
                {
                    this._neeVideoPin.AutoQualityMode = NAQ_MODE.NAQ_MODE_AUTOQUALITYMODE;
                }
                else
                {
                    this._neeVideoPin.AutoQualityMode = NAQ_MODE.NAQ_MODE_PREVIEWMODE;
                }

                // Set the render filter window into the IVideoWindow
                this.SetVideoWindow(this._graph as IVideoWindow);

                // Connect the whole playback graph
                // Direct connect AMC to the video render since we don't use colour
                // space converters.
                hr = this._graph.ConnectDirect(this._neeVideoPin as IPin, this._videoRenderPin, null);
                DsError.ThrowExceptionForHR(hr);

                if (isAudioExist)
                {
                    hr = this._graph.ConnectDirect(this._neeAudioPin as IPin, this._audioRenderPin, null);
                    DsError.ThrowExceptionForHR(hr);
                }
                else
                {
                    // A renderer that was added but cannot be used is removed, so that the graph
                    // holds no unconnected audio renderer.
                    if (audioRender != null)
                    {
                        this._graph.RemoveFilter(audioRender);
                    }
                }

                // Hook up filter graph events
                this.SetupFilterGraph();

                // Marked as loaded only after every connection has succeeded, and before clients
                // are notified, so that their handlers can already call Play.
                this._isNeeLoaded = true;
                // Notify client media is opened
                this.ClearPendingSeeks();
                this.NotifyMediaOpened();
                this.NotifyVideoUpdated();

                // Each built graph starts a new log file.
                if (this._isLogRenderQualityEnable)
                {
                    this._qualProp = renderFilter as IQualProp;
                    CreateRenderLogger();
                }
            }
            catch (OutOfMemoryException error)
            {
                // Out of memory is reported through its own notification rather than as a media
                // failure.
                NVTrace.ExceptionOutput(error);
                this.NotifyOutOfMemory(true);
            }
            catch (Exception error)
            {
                NVTrace.ExceptionOutput(error);
                // Any other failure leaves the player unloaded, so Play, Pause and Stop stay
                // without effect.
                this._isNeeLoaded = false;
                if (this._neeVideoPin != null)
                {
                    if (Marshal.IsComObject(this._neeVideoPin)) Marshal.ReleaseComObject(this._neeVideoPin);
                    this._neeVideoPin = null;
                }
                this.NotifyMediaFailed(error);
            }
        }

        public void UpdateGraph(NeTimeline timeline)
        {
            this.VerifyAccess();

            // Without a video pin there is no graph to update, so a full build is done instead.
            if (this._neeVideoPin == null)
            {
                BuildGraph(timeline);
                return;
            }

            try
            {
                this.AdjustMemoryThresholdByTimeLine(timeline);

                if (this._neeVideoPin != null)
                {
                    // Only the timeline groups are replaced; the graph and its connections are
                    // kept as they are.
                    this._neeVideoPin.UpdateTimelineGroup(timeline.GetGroup(0));
                    this.NotifyVideoUpdated();
                }

                if (this._neeAudioPin != null)
                {
                    this._neeAudioPin.UpdateTimelineGroup(timeline.GetGroup(1));
                }


                this.ClearPendingSeeks();
                this.NotifyMediaUpdated();

                this._isNeeLoaded = true;

                if (this._isLogRenderQualityEnable)
                {
                    CreateRenderLogger();
                }
            }
            catch (COMException ex)
            {
                // Buffer and connection errors mark the player as unloaded before the failure is
                // reported.
                if (ex.ErrorCode == -2147220976) // VFW_E_BUFFERS_OUTSTANDING
                {
                    this._isNeeLoaded = false;

                    NVTrace.ErrorOutput("One or more buffers are still active in render.");

                    this.NotifyMediaFailed(ex);
                }
                else if (ex.ErrorCode == -2147220969) // VFW_E_CANNOT_CONNECT
                {
                    this._isNeeLoaded = false;

                    NVTrace.ErrorOutput("No combination of filters could be found to connect the two filters.");

                    this.NotifyMediaFailed(ex);
                }
                else if (ex.ErrorCode == -1610088445) // E_WRONG_STREAM_ORDER
                {
                    // this exception will not affect the functionality, it can be safely ignored.

                    NVTrace.TraceOutput("The track or source is missing in coming timeline group, it can be safely ignore.");
                }
                else
                {
                    // Any other COM error is reported but leaves the loaded flag as it was.
                    NVTrace.ExceptionOutput(ex);
                    this.NotifyMediaFailed(ex);
                }
            }
            catch (OutOfMemoryException error)
            {
                NVTrace.ExceptionOutput(error);
                this.NotifyOutOfMemory(true);
            }
            catch (ArgumentException ex)
            {
                // Argument errors raised during the update are reported as media failures.
                NVTrace.ExceptionOutput(ex);
                this.NotifyMediaFailed(ex);
            }
        }

        public void UpdateAudioFormat(NeTimeline timeline)
        {
            this.VerifyAccess();

            if (this._neeVideoPin == null)
            {
                BuildGraph(timeline);
                return;
            }

            try
            {
                // Without an audio pin nothing is rebuilt, but the media is still reported as
                // updated.
                if (this._neeAudioPin != null)
                {
                    // Playback is stopped and the audio pin is disconnected before its timeline
                    // group changes, so that the pin can be connected again afterwards.
                    this.Stop();

                    this._graph.Disconnect(this._neeAudioPin as IPin);

                    AdjustMemoryThresholdByTimeLine(timeline);

                    this._neeAudioPin.UpdateTimelineGroup(timeline.GetGroup(1));

                    IBaseFilter filter = null;
                    // The audio renderer is found by its graph name and replaced with a new
                    // instance, which then receives the new connection.
                    int hr = this._graph.FindFilterByName(DirectShowPlayer.AUDIORENDERNAME, out filter);
                    if (hr >= 0 && filter != null)
                    {
                        hr = this._graph.RemoveFilter(filter);

                        // Releases this method's reference to the removed renderer once it has
                        // left the graph.
                        if (Marshal.IsComObject(filter)) Marshal.ReleaseComObject(filter);
                        filter = null;

                        try
                        {
                            filter = new NeAudioRender() as IBaseFilter;
                            if (filter == null)
                            {
                                filter = new AudioRender() as IBaseFilter;
                            }

                            hr = this._graph.AddFilter(filter, DirectShowPlayer.AUDIORENDERNAME);
                            DsError.ThrowExceptionForHR(hr);

                            IPin audioRenderPin = DsFindPin.ByDirection(filter, PinDirection.Input, 0);
                            if (this._audioRenderPin != null && Marshal.IsComObject(this._audioRenderPin)) Marshal.ReleaseComObject(this._audioRenderPin);

                            this._audioRenderPin = audioRenderPin;
                            if (audioRenderPin != null)
                            {
                                hr = this._graph.ConnectDirect(this._neeAudioPin as IPin, audioRenderPin, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure to recreate or reconnect the renderer is only logged; the
                            // method still reports the media as updated and marks it as loaded.
                            NVTrace.ExceptionOutput(ex);
                        }
                    }
                }

                this.NotifyMediaUpdated();

                this._isNeeLoaded = true;

                if (this._isLogRenderQualityEnable)
                {
                    CreateRenderLogger();
                }
            }
            catch (COMException ex)
            {
                // VFW_E_BUFFERS_OUTSTANDING
                if (ex.ErrorCode == -2147220976)
                {
                    this._isNeeLoaded = false;

                    NVTrace.ErrorOutput("One or more buffers are still active in render.");

                    this.NotifyMediaFailed(ex);
                }
                // VFW_E_CANNOT_CONNECT
                else if (ex.ErrorCode == -2147220969)
                {
                    this._isNeeLoaded = false;

                    NVTrace.ErrorOutput("No combination of filters could be found to connect the two filters.");

                    this.NotifyMediaFailed(ex);
                }
                // E_WRONG_STREAM_ORDER
                else if (ex.ErrorCode == -1610088445)
                {
                    // this exception will not affect the functionality, it can be safely ignored.
                    // It means the track or source is missing in the coming timeline, but the old one is still there.

                    NVTrace.TraceOutput("The track or source is missing in coming timeline group, it can be safely ignore.");
                }
                else
                {
                    NVTrace.ExceptionOutput(ex);
                    this.NotifyMediaFailed(ex);
                }
            }
            catch (OutOfMemoryException error)
            {
                NVTrace.ExceptionOutput(error);
                this.NotifyOutOfMemory(true);
            }
            catch (ArgumentException ex)
            {
                NVTrace.ExceptionOutput(ex);
                this.NotifyMediaFailed(ex);
            }
        }

        /// <summary>
        /// Sets the engine mode
        /// </summary>
        /// <param name="isEnabled">Determines if the it needs to be enabled.</param>
        public void SetEditingMode( bool isEnabled )
        {
            this.VerifyAccess();

            if ( this._sourceFilter != null )
            {
                // Does nothing before BuildGraph. After a build, this cast throws
                // InvalidCastException if the source filter lacks the engine mode interface.
                INeEditingEngineModeEx amcMode = ( INeEditingEngineModeEx ) this._sourceFilter;
                // True selects edit mode and false selects play mode.
                amcMode.EngineMode = isEnabled ? NES_EngineMode.NES_EM_EDIT : NES_EngineMode.NES_EM_PLAY;
            }
        }


        /// <summary>
        /// This method release resources used by the player and its components.
        /// </summary>
        protected override void FreeResources()
        {
            // The logger is closed first, then each COM reference is released and its field is
            // cleared, so a second call skips whatever was already freed; the base class's cleanup
            // runs last.
            if (this._renderLogger != null)
            {
                this._renderLogger.Dispose();
                this._renderLogger = null;
            }

            if (this._sourceFilter != null)
            {
                if (Marshal.IsComObject(this._sourceFilter)) Marshal.ReleaseComObject(this._sourceFilter);
                this._sourceFilter = null;
            }

            if (this._neeVideoPin != null)
            {
                if (Marshal.IsComObject(this._neeVideoPin)) Marshal.ReleaseComObject(this._neeVideoPin);
                this._neeVideoPin = null;
            }

            if (this._neeAudioPin != null)
            {
                if (Marshal.IsComObject(this._neeAudioPin)) Marshal.ReleaseComObject(this._neeAudioPin);
                this._neeAudioPin = null;
            }

            if (this._videoRenderPin != null)
            {
                if (Marshal.IsComObject(this._videoRenderPin)) Marshal.ReleaseComObject(this._videoRenderPin);
                this._videoRenderPin = null;
            }
            if (this._audioRenderPin != null)
            {
                if (Marshal.IsComObject(this._audioRenderPin)) Marshal.ReleaseComObject(this._audioRenderPin);
                this._audioRenderPin = null;
            }

            base.FreeResources();
        }

        /// <summary>
        /// Converts a presentation time stamp into a position of the editing engine video pin.
        /// </summary>
        protected override long GetPosition(long pts)
        {
            long position = 0L;
            // Returns 0 when the video pin is missing or has no seeking interface.
            IMediaSeeking mediaSeeking = this._neeVideoPin as IMediaSeeking;
            if (mediaSeeking != null)
            {
                // Converts the time stamp into media time; if the pin cannot convert it, the pin's
                // current position is returned instead.
                int hr = mediaSeeking.ConvertTimeFormat(out position, TimeFormat.MediaTime, pts, TimeFormat.None);
                if (hr < 0)
                {
                    hr = mediaSeeking.GetCurrentPosition(out position);
                }
            }

            return position;
        }

        private void CreateRenderLogger()
        {
            if (this._isLogRenderQualityEnable)
            {
                try
                {
                    // Each call starts a new file, and the previous logger is disposed first so
                    // that only one file is open at a time.
                    if (this._renderLogger != null)
                    {
                        this._renderLogger.Dispose();
                        this._renderLogger = null;
                    }

                    // If construction throws, the logger stays null and OnTick writes nothing.
                    this._renderLogger = new RenderFileLogger(AppData.AppDataFolder + @"\RenderLog");
                }
                catch
                {
                    this._renderLogger = null;
                }
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Writes only when logging is on, the renderer exposed quality properties and a log
            // file is open.
            if (this._isLogRenderQualityEnable && this._qualProp != null && this._renderLogger != null)
            {
                try
                {
                    this._renderLogger.Log("----------------------------------------------------");
                    this._renderLogger.Log("Quality management information:" + DateTime.Now.ToString("[HH:mm:ss.fff]", CultureInfo.CurrentCulture));

                    int value = 0;
                    this._qualProp.get_FramesDrawn(out value);
                    this._renderLogger.Log("\t Frames Played: {0}", value);

                    this._qualProp.get_FramesDroppedInRenderer(out value);
                    this._renderLogger.Log("\t Frames Dropped in Renderer: {0}", value);

                    // The renderer reports the frame rate in hundredths of a frame per second, so
                    // a value of 2997 is logged as 29.97.
                    this._qualProp.get_AvgFrameRate(out value);
                    this._renderLogger.Log("\t actual Average frame rate achieved: {0}", value / 100.0);

                    this._qualProp.get_Jitter(out value);
                    this._renderLogger.Log("\t Jitter(std dev frame time)(mSec): {0}", value);

                    this._qualProp.get_AvgSyncOffset(out value);
                    this._renderLogger.Log("\t Average sync offset(mSec): {0}", value);

                    this._qualProp.get_DevSyncOffset(out value);
                    this._renderLogger.Log("\t Std dev sync offset(mSec): {0}", value);
                }
                catch (SystemException)
                {
                    // On any system exception the timer is stopped and the file is closed. Logging
                    // resumes only after a later build or update creates a new logger and Play
                    // starts the timer again.
                    this._updateQualPropTimer.Stop();
                    this._renderLogger.Log("An exception occurred when update quality information, stop to log...");
                    this._renderLogger.Close();
                    this._renderLogger = null;
                }
            }
        }

        private void AdjustMemoryThresholdByTimeLine(NeTimeline timeline)
        {
            // A null timeline skips the adjustment.
            if (timeline != null)
            {
                try
                {
                    if (NeMemeoryControl != null)
                    {
                        NeMemeoryControl.AdjustThresholdByTimeLine(timeline);
                    }
                }
                catch (COMException ex)
                {
                    // This error code triggers the not-enough-physical-memory notification; any
                    // other COM error from the adjustment is ignored.
                    if (ex.ErrorCode == -1610088443)
                    {
                        NVTrace.TraceOutput("Not enough physical memory detected.");
                        this.NotifyNotEnoughPhysicalMemory();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes render quality information into a log file.
        /// </summary>
        private class RenderFileLogger : IDisposable
        {
            private FileStream _fileStream;
            private TextWriter _textWriter;

            internal RenderFileLogger(string initialDir)
            {
                try
                {
                    // A timestamp plus a new GUID keeps each file name unique, even for loggers
                    // created within the same second.
                    string fileName = initialDir + @"\RenderQualityLog_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + "_" + Guid.NewGuid().ToString() + ".txt";
                    this._fileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                    StreamWriter writer = new StreamWriter(this._fileStream);
                    // AutoFlush writes each line through at once, and the synchronized wrapper
                    // serializes writes coming from several threads.
                    writer.AutoFlush = true;
                    this._textWriter = TextWriter.Synchronized(writer);
                }
                catch (IOException)
                {
                    if (this._fileStream != null)
                    {
                        this._fileStream.Dispose();
                    }

                    throw;
                }
            }

            internal void Log(string format, params object[] args)
            {
                try
                {
                    // Only IOException is swallowed here; other exceptions reach the caller, and
                    // in OnTick they stop logging.
                    string message = string.Format(format, args);
                    this._textWriter.WriteLine(message);
                }
                catch (IOException)
                {
                }
            }

            public void Dispose()
            {
                try
                {
                    // The writer is flushed before the stream, so buffered text reaches the file
                    // before both are disposed.
                    this._textWriter.Flush();
                    this._fileStream.Flush();
                    this._textWriter.Dispose();
                    this._fileStream.Dispose();
                }
                catch (IOException)
                {
                }
            }

            /// <summary>
            /// Same as Dispose; OnTick calls it when logging stops after an error.
            /// </summary>
            internal void Close()
            {
                this.Dispose();
            }
        }
    }
}
