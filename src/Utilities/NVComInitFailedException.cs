using System;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Exception raised when a COM component of the editor can't be initialized.
    /// </summary>
    [Serializable()]
    public class NVComInitFailedException : NVException
    {
        public NVComInitFailedException(string componentName, System.Exception inner)
            : base(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed to initialize {0}.", componentName), inner) { }
        protected NVComInitFailedException(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
