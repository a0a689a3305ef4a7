/*
 * Serializable composite source item holding a thumbnail, a zoom ratio and a table of nested
 * visual items. Construction assigns the next IDProvider id and definition version 1.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class CompositeItem : SourceItem
    {
        private const int DEFINITIONVERSION = 1;

        [DefaultValue(1d)]
        public double ZoomRatio = 1;
        
        public string Thumbnail;

        [DefaultValue(0)]
        public long ThumbnailPos;

        [DefaultValue(true)]
        public bool UseAlphaColorSpace = true;

        /// <summary>
        /// Serialized as a NestedItemsTable element with one LayerItems entry per inner array.
        /// </summary>
        [XmlArray("NestedItemsTable")]
        [XmlArrayItem("LayerItems")]
        public VisualItem[][] NestedItems;

        public CompositeItem()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
