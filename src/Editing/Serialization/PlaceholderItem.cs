/*
 * Serializable placeholder source item with a path, a default name, an asset index, a proxy visual
 * item and a zoom ratio defaulting to 1. Construction assigns the next IDProvider id and
 * definition version 1.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class PlaceholderItem : SourceItem
    {
        private const int DEFINITIONVERSION = 1;

        public string FullPath;

        public string DefaultFullName;

        public int AssetIndex;

        public VisualItem ProxyItem;

        [DefaultValue(1d)]
        public double ZoomRatio = 1;

        public PlaceholderItem()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
