using System;
using System.Collections;

namespace SelleVan.Utilities.Logging
{
    /// <summary>
    /// Trace listener for forwarding log to other listener.
    /// </summary>
    public class ForwardListener : IListener
    {
        /// <summary>
        /// Container of other listener.
        /// </summary>
        private ArrayList _listeners = new ArrayList();

        /// <summary>
        /// Add other listener.
        /// </summary>
        /// <param name="listener">Other listener.</param>
        public void Add(IListener listener)
        {
            lock (_listeners)
            {

                // Listeners are kept in insertion order and duplicates are not filtered, so adding
                // one twice makes it receive everything twice.
                _listeners.Add(listener);
            }
        }

        #region IListener Members

        /// <summary>
        /// Close all listeners.
        /// </summary>
        public void Close()
        {
            // Listeners stay in the list after closing, so later events are still passed to closed
            // listeners.
            lock (_listeners)
            {
                foreach (IListener listener in _listeners)
                {
                    listener.Close();
                }
            }
        }

        /// <summary>
        /// Add a trace event.
        /// </summary>
        /// <param name="traceEvent">Trace event.</param>
        public void AddEvent(TraceEvent traceEvent)
        {
            if (traceEvent == null)
            {
                throw new ArgumentNullException("traceEvent");
            }

            // Forwarding runs under the lock, so an Add from another thread waits until every
            // listener has received the event; a listener that throws stops delivery to the ones
            // after it.
            lock (_listeners)
            {
                foreach (IListener listener in _listeners)
                {
                    listener.AddEvent(traceEvent);
                }
            }
        }

        /// <summary>
        /// Add a trace message.
        /// </summary>
        /// <param name="message">Trace message.</param>
        public void AddMessage(string message)
        {
            // Null and empty messages are dropped silently, unlike a null event, which throws.
            if (message == null || message.Length == 0)
            {
                return;
            }

            lock (_listeners)
            {
                foreach (IListener listener in _listeners)
                {
                    listener.AddMessage(message);
                }
            }
        }

        /// <summary>
        /// Get name of trace listenr.
        /// </summary>
        public string Name
        {
            get { return "ForwardListener"; }
        }

        #endregion
    }
}
