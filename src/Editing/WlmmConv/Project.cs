/*
 * Describes an XML project document as a tree of plain classes for XmlSerializer. A Project holds
 * media items, a list of extents (clips and selectors), placeholder bindings, bound properties and
 * a log of theme operations. Extents in turn carry effects, transitions and bound properties, and
 * effects and transitions carry bound properties of their own. Polymorphic arrays choose each
 * concrete type by element name through XmlArrayItem attributes, and every scalar field is an XML
 * attribute named exactly as the field is written.
 */
using System.Xml.Serialization;

namespace SelleVan.Editing.WlmmConv
{
    #region Effects, Transitions


    /// <summary>
    /// Common base for bound properties. Name is an attribute shared by every variant, and the
    /// concrete type is chosen by the element names in the XmlArrayItem tables below.
    /// </summary>
    public abstract class BoundPropertyBase
    {
        [XmlAttribute] public string Name;
    }

    public class BoundPropertyBool : BoundPropertyBase
    {
        [XmlAttribute] public bool Value;
    }

    public class BoundPropertyFloat : BoundPropertyBase
    {
        [XmlAttribute] public double Value;
    }

    public class BoundPropertyInteger : BoundPropertyBase
    {
        [XmlAttribute] public int Value;
    }

    public class BoundPropertyString : BoundPropertyBase
    {
        [XmlAttribute] public string Value;
    }

    /// <summary>
    /// Item types for the two set variants; they derive from nothing and carry only a Value
    /// attribute.
    /// </summary>
    public class BoundPropertyStringElement
    {
        [XmlAttribute] public string Value;
    }

    public class BoundPropertyFloatElement
    {
        [XmlAttribute] public double Value;
    }

    public class BoundPropertyStringSet : BoundPropertyBase
    {
        /// <summary>
        /// XmlElement places each item directly under the set's own element with no wrapper, and
        /// each item is named BoundPropertyStringElement.
        /// </summary>
        [XmlElement("BoundPropertyStringElement")] public BoundPropertyStringElement[] Value;
    }

    public class BoundPropertyFloatSet : BoundPropertyBase
    {
        [XmlElement("BoundPropertyFloatElement")] public BoundPropertyFloatElement[] Value;
    }

    public abstract class EffectBase
    {
        /// <summary>
        /// Maps each child element name to a concrete type. BoundPropertyInteger is read from
        /// elements named BoundPropertyInt, not from its class name. The same table is repeated on
        /// Extent and on Project, so a new bound-property type has to be added in each place that
        /// should accept it.
        /// </summary>
        [XmlArrayItem(typeof(BoundPropertyBool), ElementName = "BoundPropertyBool")]
        [XmlArrayItem(typeof(BoundPropertyFloat), ElementName = "BoundPropertyFloat")]
        [XmlArrayItem(typeof(BoundPropertyInteger), ElementName = "BoundPropertyInt")]
        [XmlArrayItem(typeof(BoundPropertyString), ElementName = "BoundPropertyString")]
        [XmlArrayItem(typeof(BoundPropertyStringSet), ElementName = "BoundPropertyStringSet")]
        [XmlArrayItem(typeof(BoundPropertyFloatSet), ElementName = "BoundPropertyFloatSet")]
        public BoundPropertyBase[] BoundProperties;
    }

    public class TextEffect : EffectBase
    {
        /// <summary>
        /// Attribute names follow the field names verbatim, so the lowercase initial here is what
        /// appears in the XML.
        /// </summary>
        [XmlAttribute] public string effectTemplateID;

        [XmlAttribute] public int TextScriptId;
    }

    public class ShaderEffect : EffectBase
    {
        [XmlAttribute] public string effectTemplateID;
    }

    public class ShapeEffect : EffectBase
    {
        [XmlAttribute] public string effectTemplateID;
    }

    public class PanAndZoomShapeEffect : EffectBase
    {
        [XmlAttribute] public string effectTemplateID;
    }

    public class AudioEffect : EffectBase
    {
        [XmlAttribute] public string effectTemplateID;
    }

    /// <summary>
    /// Transitions derive from EffectBase, so they also carry a BoundProperties array, alongside
    /// their own duration attribute.
    /// </summary>
    public abstract class TransitionBase : EffectBase
    {
        [XmlAttribute] public double duration;
    }

    public class ShapeTransition : TransitionBase
    {
        [XmlAttribute] public string effectTemplateID;
    }

    public class ShaderTransition : TransitionBase
    {
        [XmlAttribute] public string effectTemplateID;
    }

    #endregion

    #region MonolithicThemeOperations


    /// <summary>
    /// Empty base; the element name inside ThemeOperationLog alone decides which operation an
    /// element denotes.
    /// </summary>
    public abstract class MonolithicThemeOperation
    {
    }

    public class MTOMakeAssetBkgrdForTitleCredit : MonolithicThemeOperation
    {
        [XmlAttribute] public int NewImageExtentID;
    }

    public class MTOMoveVisualTrackExtent : MonolithicThemeOperation
    {
        [XmlAttribute] public int MovedExtentID;
        [XmlAttribute] public int MovedFromPosition;
        [XmlAttribute] public int MovedToPosition;
    }

    #endregion

    #region Extents

    /// <summary>
    /// Base for every item in Project.Extents. Each extent has an integer extentID and a gapBefore
    /// attribute, plus effects, transitions and bound properties held in wrapped arrays.
    /// </summary>
    public abstract class Extent
    {
        [XmlAttribute] public int extentID;
        [XmlAttribute] public double gapBefore;

