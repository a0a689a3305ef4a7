/*
 * Formats trace messages and hands each to one listener as a TraceEvent, timing its own overhead
 * with a shared stopwatch. Each Trace method starts the stopwatch, sends the event only while a
 * listener is attached, and then stops the stopwatch, so elapsed time adds up across calls. Close
 * reports the total, then closes and detaches the listener, and later calls send nothing.
 */
using System;
using System.Globalization;

namespace SelleVan.Utilities.Logging
{
    /// <summary>
    /// Implements a <see cref="ITrace"/> object that permits to collect events.
    /// </summary>
    internal class TraceImplementation : ITrace
    {
        /// <summary>
        /// Non-null from construction until Close sets it to null.
        /// </summary>
        private IListener _listener;
        /// <summary>
        /// Never reset, so each Start/Stop pair adds to one running total that Close reports.
        /// </summary>
        private System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();

        public TraceImplementation(IListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            _listener = listener;
        }

        #region ITrace Members

        public void TraceInformation(string message)
        {
            _stopwatch.Start();
            // This guard is needed because Close sets the listener to null, after which the call
            // does nothing.
            if (_listener != null)
            {
                this.NotifyEvent(Level.Information, message, null);
            }
            _stopwatch.Stop();
        }

        public void TraceInformation(string format, params object[] args)
        {
            _stopwatch.Start();
            if (_listener != null)
            {
                // The invariant culture keeps numbers formatted the same under any user locale,
                // e.g. 1.5 stays "1.5" rather than "1,5".
                string message = string.Format(CultureInfo.InvariantCulture, format, args);
                this.NotifyEvent(Level.Information, message, null);
            }
            _stopwatch.Stop();
        }

        public void TraceWarning(string message)
        {
            _stopwatch.Start();
            if (_listener != null)
            {
                this.NotifyEvent(Level.Warning, message, null);
            }
            _stopwatch.Stop();
        }

        public void TraceWarning(string format, params object[] args)
        {
            _stopwatch.Start();
            if (_listener != null)
            {
                string message = string.Format(CultureInfo.InvariantCulture, format, args);
                this.NotifyEvent(Level.Warning, message, null);
            }
            _stopwatch.Stop();
        }

        public void TraceError(string message)
        {
            _stopwatch.Start();
            if (_listener != null)
            {
                this.NotifyEvent(Level.Error, message, null);
            }
            _stopwatch.Stop();
        }

        public void TraceError(string format, params object[] args)
        {
            _stopwatch.Start();
            if (_listener != null)
            {
                string message = string.Format(CultureInfo.InvariantCulture, format, args);
                this.NotifyEvent(Level.Error, message, null);
            }
            _stopwatch.Stop();
        }

        public void Close()
        {
            // This must run before the listener is detached, or the timing message would be
            // dropped. On a second Close the listener is already null, so nothing is sent.
            TraceInformation("{0} milliseconds used for tracing.", _stopwatch.ElapsedMilliseconds);

            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        #endregion

        /// <summary>
        /// Callers check the listener first. Every caller here passes a null exception.
        /// </summary>
        private void NotifyEvent(Level level, string message, Exception exception)
        {
            TraceEvent traceEvent = new TraceEvent(level, message, exception);
            _listener.AddEvent(traceEvent);
        }
    }
}
