/*
 * Serializable text source item with subtitle start and end times defaulting to -1, text settings,
 * a custom name and a Guid attribute. Construction assigns the next IDProvider id and definition
 * version 5.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using SelleVan.AssetsManager;
using SelleVan.Editing.Serialization.Internal;

namespace SelleVan.Editing.Serialization
{
    public class TextItem : SourceItem
    {
        private const int DEFINITIONVERSION = 5;

        [DefaultValue(-1)]
        public long SubtitleStartTime = -1;

        [DefaultValue(-1)]
        public long SubtitleEndTime = -1;

        public bool IsPropertyExpanded;

        public bool IsNeeVisible;

        public EffectProperty TextProperty;

        public string CustomName;

        private Guid _giud = Guid.Empty;

        [XmlAttribute]
        public Guid Guid
        {
            get { return _giud; }
            // The setter maps SingleLineText to StaticText, so a stored or loaded item never holds
            // SingleLineText.
            set
            {
                if (value == EffectGuids.SingleLineText)
                    _giud = EffectGuids.StaticText;
                else
                    _giud = value;
            }
        }

        public TextItem()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        [XmlIgnore]
        public override int DefinitionVersion => DEFINITIONVERSION;
    }
}
