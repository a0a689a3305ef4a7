/*
 * Defines the XML-serializable data for effect parameters. An EffectProperty holds an array of
 * typed FXProperty values plus an interpolation method, and KeyFrameProperty adds a timeline
 * position to that. Each concrete FXProperty subclass carries one kind of value, and its
 * constructor takes an Id from IDProvider.NewID and sets Version to its own DEFINITIONVERSION. The
 * XmlInclude list on EffectProperty tells XmlSerializer which FXProperty subclasses may appear in
 * Properties, so that a reader can rebuild the right subclass for each element.
 */
using SelleVan.Editing.Serialization.Internal;
using SelleVan.Common;
using NFX;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelleVan.Editing.Serialization
{
    /// <summary>
    /// XmlSerializer recognizes derived types only when it has been told about them, so an
    /// FXProperty subclass that is missing from this list cannot be written into or read back from
    /// Properties.
    /// </summary>
    [XmlInclude(typeof(FXProperty))]
    [XmlInclude(typeof(FXPropertyBool))]
    [XmlInclude(typeof(FXPropertyDouble))]
    [XmlInclude(typeof(FXPropertyColor))]
    [XmlInclude(typeof(FXPropertyEnum))]
    [XmlInclude(typeof(FXPropertyFrame))]
    [XmlInclude(typeof(FXPropertyLong))]
    [XmlInclude(typeof(FXPropertySpeed))]
    [XmlInclude(typeof(FXPropertyPosition))]
    [XmlInclude(typeof(FXPropertyScale))]
    [XmlInclude(typeof(FXPropertyText))]
    public class EffectProperty : SerializableObject
    {
        /// <summary>
        /// The constructor stores this value in Version, and DefinitionVersion reports it;
        /// KeyFrameProperty declares its own constant with the same value.
        /// </summary>
        private const int DEFINITIONVERSION = 1;

        // effect property array
        public FXProperty[] Properties;

        /// <summary>
        /// The DefaultValue matches the initializer, so XmlSerializer omits the element when the
        /// value is Linear, and a document that lacks the element leaves the field at Linear.
        /// </summary>
        [DefaultValue(InterpolateMethod.Linear)]
        public InterpolateMethod InterpolateMethod = InterpolateMethod.Linear;

        public EffectProperty()
        {
            // Runs for every instance, including instances the deserializer creates, so each
            // object receives an Id from IDProvider before any stored values are applied.
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    /// <summary>
    /// An EffectProperty tied to a point on the timeline through Position. It does not override
    /// DefinitionVersion, so that property returns EffectProperty's value.
    /// </summary>
    public class KeyFrameProperty : EffectProperty
    {
        private const int DEFINITIONVERSION = 1;

        /// <summary>
        /// This field has no DefaultValue, so it is written even when it is zero.
        /// </summary>
        public long Position;

        public KeyFrameProperty()
        {
            // Runs after the EffectProperty constructor, so these assignments replace the Id and
            // Version that were already set there.
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }
    }


    #region FXProperty derived class

    // Base Class.
    [XmlType("Property")]
    public abstract class FXProperty : SerializableObject
    {
        public string Name;

        public FXPropertyType Type;

        /// <summary>
        /// Written as an XML attribute on the property element rather than as a child element, and
        /// left out entirely when it is 0.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public uint Index;
        /// <summary>
        /// Follows the same omit-when-Linear rule as EffectProperty.InterpolateMethod, but holds a
        /// separate value for each property.
        /// </summary>
        [DefaultValue(InterpolateMethod.Linear)]
        public InterpolateMethod InterpolateMethod = InterpolateMethod.Linear;
    }

    public class FXPropertyBool : FXProperty
    {
        private const int DEFINITIONVERSION = 1;

        /// <summary>
        /// A false value is omitted from the XML and comes back as false when read, because false
        /// is also the field's own default.
        /// </summary>
        [DefaultValue(false)]
        public bool Value;

        public FXPropertyBool()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    public class FXPropertyColor : FXProperty
    {
        private const int DEFINITIONVERSION = 1;

        /// <summary>
        /// Holds a single packed uint; it has no DefaultValue, so it is always written, including
        /// when it is 0.
        /// </summary>
        public uint Value;
        
        public FXPropertyColor()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    public class FXPropertyDouble : FXProperty
    {
        private const int DEFINITIONVERSION = 1;

        [DefaultValue(0.0)]
        public double Value;

        public FXPropertyDouble()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    public class FXPropertyEnum : FXProperty
    {
        private const int DEFINITIONVERSION = 1;

        /// <summary>
        /// Holds the enum's underlying integer rather than an enum type, so any Int32 round-trips
        /// unchanged.
        /// </summary>
        public Int32 Value;

        public FXPropertyEnum()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    public class FXPropertyFrame : FXProperty
    {
        /// <summary>
        /// Set to 2 for this type, while most sibling types stay at 1; the constructor copies it
        /// into Version.
        /// </summary>
        private const int DEFINITIONVERSION = 2;

        public string Value;
        
        /// <summary>
        /// PositionX, PositionY and ScaleFactor are each omitted from the XML when they are 0.0,
        /// and they read back as 0.0 when absent.
        /// </summary>
        [DefaultValue(0.0)]
        public double PositionX;
        
        [DefaultValue(0.0)]
        public double PositionY;
        
        [DefaultValue(0.0)]
        public double ScaleFactor;

        public string MTContent;

        public FXPropertyFrame()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    public class FXPropertyLong : FXProperty
    {
        private const int DEFINITIONVERSION = 1;

        /// <summary>
        /// The initializer and DefaultValue agree at 100, so a value of 100 is not written and a
        /// missing element yields 100; a value of 0 is always written explicitly.
        /// </summary>
        [DefaultValue(100)]
        public int Value = 100;

        public FXPropertyLong()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    public class FXPropertyPosition : FXProperty
    {
        private const int DEFINITIONVERSION = 1;

        /// <summary>
        /// Both coordinates start at 0.5 and are omitted when they equal it; for example, a
        /// position of (0.5, 0.25) writes only ValueY.
        /// </summary>
        [DefaultValue(0.5)]
        public double ValueX = 0.5;

        [DefaultValue(0.5)]
        public double ValueY = 0.5;
        
        public FXPropertyPosition()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    public class FXPropertyScale : FXProperty
    {
        private const int DEFINITIONVERSION = 1;

        /// <summary>
        /// IsProportion, Horizontal, Vertical and PresetTemplate each match their DefaultValue, so
        /// a freshly constructed scale writes none of them.
        /// </summary>
        [DefaultValue(true)]
        public bool IsProportion = true;

        [DefaultValue(100.0)]
        public double Horizontal = 100.0;

        [DefaultValue(100.0)]
        public double Vertical = 100.0;

        /// <summary>
        /// Written only when it differs from -1; when the element is absent, the field stays at -1.
        /// </summary>
        [DefaultValue(-1)]
        public int PresetTemplate = -1;

        public FXPropertyScale()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    public class FXPropertyText : FXProperty
    {
        private const int DEFINITIONVERSION = 2;

        #region Text
        public string Value;

        #endregion Text

        #region Fill

        public TextFillMode FillMode;

        /// <summary>
        /// None of the text fields carry a DefaultValue, so every one of them is written on each
        /// serialization; initializers such as this one take effect only for new objects and for
        /// elements missing from a document.
        /// </summary>
        public uint Color = (uint)0x00FFFFFF;

        public double Opacity = 1;

        public uint GradientColor;

        public double GradientAngle = 0;

        public string Texture;

        public bool IsMultiLine;

        /// <summary>
        /// 0 : Centered
        /// 1 : Tiled
        /// </summary>
        public int TileTex;

        #endregion Fill

        #region Font

        public LOGFONT Font;

        public FXFontInfo FontInfo;

        #endregion Font

        #region Shadow

        public TextFillMode ShadowFillMode;

        public uint ShadowColor;

        public uint ShadowGradientColor;

        public double ShadowGradientAngle;

        public double ShadowAngle;

        public double ShadowDistance;

        public double ShadowOpacity;

        public double ShadowSmooth;

        #endregion  Shadow

        #region Outline

        public TextFillMode OutlineFillMode;

        public uint OutlineColor = (uint)0x0000FF00;

        public double OutlineOpacity = 1;

        public uint OutlineGradientColor;

        public double OutlineGradientAngle;

        public double OutlineThickness;

        public string OutlineTexture;

        public int OutlineTileTex;

        #endregion Outline


        /// <summary>
        /// Starts as Center; like the other text fields, it is always written.
        /// </summary>
        public TextAlignment Alignment = TextAlignment.Center;

        public FXPropertyText()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    /// <summary>
    /// Adds preset flags to a text property. The empty constructor still runs FXPropertyText's
    /// constructor, which sets Id and Version, and DefinitionVersion is inherited, so presets
    /// report 2.
    /// </summary>
    public class FXPropertyTextPreSetting : FXPropertyText
    {
        #region predefined states

        public bool IsCustom;

        public string Thumbnails;

        #endregion

        public FXPropertyTextPreSetting() 
        {
        }
    }

    public class FXPropertySpeed : FXProperty
    {
        private const int DEFINITIONVERSION = 1;

        [DefaultValue(TrackOperateMode.All)]
        public TrackOperateMode FillMode;

        /// <summary>
        /// The initializer and DefaultValue agree on RetainPitch, so that value is omitted on write
        /// and restored on read.
        /// </summary>
        [DefaultValue(LinkedAudioBehavior.RetainPitch)]
        public LinkedAudioBehavior LinkedAudioBehavior = LinkedAudioBehavior.RetainPitch;

        public FXPropertySpeed()
        {
            Id = IDProvider.NewID();
            Version = DEFINITIONVERSION;
        }

        #region SerializableObject implementation

        [XmlIgnore]
        public override int DefinitionVersion { get { return DEFINITIONVERSION; } }

        #endregion
    }

    #endregion FXProperty derived class
}
