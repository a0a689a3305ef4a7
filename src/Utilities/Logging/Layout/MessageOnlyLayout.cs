/*
 * Formats each trace event as one line made of the bracketed timestamp followed by the message,
 * with a header naming both columns and a footer that closes the trace.
 */
using System;
using System.IO;

namespace SelleVan.Utilities.Logging.Layout
{
	/// <summary>
	/// MessageOnlyLayout, implementing ILayout interface, formats the output according to
    /// the following pattern:
	///
	/// -------------------------------------------------------------------------------------
	/// Time           Message
	/// [timestamp] message
	/// End of trace
	/// -------------------------------------------------------------------------------------
	/// </summary>
    public class MessageOnlyLayout : ILayout
    {
        public MessageOnlyLayout() {}
		
        public void Format(TextWriter writer, TraceEvent traceEvent) {
            // Only the event is checked for null; the writer is used as given.
            if (traceEvent == null) {
                throw new ArgumentNullException("traceEvent");
            }
			writer.Write("[");
			// The timestamp text comes from DateFormatter, so its format is set there.
			DateFormatter.Format(writer, traceEvent.Timestamp);
			writer.Write("] ");
			writer.Write(traceEvent.Message);
            writer.WriteLine();
        }

		public string Header {
			get {
				return "Time           Message";
			}
		}
		
		public string Footer {
			get {
				return "End of trace";
			}
		}
	}

}
