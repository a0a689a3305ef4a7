/*
 * Serializable scene source item identified by a Guid attribute, with a thumbnail, a zoom ratio
 * defaulting to 1 and one embedded effect. Construction assigns the next IDProvider id and
 * definition version 2.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class SceneItem : SourceItem
    {
        private const int DEFINITIONVERSION = 2;

        [XmlAttribute]
        public Guid Guid;

        public string Thumbnail;

        [DefaultValue(1d)]
        public double ZoomRatio = 1;

        public EffectItem EmbedEffect;

        public SceneItem()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
