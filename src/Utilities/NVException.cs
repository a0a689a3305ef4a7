/*
 * Declares NVException, the base of the editor's own exceptions, and the exceptions for an invalid
 * timeline and an invalid node; each constructor passes its arguments unchanged to NVException, so
 * callers can catch either type alone or both through that base.
 */
using System;

namespace SelleVan.Utilities
{
	[Serializable()]
	public class NVException : Exception
	{
		public NVException() : base() { }
		public NVException(string message) : base(message) { }
		public NVException(string message, System.Exception inner) : base(message, inner) { }
		protected NVException(System.Runtime.Serialization.SerializationInfo info,
							  System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }
	}

	[Serializable()]
	public class NVInvalidTimelineException : NVException
	{
		public NVInvalidTimelineException() : base() { }
		public NVInvalidTimelineException(string message) : base(message) { }
		public NVInvalidTimelineException(string message, System.Exception inner) : base(message, inner) { }
		/// <summary>
		/// Binary deserialization rebuilds the exception through this constructor, so it must stay
		/// for [Serializable] to work.
		/// </summary>
		protected NVInvalidTimelineException(System.Runtime.Serialization.SerializationInfo info,
										   System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }
	}

	[Serializable()]
	public class NVInvalidNodeException : NVException
	{
		public NVInvalidNodeException() : base() { }
		public NVInvalidNodeException(string message) : base(message) { }
		public NVInvalidNodeException(string message, System.Exception inner) : base(message, inner) { }
		/// <summary>
		/// Needed for the same deserialization path as the timeline exception.
		/// </summary>
		protected NVInvalidNodeException(System.Runtime.Serialization.SerializationInfo info,
										   System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }
	}
}
