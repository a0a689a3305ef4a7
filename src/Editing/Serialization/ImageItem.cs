/*
 * Serializable image source item storing a full path. Construction assigns the next IDProvider id
 * and definition version 2.
 */
using System.Xml.Serialization;

using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class ImageItem : SourceItem
    {
        private const int DEFINITIONVERSION = 2;

        public string FullPath;

        public ImageItem()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
