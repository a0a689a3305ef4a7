/*
 * Serializable video item adding a thumbnail position that defaults to 0. Construction assigns the
 * next IDProvider id and definition version 2, which DefinitionVersion reports.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class VideoItem : AVFileItem
    {
        private const int DEFINITIONVERSION = 2;

        [DefaultValue(0)]
        public long ThumbnailPos;

        public VideoItem()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
