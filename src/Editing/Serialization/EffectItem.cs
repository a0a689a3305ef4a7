/*
 * Serializable effect with a type, Guid, sub id, effect settings, key frames, interpolation and a
 * zoom ratio. Construction assigns the next IDProvider id and definition version 3.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using SelleVan.AssetsManager;
using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class EffectItem : VisualItem
    {
        private const int DEFINITIONVERSION = 3;

        [XmlAttribute]
        public MediaTypes Type;

        [XmlAttribute]
        public Guid Guid;

        /// <summary>
        /// XmlSerializer omits fields equal to their DefaultValue. Each initializer, such as -1
        /// here, must match the attribute so that a missing element reads back as the same value.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(-1)]
        public int SubId = -1;

        [DefaultValue(false)]
        public bool IsKeyFrameEnable;

        [DefaultValue(0)]
        public int Priority;

        [DefaultValue(false)]
        public bool IsPropertyExpanded;

        [DefaultValue(false)]
        public bool IsApplyToAll;

        [DefaultValue(true)]
        public bool IsVisible = true;

        public EffectType EffectType;

        public EffectProperty EffectProperty;

        public KeyFrameProperty[] KeyFrameProperties;

        [DefaultValue(InterpolateMethod.Linear)]
        public InterpolateMethod InterpolateMethod = InterpolateMethod.Linear;

        [DefaultValue(1d)]
        public double ZoomRatio = 1;

        public string CustomName;

        public EffectItem()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
