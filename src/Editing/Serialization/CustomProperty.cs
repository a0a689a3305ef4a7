/*
 * Serializable wrapper around a single EffectProperty; the constructor stamps Version with this
 * type's definition number, 1, which DefinitionVersion also reports.
 */
using System;
using System.Xml.Serialization;
using SelleVan.Common;

namespace SelleVan.Editing.Serialization
{
    public class CustomProperty : SerializableObject
    {
        private const int DEFINITIONVERSION = 1;

        public CustomProperty()
        {
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        public EffectProperty EffectProperty;
    }
}
