using System;
using System.Runtime.Serialization;

using SelleVan.Common;
using Ellemex.License;


namespace SelleVan.Assets
{
    /// <summary>
    /// Exception that raised if the license associated limitation is needed to be activated.
    /// </summary>
    [Serializable]
    public sealed class LimitationActiveRequiredException : NVException
    {
        private LicenseLimitationId _id;
        /// <summary>
        /// Gets or sets the license limitation id.
        /// </summary>
        public LicenseLimitationId ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitationActiveRequiredException"/> class with default parameters.
        /// </summary>
        public LimitationActiveRequiredException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitationActiveRequiredException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message to be showed to user.</param>
        public LimitationActiveRequiredException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitationActiveRequiredException"/> class with a
        /// specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message to be showed to user.</param>
        /// <param name="innerException">Exception that is the cause of the <see cref="LimitationActiveRequiredException"/> exception.</param>
        public LimitationActiveRequiredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private LimitationActiveRequiredException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitationActiveRequiredException"/> class with license limitation id and message.
        /// </summary>
        /// <param name="id">The license limitation id.</param>
        /// <param name="message">The error message to be showed to user.</param>
        public LimitationActiveRequiredException(LicenseLimitationId id, string message)
            : base(message)
        {
            _id = id;
        }
    }
}
