using System.Xml.Serialization;

namespace SelleVan.Common
{
    /// <summary>
    /// Base of the project file's data objects. Id links objects that refer to each other within
    /// one file; Version is the definition version the object was written with, so readers can
    /// tell older layouts apart (Version &gt;= n), while DefinitionVersion is the version this build
    /// writes. Both are written as attributes, like the other identifying values of the objects.
    /// </summary>
    public abstract class SerializableObject
    {
        [XmlAttribute]
        public int Id;

        [XmlAttribute]
        public int Version;

        [XmlIgnore]
        public abstract int DefinitionVersion { get; }
    }
}