        [XmlArrayItem(typeof(TextEffect), ElementName = "TextEffect")]
        [XmlArrayItem(typeof(ShaderEffect), ElementName = "ShaderEffect")]
        [XmlArrayItem(typeof(ShapeEffect), ElementName = "ShapeEffect")]
        [XmlArrayItem(typeof(PanAndZoomShapeEffect), ElementName = "PanAndZoomShapeEffect")]
        [XmlArrayItem(typeof(AudioEffect), ElementName = "AudioEffect")]
        public EffectBase[] Effects;

        /// <summary>
        /// Transition elements reuse the names ShapeEffect and ShaderEffect. Because this table
        /// belongs to the Transitions array, those names yield ShapeTransition and ShaderTransition
        /// here, while under Effects the same names yield ShapeEffect and ShaderEffect.
        /// </summary>
        [XmlArrayItem(typeof(ShapeTransition), ElementName = "ShapeEffect")]
        [XmlArrayItem(typeof(ShaderTransition), ElementName = "ShaderEffect")]
        public TransitionBase[] Transitions;

        [XmlArrayItem(typeof(BoundPropertyBool), ElementName = "BoundPropertyBool")]
        [XmlArrayItem(typeof(BoundPropertyFloat), ElementName = "BoundPropertyFloat")]
        [XmlArrayItem(typeof(BoundPropertyInteger), ElementName = "BoundPropertyInt")]
        [XmlArrayItem(typeof(BoundPropertyString), ElementName = "BoundPropertyString")]
        [XmlArrayItem(typeof(BoundPropertyStringSet), ElementName = "BoundPropertyStringSet")]
        [XmlArrayItem(typeof(BoundPropertyFloatSet), ElementName = "BoundPropertyFloatSet")]
        public BoundPropertyBase[] BoundProperties;
    }

    public class AudioClip : Extent
    {
        [XmlAttribute] public int mediaItemID;

        [XmlAttribute] public double inTime;

        [XmlAttribute] public double outTime;

        [XmlAttribute] public double speed;
    }

    public class ExtentRef
    {
        [XmlAttribute] public int id;
    }

    public class ExtentSelector : Extent
    {
        /// <summary>
        /// Has no XmlArrayItem, so each entry inside the ExtentRefs wrapper is an element named
        /// ExtentRef that carries an id attribute.
        /// </summary>
        public ExtentRef[] ExtentRefs;
        [XmlAttribute] public bool primaryTrack;
    }

    public class ImageClip : Extent
    {
        [XmlAttribute] public double duration;

        [XmlAttribute] public int mediaItemID;
    }

    public class TitleClip : Extent
    {
        [XmlAttribute] public double duration;
    }

    /// <summary>
    /// Has the same attribute set as AudioClip but is a separate type, chosen by the VideoClip
    /// element name.
    /// </summary>
    public class VideoClip : Extent
    {
        [XmlAttribute] public int mediaItemID;

        [XmlAttribute] public double inTime;

        [XmlAttribute] public double outTime;

        [XmlAttribute] public double speed;
    }

    #endregion

    public class MediaItem
    {
        [XmlAttribute] public int id;
        [XmlAttribute] public string filePath;
        [XmlAttribute] public int arWidth;
        [XmlAttribute] public int arHeight;
        [XmlAttribute] public double duration;
        [XmlAttribute] public string songTitle;
        [XmlAttribute] public string songArtist;
        [XmlAttribute] public string songAlbum;
    }

    public class BoundPlaceholder
    {
        [XmlAttribute] public string placeholderID;
        [XmlAttribute] public int extentID;
    }

    public class ThemeOperationLog
    {
        [XmlAttribute] public int themeID;

        [XmlArrayItem(typeof(MTOMakeAssetBkgrdForTitleCredit), ElementName = "MTOMakeAssetBkgrdForTitleCredit")]
        [XmlArrayItem(typeof(MTOMoveVisualTrackExtent), ElementName = "MTOMoveVisualTrackExtent")]
        public MonolithicThemeOperation[] MonolithicThemeOperations;
    }

    /// <summary>
    /// Has no XmlRoot attribute, so the root element is named Project after the class.
    /// </summary>
    public class Project
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public int version;
        [XmlAttribute] public string templateID;
        [XmlAttribute] public int themeId;

        public MediaItem[] MediaItems;

        /// <summary>
        /// Extent subtypes are told apart only by element name; an element in this array with any
        /// name other than the five listed is not turned into an Extent.
        /// </summary>
        [XmlArrayItem(typeof(ExtentSelector), ElementName = "ExtentSelector")]
        [XmlArrayItem(typeof(AudioClip), ElementName = "AudioClip")]
        [XmlArrayItem(typeof(ImageClip), ElementName = "ImageClip")]
        [XmlArrayItem(typeof(TitleClip), ElementName = "TitleClip")]
        [XmlArrayItem(typeof(VideoClip), ElementName = "VideoClip")]
        public Extent[] Extents;

        public BoundPlaceholder[] BoundPlaceholders;

        [XmlArrayItem(typeof(BoundPropertyBool), ElementName = "BoundPropertyBool")]
        [XmlArrayItem(typeof(BoundPropertyFloat), ElementName = "BoundPropertyFloat")]
        [XmlArrayItem(typeof(BoundPropertyInteger), ElementName = "BoundPropertyInt")]
        [XmlArrayItem(typeof(BoundPropertyString), ElementName = "BoundPropertyString")]
        [XmlArrayItem(typeof(BoundPropertyStringSet), ElementName = "BoundPropertyStringSet")]
        [XmlArrayItem(typeof(BoundPropertyFloatSet), ElementName = "BoundPropertyFloatSet")]
        public BoundPropertyBase[] BoundProperties;

        public ThemeOperationLog ThemeOperationLog;
    }
}
