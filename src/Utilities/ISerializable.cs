/*
 * Contract for objects that save and restore themselves through an ISerializer and an
 * IDeserializer and report a format Version.
 */
namespace SelleVan.Utilities {

    /// <summary>
    /// Version has only a getter, so callers cannot set it.
    /// </summary>
    public interface ISerializable {
        /// <summary>
        /// Version.
        /// </summary>
        float Version { get; }

        /// <summary>
        /// Read serializable info from the stream.
        /// </summary>
        /// <param name="deSerializer">IDeserializer instance.</param>
        void Read( IDeserializer deSerializer );

        /// <summary>
        /// Write the serializable info to the stream.
        /// </summary>
        /// <param name="serializer">The ISerializer instance.</param>
        void Write( ISerializer serializer );
    }
}
