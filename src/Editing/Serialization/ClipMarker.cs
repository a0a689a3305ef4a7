/*
 * Serializable clip marker pairing a ClipMarkerType with a Position. Construction assigns the next
 * IDProvider id and definition version 2, which DefinitionVersion reports without being
 * serialized.
 */
using System;
using System.Xml.Serialization;

using SelleVan.Common;
using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class ClipMarker : SerializableObject
    {
        private const int DEFINITIONVERSION = 2;

        public ClipMarkerType MarkerType { get; set; }

        public double Position { get; set; }

        public ClipMarker()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
