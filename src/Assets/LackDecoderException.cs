using System;
using System.Runtime.Serialization;

using SelleVan.Common;
using SelleVan.AssetsManager;


namespace SelleVan.Assets
{
    /// <summary>
    /// Exception that raised if a decoder is missed.
    /// </summary>
    [Serializable]
    public sealed class LackDecoderException : NVException
    {
        ExternalDecoder _externalDecoder;
        /// <summary>
        /// Gets the external decoder.
        /// </summary>
        public ExternalDecoder ExternalDecoder { get { return _externalDecoder; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="LackDecoderException"/> class with default parameters.
        /// </summary>
        public LackDecoderException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LackDecoderException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message to be showed to user.</param>
        public LackDecoderException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LackDecoderException"/> class with a
        /// specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message to be showed to user.</param>
        /// <param name="innerException">Exception that is the cause of the <see cref="LackDecoderException"/> exception.</param>
        public LackDecoderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private LackDecoderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LackDecoderException"/> class with specific decoder and error message.
        /// </summary>
        /// <param name="externalDecoder">External decoder.</param>
        /// <param name="message">The error message to be showed to user.</param>
        public LackDecoderException(ExternalDecoder externalDecoder, string message)
            : base(message)
        {
            _externalDecoder = externalDecoder;
        }
    }
}
