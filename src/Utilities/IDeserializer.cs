namespace SelleVan.Utilities {
    /// <summary>
    /// Interface for deserialize.
    /// </summary>
    public interface IDeserializer {

        /// <summary>
        /// Read.
        /// </summary>
        /// <returns>The readed object from the stream.</returns>
        object Read();

        /// <summary>
        /// Reset.
        /// </summary>
        void Reset();
    }
}
