/*
 * Tag holding only a name, serialized as a version number followed by the name, so Read must
 * consume the values in that same order.
 */
using System;
using SelleVan.Common;

namespace SelleVan.Editing
{
    /// <summary>
    /// Represents a tag entry containing the tag name.
    /// </summary>
    public sealed class TagEntry : ISerializable
    {
        #region Interface

        public string Name { get; set; }
        public TagEntry(string name)
        {
            Name = name;
        }

        public TagEntry() { }

        #endregion


        #region ISerializable Members
        public float Version
        {
            get
            {
                return 1;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public void Write(ISerializer serializer)
        {
            serializer.Write(Version);
            serializer.Write(Name);
        }
        public void Read(IDeserializer deSerializer)
        {
            // The stored version is read and converted only to move past it, and its value is
            // discarded.
            Convert.ToDouble(deSerializer.Read());
            // A non-string value yields a null Name rather than an exception.
            Name = deSerializer.Read() as string;
        }
        #endregion
    }
} //namespace SelleVan.Editing
