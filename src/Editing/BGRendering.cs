/*
 * Drives the editing engine's background rendering of the preview timeline: while the preview is
 * idle, the engine's video pin renders the timeline into cache files, which later playback reads
 * back instead of rendering again. CreateBGRendering builds the instance on a dispatcher thread of
 * its own; Start and Stop run there (TimelinePreview queues them), and a timer polls the pin's
 * progress every RefreshPeriod milliseconds to report Running and Completed through StateChanged.
 * The settings come from Configuration's BGRendering section: the cache goes to a folder per
 * timeline under MainFolder, written with Codec, within MaxRenderedSize megabytes, with
 * Sensitivity; Mode Never turns it off.
 */
namespace SelleVan.Editing
{
    using System;
    using System.IO;
    using System.Windows.Threading;
    using Ellemex.EditingEngine;
    using SelleVan.Editing.Interface;
    using SelleVan.Utilities;

    public class BGRendering : DispatcherObject, IDisposable
    {
        private INeBackgroundRendering _pin;
        private string _timelineId;
        private DispatcherTimer _progressTimer;
        private BGRenderingState _state = BGRenderingState.Stopped;
        private bool _disposed;

        /// <summary>
        /// Raised on the renderer's dispatcher thread.
        /// </summary>
        public event EventHandler<BGRenderingkEventArgs> StateChanged;

        public BGRendering()
        {
        }

        /// <summary>
        /// Creates a renderer that lives on a new dispatcher thread of its own.
        /// </summary>
        public static BGRendering CreateBGRendering()
        {
            Dispatcher dispatcher = DispatcherHelper.CreateDispatcher("NVEditingBGRendering");
            return DispatcherHelper.CreateDispatcherObject<BGRendering>(dispatcher);
        }

        /// <summary>
        /// Starts (or resumes) rendering the timeline loaded in the pin. Another timeline id starts
        /// over in that timeline's own cache folder.
        /// </summary>
        public void Start(INeBackgroundRendering pin, string timelineId, double fps, VMDResolution resolution)
        {
            this.VerifyAccess();

            BGRenderingSection settings = EditingSolution.Configuration.BGRendering;
            if (_disposed || pin == null || !settings.IsEnabled || settings.Mode == BGRenderingMode.Never)
            {
                return;
            }

            if (_state != BGRenderingState.Stopped && (_pin != pin || _timelineId != timelineId))
            {
                this.Stop();
            }

            _pin = pin;
            _timelineId = timelineId;

            string folder = string.IsNullOrEmpty(timelineId) ? settings.MainFolder : Path.Combine(settings.MainFolder, timelineId);
            Directory.CreateDirectory(folder);

            pin.StartRendering(folder, (int)settings.Codec, resolution.Width, resolution.Height, fps,
                               settings.MaxRenderedSize, settings.Sensitivity);

            if (_progressTimer == null)
            {
                _progressTimer = new DispatcherTimer();
                _progressTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(settings.RefreshPeriod, 1u));
                _progressTimer.Tick += OnProgressTick;
            }
            _progressTimer.Start();

            this.ChangeState(BGRenderingState.Started);
        }

        /// <summary>
        /// Stops rendering; what was rendered stays in the cache.
        /// </summary>
        public void Stop()
        {
            this.VerifyAccess();

            if (_progressTimer != null)
            {
                _progressTimer.Stop();
            }

            if (_pin != null && _state != BGRenderingState.Stopped)
            {
                _pin.StopRendering();
                this.ChangeState(BGRenderingState.Stopped);
            }
        }

        /// <summary>
        /// Marks a changed range of the timeline (start and duration in 100-ns units) for rendering
        /// again. May be called from any thread; the work runs on the renderer's dispatcher.
        /// </summary>
        public void UpdateRegion(long start, long duration)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_pin == null || _disposed)
                {
                    return;
                }

                _pin.InvalidateRegion(start, duration);

                // a completed cache has work again
                if (_state == BGRenderingState.Completed)
                {
                    _progressTimer.Start();
                    this.ChangeState(BGRenderingState.Running);
                }
            }));
        }

        /// <summary>
        /// Stops rendering and lets go of the pin. May be called from any thread.
        /// </summary>
        public void Dispose()
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(this.Dispose));
                return;
            }

            if (_disposed)
            {
                return;
            }

            this.Stop();
            if (_progressTimer != null)
            {
                _progressTimer.Tick -= OnProgressTick;
                _progressTimer = null;
            }
            _pin = null;
            _disposed = true;
        }

        private void OnProgressTick(object sender, EventArgs e)
        {
            if (_pin == null)
            {
                return;
            }

            int progress = _pin.Progress;
            if (progress >= 100)
            {
                _progressTimer.Stop();
                this.ChangeState(BGRenderingState.Completed);
            }
            else if (progress > 0)
            {
                this.ChangeState(BGRenderingState.Running);
            }
        }

        private void ChangeState(BGRenderingState state)
        {
            if (_state == state)
            {
                return;
            }

            _state = state;

            var handler = StateChanged;
            if (handler != null)
            {
                handler(this, new BGRenderingkEventArgs(state));
            }
        }
    }
}
