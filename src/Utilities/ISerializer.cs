namespace SelleVan.Utilities {
    /// <summary>
    /// Interface for serialize.
    /// </summary>
    public interface ISerializer {

        /// <summary>
        /// Write the object to the stream.
        /// </summary>
        /// <param name="value">The object to write.</param>
        void Write( object value );
    }
}
