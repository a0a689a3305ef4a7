using System;

namespace SelleVan.Utilities
{
    /// <summary>
    /// Represents a reference to a delegate.
    /// </summary>
    public interface IDelegateReference
    {
        /// <summary>
        /// Gets the referenced delegate.
        /// </summary>
        Delegate Target { get; }
    }
}
