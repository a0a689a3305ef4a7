using System;
using System.Runtime.Serialization;

using SelleVan.Common;


namespace SelleVan.Assets
{
    /// <summary>
    /// Exception that raised when read/write a asset that is protected by DRM.
    /// </summary>
    [Serializable]
    public sealed class AssetProtectedByDRMException : NVException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetProtectedByDRMException"/> class with default parameters.
        /// </summary>
        public AssetProtectedByDRMException()
            : base("The asset pretected by DRM.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetProtectedByDRMException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message to be showed to user.</param>
        public AssetProtectedByDRMException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetProtectedByDRMException"/> class with a 
        /// specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message to be showed to user.</param>
        /// <param name="inner"> Exception that is the cause of the <see cref="AssetProtectedByDRMException"/> exception.</param>
        public AssetProtectedByDRMException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private AssetProtectedByDRMException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
