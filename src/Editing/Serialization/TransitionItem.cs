/*
 * Serializable transition with a type, Guid, sub id, transition kind, alignment, settings and
 * interpolation method. Construction assigns the next IDProvider id and definition version 2.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using SelleVan.AssetsManager;
using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class TransitionItem : VisualItem
    {
        private const int DEFINITIONVERSION = 2;

        [XmlAttribute]
        public MediaTypes Type;

        [XmlAttribute]
        public Guid Guid;

        [XmlAttribute]
        [DefaultValue(-1)]
        public int SubId = -1;

        [DefaultValue(false)]
        public bool IsPropertyExpanded;

        /// <summary>
        /// IsVisible and SubId have initializers that match their DefaultValue attributes, so
        /// omitted XML elements read back as true and -1.
        /// </summary>
        [DefaultValue(true)]
        public bool IsVisible = true;

        public TransitionType TransitionType;

        public TransitionAlignment Alignment;

        public EffectProperty TransitionProperty;

        [DefaultValue(InterpolateMethod.Linear)]
        public InterpolateMethod InterpolateMethod = InterpolateMethod.Linear;

        public string CustomName;

        public TransitionItem()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
