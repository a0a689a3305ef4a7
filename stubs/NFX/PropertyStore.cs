// Stand-in for the NFX effect engine's parameter store (COM): property configs, static sets, keyframe managers and typed properties, held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace NFX
{
    #region Enums and structs

    /// <summary>
    /// The editor picks its property class from the part after the last '_' of the name.
    /// </summary>
    public enum FXPropertyType
    {
        FXPropertyType_Bool,
        FXPropertyType_Long,
        FXPropertyType_Double,
        FXPropertyType_Enum,
        FXPropertyType_Text,
        FXPropertyType_Color,
        FXPropertyType_Frame,
        FXPropertyType_Position,
        // The older name of the frame (file path) type; declared after it, so ToString gives FXPropertyType_Frame.
        FXFilePath = FXPropertyType_Frame
    }

    public enum FXInterpolateMethod
    {
        cLinearMethod,
        cJumpMethod,
        cCatmullRomMethod,
        cCatmullRomIgnoringRelativeTimeMethod
    }

    public enum FXTextAlignment
    {
        TEXTALIGNMENT_NONE,
        LEFT,
        CENTER,
        RIGHT
    }

    public enum FXTextFillMode
    {
        FILLMODE_NONE,
        FILLMODE_PURECOLOR,
        FILLMODE_GRADIENTCOLOR,
        FILLMODE_TEXTURE
    }

    /// <summary>fontStyle: 1 bold, 2 italic, 4 underline, 8 strike-out.</summary>
    public struct FXFontInfo
    {
        public string fontName;
        public uint fontSize;
        public uint fontStyle;
    }

    public struct FXTextParameter
    {
        public FXTextFillMode fillMode;
        public uint color;
        public uint gradientColor;
        public double gradientAngle;
        public double opacity;
        public int tileTex;
        public FXTextFillMode shadowFillMode;
        public uint shadowColor;
        public uint shadowGradientColor;
        public double shadowGradientAngle;
        public double shadowAngle;
        public double shadowDistance;
        public double shadowOpacity;
        public double shadowSmooth;
        public FXTextFillMode outlineFillMode;
        public uint outlineColor;
        public uint outlineGradientColor;
        public double outlineGradientAngle;
        public double outlineThickness;
        public double outlineOpacity;
        public int outlineTileTex;
        public FXFontInfo fontInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LOGFONTW
    {
        public int lfHeight;
        public int lfWidth;
        public int lfEscapement;
        public int lfOrientation;
        public int lfWeight;
        public byte lfItalic;
        public byte lfUnderline;
        public byte lfStrikeOut;
        public byte lfCharSet;
        public byte lfOutPrecision;
        public byte lfClipPrecision;
        public byte lfQuality;
        public byte lfPitchAndFamily;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public ushort[] lfFaceName;
    }

    #endregion

    #region Interfaces

    public interface IFXProperty
    {
        int NameID { get; }
        string Name { get; }
        FXInterpolateMethod InterpolateMethodType { get; set; }
        FXPropertyType PropertyType { get; }
    }

    public interface IFXPropertyBool : IFXProperty
    {
        bool Value { get; set; }
    }

    public interface IFXPropertyLong : IFXProperty
    {
        int Value { get; set; }
        int ValueMin { get; }
        int ValueMax { get; }
        int ValueStep { get; }
    }

    public interface IFXPropertyDouble : IFXProperty
    {
        double Value { get; set; }
        double ValueMin { get; }
        double ValueMax { get; }
    }

    public interface IFXPropertyEnum : IFXProperty
    {
        int Index { get; set; }
        uint ValueCount { get; }
        /// <summary>The string id (see IFXPropertyConfig.GetString) of the value at index.</summary>
        int GetValueItem(int index);
    }

    public interface IFXPropertyColor : IFXProperty
    {
        uint Value { get; set; }
    }

    public interface IFXPropertyFrame : IFXProperty
    {
        string FilePath { get; set; }
    }

    public interface IFXPropertyPosition : IFXProperty
    {
        double X { get; set; }
        double Y { get; set; }
        double MinX { get; }
        double MaxX { get; }
        double MinY { get; }
        double MaxY { get; }
    }

    public interface IFXPropertyText : IFXProperty
    {
        string Text { get; set; }
        bool IsMultiline { get; set; }
        FXTextAlignment Alignment { get; set; }
        FXTextParameter Parameter { get; set; }
        string BodyTexture { get; set; }
        string OutlineTexture { get; set; }
    }

    /// <summary>
    /// GetProperty hands out a copy and SetProperty stores a copy, so a change reaches the set only
    /// through SetProperty.
    /// </summary>
    public interface IFXPropertySet
    {
        uint PropertyCount { get; }
        IFXProperty GetProperty(uint index);
        void SetProperty(uint index, IFXProperty property);
    }

    public interface IFXStaticPropertySet : IFXPropertySet
    {
    }

    /// <summary>A keyframe: the values at a relative position (0..1) of the effect.</summary>
    public interface IFXDynamicPropertySet : IFXPropertySet
    {
        double Position { get; set; }
    }

    public interface IFXDynamicPropertyManager
    {
        uint DynamicPropertySetCount { get; }
        /// <summary>The keyframe at index, in order of position.</summary>
        IFXDynamicPropertySet GetDynamicPropertySet(uint index);
        /// <summary>The values at the position (those of the keyframe before it), not added as a keyframe.</summary>
        IFXDynamicPropertySet GetDynamicPropertySetByPosition(double position);
        /// <summary>Adds a keyframe at the position with the values there (or returns the one there).</summary>
        IFXDynamicPropertySet CreateDynamicPropertySet(double position);
        void RemoveDynamicPropertySet(IFXDynamicPropertySet set);
        void CopyFrom(IFXDynamicPropertyManager manager);
    }

    public interface IFXPropertyConfig
    {
        string GetString(int id);
        IFXStaticPropertySet StaticPropertySet { get; }
        IFXDynamicPropertyManager DynamicPropertyManager { get; }
        /// <summary>Length of one effect cycle, in 100-ns units.</summary>
        long Cycle { get; set; }
        void CopyFrom(IFXPropertyConfig config);
    }

    public interface IFXPropertyConfigEx : IFXPropertyConfig
    {
        /// <summary>The keyframe manager of one parameter group (index 0 is DynamicPropertyManager).</summary>
        IFXDynamicPropertyManager GetDynamicPropertyManager(uint index);
    }

    #endregion

    #region Properties

    public abstract class FXPropertyClass : IFXProperty
    {
        [XmlAttribute]
        public int NameID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public FXInterpolateMethod InterpolateMethodType { get; set; }

        [XmlIgnore]
        public abstract FXPropertyType PropertyType { get; }

        public virtual FXPropertyClass Clone()
        {
            return (FXPropertyClass)MemberwiseClone();
        }
    }

    public class FXPropertyBoolClass : FXPropertyClass, IFXPropertyBool
    {
        [XmlAttribute]
        public bool Value { get; set; }

        public override FXPropertyType PropertyType => FXPropertyType.FXPropertyType_Bool;
    }

    public class FXPropertyLongClass : FXPropertyClass, IFXPropertyLong
    {
        [XmlAttribute]
        public int Value { get; set; }
        [XmlAttribute]
        public int ValueMin { get; set; }
        [XmlAttribute]
        public int ValueMax { get; set; }
        [XmlAttribute]
        public int ValueStep { get; set; }

        public override FXPropertyType PropertyType => FXPropertyType.FXPropertyType_Long;
    }

    public class FXPropertyDoubleClass : FXPropertyClass, IFXPropertyDouble
    {
        [XmlAttribute]
        public double Value { get; set; }
        [XmlAttribute]
        public double ValueMin { get; set; }
        [XmlAttribute]
        public double ValueMax { get; set; }

        public override FXPropertyType PropertyType => FXPropertyType.FXPropertyType_Double;
    }

    public class FXPropertyEnumClass : FXPropertyClass, IFXPropertyEnum
    {
        [XmlAttribute]
        public int Index { get; set; }

        /// <summary>String ids of the values, in order.</summary>
        public int[] ValueItems { get; set; } = new int[0];

        public uint ValueCount
        {
            get { return (uint)ValueItems.Length; }
        }

        public int GetValueItem(int index)
        {
            return ValueItems[index];
        }

        public override FXPropertyType PropertyType => FXPropertyType.FXPropertyType_Enum;
    }

    public class FXPropertyColorClass : FXPropertyClass, IFXPropertyColor
    {
        [XmlAttribute]
        public uint Value { get; set; }

        public override FXPropertyType PropertyType => FXPropertyType.FXPropertyType_Color;
    }

    public class FXPropertyFrameClass : FXPropertyClass, IFXPropertyFrame
    {
        [XmlAttribute]
        public string FilePath { get; set; }

        public override FXPropertyType PropertyType => FXPropertyType.FXPropertyType_Frame;
    }

    public class FXPropertyPositionClass : FXPropertyClass, IFXPropertyPosition
    {
        [XmlAttribute]
        public double X { get; set; }
        [XmlAttribute]
        public double Y { get; set; }
        [XmlAttribute]
        public double MinX { get; set; }
        [XmlAttribute]
        public double MaxX { get; set; }
        [XmlAttribute]
        public double MinY { get; set; }
        [XmlAttribute]
        public double MaxY { get; set; }

        public override FXPropertyType PropertyType => FXPropertyType.FXPropertyType_Position;
    }

    public class FXPropertyTextClass : FXPropertyClass, IFXPropertyText
    {
        [XmlAttribute]
        public string Text { get; set; }
        [XmlAttribute]
        public bool IsMultiline { get; set; }
        [XmlAttribute]
        public FXTextAlignment Alignment { get; set; }
        public FXTextParameter Parameter { get; set; }
        [XmlAttribute]
        public string BodyTexture { get; set; }
        [XmlAttribute]
        public string OutlineTexture { get; set; }

        public override FXPropertyType PropertyType => FXPropertyType.FXPropertyType_Text;
    }

    #endregion

    #region Sets, keyframe managers, config

    public abstract class FXPropertySetClass : IFXPropertySet
    {
        [XmlElement("Bool", typeof(FXPropertyBoolClass))]
        [XmlElement("Long", typeof(FXPropertyLongClass))]
        [XmlElement("Double", typeof(FXPropertyDoubleClass))]
        [XmlElement("Enum", typeof(FXPropertyEnumClass))]
        [XmlElement("Text", typeof(FXPropertyTextClass))]
        [XmlElement("Color", typeof(FXPropertyColorClass))]
        [XmlElement("Frame", typeof(FXPropertyFrameClass))]
        [XmlElement("Position", typeof(FXPropertyPositionClass))]
        public List<FXPropertyClass> Properties { get; set; } = new List<FXPropertyClass>();

        public uint PropertyCount
        {
            get { return (uint)Properties.Count; }
        }

        public IFXProperty GetProperty(uint index)
        {
            return Properties[(int)index].Clone();
        }

        /// <summary>The property must be of the kind that stands at index.</summary>
        public void SetProperty(uint index, IFXProperty property)
        {
            FXPropertyClass value = property as FXPropertyClass;
            if (value == null || value.GetType() != Properties[(int)index].GetType())
                throw new ArgumentException("Not a property of the kind at " + index, "property");
            Properties[(int)index] = value.Clone();
        }
    }

    public class FXStaticPropertySetClass : FXPropertySetClass, IFXStaticPropertySet
    {
        internal FXStaticPropertySetClass Clone()
        {
            return new FXStaticPropertySetClass { Properties = Properties.Select(p => p.Clone()).ToList() };
        }
    }

    public class FXDynamicPropertySetClass : FXPropertySetClass, IFXDynamicPropertySet
    {
        [XmlAttribute]
        public double Position { get; set; }

        internal FXDynamicPropertySetClass Clone()
        {
            return new FXDynamicPropertySetClass { Position = Position, Properties = Properties.Select(p => p.Clone()).ToList() };
        }
    }

    public class FXDynamicPropertyManagerClass : IFXDynamicPropertyManager
    {
        [XmlAttribute]
        public uint Index { get; set; }

        /// <summary>The keyframes; kept in order of position whenever they are read by index.</summary>
        [XmlElement("Set")]
        public List<FXDynamicPropertySetClass> Sets { get; set; } = new List<FXDynamicPropertySetClass>();

        public uint DynamicPropertySetCount
        {
            get { return (uint)Sets.Count; }
        }

        public IFXDynamicPropertySet GetDynamicPropertySet(uint index)
        {
            // The default keyframe at 0 is there even for an effect that declares no parameter.
            if (Sets.Count == 0)
                Sets.Add(new FXDynamicPropertySetClass());
            Sets = Sets.OrderBy(s => s.Position).ToList();
            return Sets[(int)index];
        }

        public IFXDynamicPropertySet GetDynamicPropertySetByPosition(double position)
        {
            return (IFXDynamicPropertySet)Sets.FirstOrDefault(s => s.Position == position) ?? Interpolate(position);
        }

        public IFXDynamicPropertySet CreateDynamicPropertySet(double position)
        {
            FXDynamicPropertySetClass set = Sets.FirstOrDefault(s => s.Position == position);
            if (set == null)
            {
                set = Interpolate(position);
                Sets.Add(set);
            }
            return set;
        }

        public void RemoveDynamicPropertySet(IFXDynamicPropertySet set)
        {
            Sets.Remove(set as FXDynamicPropertySetClass);
        }

        public void CopyFrom(IFXDynamicPropertyManager manager)
        {
            Sets = ((FXDynamicPropertyManagerClass)manager).Sets.Select(s => s.Clone()).ToList();
        }

        /// <summary>
        /// The values at position: those of the keyframe before it; before the first keyframe, the
        /// first one's values.
        /// </summary>
        private FXDynamicPropertySetClass Interpolate(double position)
        {
            FXDynamicPropertySetClass before = Sets.Where(s => s.Position <= position).OrderBy(s => s.Position).LastOrDefault();
            FXDynamicPropertySetClass after = Sets.Where(s => s.Position > position).OrderBy(s => s.Position).FirstOrDefault();
            FXDynamicPropertySetClass result = (before ?? after)?.Clone() ?? new FXDynamicPropertySetClass();
            result.Position = position;
            return result;
        }
    }

    public class FXConfigString
    {
        [XmlAttribute]
        public int Id { get; set; }
        [XmlAttribute]
        public string Text { get; set; }
    }

    /// <summary>
    /// One effect's parameters. It starts empty: the definitions come from the effect packages, so
    /// it holds what is put into it (by the editor, a copy or a saved timeline).
    /// </summary>
    [XmlRoot("PropertyConfig")]
    public class FXPropertyConfigClass : IFXPropertyConfigEx
    {
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(FXPropertyConfigClass));

        [XmlAttribute]
        public long Cycle { get; set; }

        /// <summary>The names of the properties and enum values, by string id.</summary>
        [XmlElement("String")]
        public List<FXConfigString> Strings { get; set; } = new List<FXConfigString>();

        public FXStaticPropertySetClass Static { get; set; } = new FXStaticPropertySetClass();

        [XmlElement("Manager")]
        public List<FXDynamicPropertyManagerClass> Managers { get; set; } = new List<FXDynamicPropertyManagerClass>();

        /// <summary>Null for an id that no string has.</summary>
        public string GetString(int id)
        {
            return Strings.Where(s => s.Id == id).Select(s => s.Text).FirstOrDefault();
        }

        [XmlIgnore]
        public IFXStaticPropertySet StaticPropertySet
        {
            get { return Static; }
        }

        [XmlIgnore]
        public IFXDynamicPropertyManager DynamicPropertyManager
        {
            get { return GetDynamicPropertyManager(0); }
        }

        public IFXDynamicPropertyManager GetDynamicPropertyManager(uint index)
        {
            FXDynamicPropertyManagerClass manager = Managers.FirstOrDefault(m => m.Index == index);
            if (manager == null)
            {
                manager = new FXDynamicPropertyManagerClass { Index = index };
                Managers.Add(manager);
            }
            return manager;
        }

        /// <summary>Replaces all content with a deep copy of the other config's.</summary>
        public void CopyFrom(IFXPropertyConfig config)
        {
            FXPropertyConfigClass other = (FXPropertyConfigClass)config;
            Cycle = other.Cycle;
            Strings = other.Strings.Select(s => new FXConfigString { Id = s.Id, Text = s.Text }).ToList();
            Static = other.Static.Clone();
            Managers = other.Managers.Select(m => new FXDynamicPropertyManagerClass { Index = m.Index, Sets = m.Sets.Select(s => s.Clone()).ToList() }).ToList();
        }

        /// <summary>The whole config as one element named PropertyConfig (for a saved timeline).</summary>
        internal static XElement ToXml(IFXPropertyConfig config)
        {
            var document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                s_serializer.Serialize(writer, config);
            }
            return document.Root;
        }

        /// <summary>A config read back from what ToXml wrote.</summary>
        internal static FXPropertyConfigClass FromXml(XElement element)
        {
            using (var reader = element.CreateReader())
            {
                return (FXPropertyConfigClass)s_serializer.Deserialize(reader);
            }
        }
    }

    #endregion
}
