/*
 * Writes trace events and plain messages to a log file in the given folder. The file is Name.log,
 * or, if that exists, the first free name from Name1.log to Name99.log. The constructor opens the
 * file once. AddEvent writes the layout header before the first event and then formats each event
 * through the layout. Close writes the footer and releases the writer and the stream. Every write
 * is flushed at once and held under one lock shared by all instances. If no file could be opened,
 * writes are silently skipped.
 */
using System;
using System.IO;
using SelleVan.Utilities.Logging.Layout;

namespace SelleVan.Utilities.Logging
{
    /// <summary>
    /// Class used for listening to debug messages and saving them to file
    /// </summary>
    public class FileListener : ListenerImplementation, IListener, IDisposable
    {
        #region Fields

        /// <summary>
        /// Static, so writes from every FileListener instance wait on the same lock, not only
        /// writes that target the same file.
        /// </summary>
        private static readonly object s_streamLock = new object();

        private string   _fileName;
        private FileStream _fileStream;
        private StreamWriter _streamWriter;
        /// <summary>
        /// Set even when no writer exists, so each instance tries to write the header only once.
        /// </summary>
        private bool     _isHeaderAdded = false;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="FileListener"/> class
        /// </summary>
        public FileListener(string name, ILayout layout, string path) : base(name, layout)
        {
            // A failed open leaves the writer null, and the listener is still built and usable;
            // its writes simply do nothing.
            OpenFile(path);
        }

        #endregion

        #region Implementation of IListener

        /// <summary>
        /// The footer must go out before Dispose. After Dispose the writer is null, so AddMessage
        /// would do nothing.
        /// </summary>
        public override void Close()
        {
            AddMessage(Layout.Footer);
            Dispose();
        }

        public override void AddEvent(TraceEvent traceEvent)
        {
            if (traceEvent == null)
                throw new ArgumentNullException("traceEvent");

            // The header goes through AddMessage, which ignores a null header.
            if (!_isHeaderAdded)
            {
                AddMessage(Layout.Header);
                _isHeaderAdded = true;
            }

            if (_streamWriter != null)
            {
                lock (s_streamLock)
                {
                    Layout.Format(_streamWriter, traceEvent);
                    // Flushing after each event keeps the file up to date even if the process ends
                    // without calling Close.
                    _streamWriter.Flush();
                }
            }
        }

        public override void AddMessage(string message)
        {
            if (message == null)
                return;

            if (_streamWriter != null)
            {
                lock (s_streamLock)
                {
                	_streamWriter.WriteLine(message);
                    _streamWriter.Flush();
                }
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Each step runs only if the previous one produced something. A null name, meaning all 100
        /// candidates were taken, leaves both the stream and the writer null. An IOException while
        /// creating the stream is swallowed. FileMode.Create would truncate an existing file, but
        /// GetFileName only returns names it found free.
        /// </summary>
        private void OpenFile(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(_fileName))
                {
                    _fileName = GetFileName(path);
                }

                if (_fileStream == null && !String.IsNullOrEmpty(_fileName))
                {
                    _fileStream = new FileStream(_fileName, FileMode.Create, FileAccess.Write);
                }

                if (_streamWriter == null && _fileStream != null)
                {
                    _streamWriter = new StreamWriter(_fileStream);
                }
            }
            catch (IOException)
            {
                // Inaccessible files are discarded at this moment
            }
        }

        private string GetFileName(string path)
        {
            // For Name "trace", the first candidate is trace.log. If that exists, the loop tries
            // trace1.log, trace2.log and so on up to trace99.log.
            string fileName = Path.Combine(path, Name + ".log");
            if (File.Exists(fileName))
            {
                int index = 1;
                for (; index < 100; index++)
                {
                    // The index passes through Convert.ToSingle before it is joined to the name.
                    // For 1 to 99 the float text has no decimal part, so the name reads like
                    // trace7.log.
                    fileName = Path.Combine(path, Name + Convert.ToSingle(index) + ".log");
                    if (!File.Exists(fileName))
                    {
                        break;
                    }
                }

                // Reaching 100 means all 99 numbered names exist as well. Returning null makes
                // OpenFile skip opening a file.
                if (index >= 100)
                    return null;
            }

            return fileName;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The writer is disposed before the stream it wraps. Both fields are set to null, so
        /// repeated Dispose calls do nothing and later writes are skipped. When disposing is false,
        /// nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_streamWriter != null)
                {
                    _streamWriter.Dispose();
                    _streamWriter = null;
                }

                if (_fileStream != null)
                {
                    _fileStream.Dispose();
                    _fileStream = null;
                }
            }
        }

        #endregion
    }
}
