/*
 * Serializable beat marker holding one Position. Each new marker takes the next IDProvider id and
 * definition version 2.
 */
using System;
using System.Xml.Serialization;

using SelleVan.Common;
using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class BeatMarker : SerializableObject
    {
        private const int DEFINITIONVERSION = 2;

        public double Position { get; set; }

        public BeatMarker()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
