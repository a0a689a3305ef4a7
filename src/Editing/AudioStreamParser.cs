using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using System.Security;
using NEE;
using SelleVan.Common;

namespace SelleVan.Editing
{
    /// <summary>
    /// The audio stream parser which wrap the COM interface to simplify the parser operation
    /// </summary>
    public sealed class AudioStreamParser : DispatcherObject, IDisposable
    {
        #region Singleton

        private static AudioStreamParser _instance;

        #endregion

        #region Private

        private INeAudioStreamParser _neAudioStreamParser = new NeAudioStreamParserClass();

        private DispatcherTimer _timer = new DispatcherTimer();

        private Action _cancelAction;

        /// <summary>
        ///  it's used to be sync signal between the UI thread and the parsing thread;
        /// </summary>
        private AutoResetEvent _threadWakeupEvent = new AutoResetEvent(false);
        #endregion

        #region Constructor

        private AudioStreamParser()
        {
            _timer.Tick += OnTick;
            _timer.Interval = TimeSpan.FromMilliseconds(200);
        }
        #endregion

        #region Public

        public static AudioStreamParser Instance
        {
            get
            {
                if (null == _instance)
                {
                    lock (typeof(AudioStreamParser))
                    {
                        if (null == _instance)
                        {
                            _instance = new AudioStreamParser();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Async parse the audio file
        /// </summary>
        /// <param name="fileName">full path of the audio file</param>
        /// <param name="streamId">audio stream id</param>
        /// <param name="cancelAction">The action invoked when the parsing is cancelled.</param>
        /// <remarks> The file should be validated before being passed to this method
        /// </remarks>
        public void RunAsync(String fileName, int streamId, Action cancelAction)
        {
            this._cancelAction = cancelAction;

            _timer.Stop();
            bool isThreadSetupSuccessful = true;

            new Thread(() =>
            {
                try
                {
                    // Carry out parsing
                    _neAudioStreamParser.SetParsingStream(fileName, streamId);   
                    // cancel the previous parsing, it's safely call twice
                    _neAudioStreamParser.CancelParsing();   
                    _neAudioStreamParser.DoParsing();
                }
                catch (System.Runtime.InteropServices.COMException ce)
                {
                    NVTrace.ErrorOutput("Parse audio file {0} failed", fileName);
                    NVTrace.ExceptionOutput(ce);
                    isThreadSetupSuccessful = false;
                }
                finally
                {
                    // In order to ensure the parsing thread return at once fail to open file
                    _threadWakeupEvent.Set();
                }
            })
            { IsBackground = true }.Start();

            _timer.Start();

            _threadWakeupEvent.WaitOne();

            if (_neAudioStreamParser.Progress < 100 & isThreadSetupSuccessful)
            {
                NotifyParserStart();
            }
        }

        /// <summary>
        /// Cancel the parsing process
        /// </summary>
        public void Cancel()
        {
            _neAudioStreamParser.CancelParsing();
            _timer.Stop();

            // runs at once on the parser's own thread (Mono's same-thread Invoke never returns), else as Invoke did
            Dispatcher.TryInvoke(DispatcherPriority.Send, new Action(() =>
            {
                if (_cancelAction != null)
                {
                    _cancelAction();
                }
            }));

            NotifyParserStop();
        }

        #endregion

        #region Implementation of IDisposable


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// It querys the progress from the underlying parsing module
        /// And notifies the progress to the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTick(object sender, EventArgs e)
        {
            int progress = _neAudioStreamParser.Progress;

            NotifyProgressChanged(progress);

            if (_neAudioStreamParser.Progress >= 100)
            {
                _timer.Stop();
                NotifyParserStop();
            }
        }
        #endregion

        #region Event Notifiers

        private void NotifyParserStart()
        {
            EventHandler parserStart = ParserStart;
            if (parserStart != null)
                parserStart(this, EventArgs.Empty);
        }

        private void NotifyProgressChanged(int progressPercentage)
        {
            ProgressChangedEventHandler progressChanged = ProgressChanged;
            if (progressChanged != null)
                progressChanged(this, new ProgressChangedEventArgs(progressPercentage, null));
        }

        private void NotifyParserStop()
        {
            EventHandler parserStop = ParserStop;
            if (parserStop != null)
                parserStop(this, EventArgs.Empty);
            this._cancelAction = null;
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the <see cref="T:System.Object"/> is freed
        /// from garbage collection. <see cref="http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx"/>
        /// </summary>
        /// <param name="disposing">The disposing.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // release managed resources
                _timer.Stop();
            }

            if (_neAudioStreamParser != null)
            {
                if (Marshal.IsComObject(_neAudioStreamParser)) Marshal.FinalReleaseComObject(_neAudioStreamParser);
                _neAudioStreamParser = null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        private bool IsRunning
        {
            get
            {
                if (_neAudioStreamParser.Progress > 0 &&
                    _neAudioStreamParser.Progress < 100)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion
        #region Events

        public event EventHandler ParserStart;

        public event EventHandler ParserStop;

        public event ProgressChangedEventHandler ProgressChanged;

        #endregion
    }
}
