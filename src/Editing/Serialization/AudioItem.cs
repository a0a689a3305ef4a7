/*
 * Serializable audio item with beat markers. A new instance takes the next IDProvider id and
 * stamps definition version 2, which DefinitionVersion reports.
 */
using System.Xml.Serialization;

using SelleVan.Editing.Serialization.Internal;


namespace SelleVan.Editing.Serialization
{
    public class AudioItem : AVFileItem
    {
        private const int DEFINITIONVERSION = 2;

        public BeatMarker[] BeatMarkers;

        public AudioItem()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
