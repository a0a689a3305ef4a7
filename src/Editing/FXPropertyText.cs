/*
 * Holds the text, alignment, font and the body, shadow and outline fill settings of one text-type
 * effect property, plus Default copies of most of them taken when first loaded. LoadFromNee reads
 * the engine-side IFXPropertyText and its FXTextParameter into fields and defaults. SyncToNee
 * writes the fields back and stores the property in the owning set at _neeIndex. Public setters
 * record an undo step and notify only on a real change, so SyncValueFrom and Deserialize are
 * undoable, while the constructors and LoadFromNee, which write fields directly, are not.
 * Serialize and Deserialize map the same fields to the serialized form, rebuilding FontInfo for
 * old versions.
 */
using VisionShapes = SelleVan.Common;

using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Runtime.CompilerServices;

using SelleVan.Utilities.UndoRedo;
using SelleVan.Common;

using NFX;


namespace SelleVan.Editing
{
    /// <summary>
    /// This class represents a text property of an effect.
    /// </summary>
    public class FXPropertyText : FXProperty
    {
        #region Public Members

        #region Value Property

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The inequality test keeps a no-op assignment, such as setting the same text
                // again, from adding an undo step or raising PropertyChanged. C# string !=
                // compares contents, so an equal but separate string instance also counts as
                // unchanged.
                if (_value != value)
                {
                    // The undo step is recorded before the field is overwritten, because the old
                    // value passed here is read from _value. Swapping this line with the
                    // assignment below would record the new value as both old and new.
                    ObjectUndoUnit.SetProperty(this, "Value", _value, value); 

                    _value = value;
                    // Notification comes last so that listeners reading Value see the new text.
                    // The name passed must match the property name exactly for bindings to pick it
                    // up.
                    NotifyPropertyChanged("Value");
                }
            }
        }

        #endregion

        #region FillMode Property

        /// <summary>
        /// Gets or sets the texture type.
        /// </summary>
        public TextFillMode FillMode
        {
            get
            {
                return _fillMode;
            }
            set
            {
                // Same pattern as Value: compare, record undo with the old value, assign, notify.
                // FillMode is not one of the settings IsModified compares, so changing it does not
                // by itself affect that comparison.
                if (_fillMode != value)
                {
                    ObjectUndoUnit.SetProperty(this, "FillMode", _fillMode, value);

                    _fillMode = value;
                    NotifyPropertyChanged("FillMode");
                }
            }
        }

        #endregion

        #region Color Property

        /// <summary>
        /// Gets or sets the texture color.
        /// </summary>
        public uint Color
        {
            get
            {
                return _color;
            }
            set
            {
                // Color is one of the few settings IsModified compares with its default
                // (DefaultColor), using exact equality since it is a uint.
                if (_color != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Color", _color, value);

                    _color = value;
                    NotifyPropertyChanged("Color");
                }
            }
        }

        #endregion

        #region GradientColor Property

        /// <summary>
        /// Gets or sets the texture gradient color.
        /// </summary>
        public uint GradientColor
        {
            get
            {
                return _gradientColor;
            }
            set
            {
                if (_gradientColor != value)
                {
                    ObjectUndoUnit.SetProperty(this, "GradientColor", _gradientColor, value);

                    _gradientColor = value;
                    NotifyPropertyChanged("GradientColor");
                }
            }
        }

        #endregion

        #region GradientAngle Property

        /// <summary>
        /// Gets or sets the texture gradient angle.
        /// </summary>
        public double GradientAngle
        {
            get
            {
                return _gradientAngle;
            }
            set
            {
                // Doubles are compared exactly here, so even 45.0 versus 45.0000001 creates an
                // undo step. IsModified compares some other doubles with DoubleUtilities.AreClose
                // instead.
                if (_gradientAngle != value)
                {
                    ObjectUndoUnit.SetProperty(this, "GradientAngle", _gradientAngle, value);

                    _gradientAngle = value;
                    NotifyPropertyChanged("GradientAngle");
                }
            }
        }

        #endregion

        #region Opacity Property

        /// <summary>
        /// Gets or sets the texture opacity.
        /// </summary>
        public double Opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                if (_opacity != value)
                {
                    // Opacity is stored as given with no range enforced here, and it reaches
                    // param.opacity unchanged in SyncToNee.
                    ObjectUndoUnit.SetProperty(this, "Opacity", _opacity, value);

                    _opacity = value;
                    NotifyPropertyChanged("Opacity");
                }
            }
        }

        #endregion

        #region Texture Property

        /// <summary>
        /// Gets or sets the texture id.
        /// </summary>
        public string Texture
        {
            get
            {
                return _texture;
            }
            set
            {
                if (_texture != value)
                {
                    // On the engine side Texture maps to pt.BodyTexture rather than to a field of
                    // FXTextParameter.
                    ObjectUndoUnit.SetProperty(this, "Texture", _texture, value);

                    _texture = value;
                    NotifyPropertyChanged("Texture");
                }
            }
        }

        #endregion

        #region TileTex Property

        /// <summary>
        /// Gets or sets the texture tilings.
        /// </summary>
        public int TileTex
        {
            get
            {
                return _tileTex;
            }
            set
            {
                if (_tileTex != value)
                {
                    // TileTex and OutlineTileTex are plain ints with no range check here; whatever
                    // is set is passed unchanged to the parameter block in SyncToNee.
                    ObjectUndoUnit.SetProperty(this, "TileTex", _tileTex, value);

                    _tileTex = value;
                    NotifyPropertyChanged("TileTex");
                }
            }
        }

        #endregion

        #region OutlineTileTex Property

        /// <summary>
        /// Gets or sets the texture tilings.
        /// </summary>
        public int OutlineTileTex
        {
            get
            {
                return _outlineTileTex;
            }
            set
            {
                if (_outlineTileTex != value)
                {
                    ObjectUndoUnit.SetProperty(this, "OutlineTileTex", _outlineTileTex, value);

                    _outlineTileTex = value;
                    NotifyPropertyChanged("OutlineTileTex");
                }
            }
        }

        #endregion
        #region MultiLine Property

        /// <summary>
        /// Gets the text multiline setting.
        /// </summary>
        public bool IsMultiLine
        {
            // IsMultiLine has no setter. The flag comes only from LoadFromNee or the copy
            // constructor, so SyncValueFrom and Deserialize leave it as it was.
            get
            {
                return _bMultiLine;
            }
        }

        #endregion

        #region ShadowFillMode Property

        /// <summary>
        /// Gets or sets the texture type.
        /// </summary>
        public TextFillMode ShadowFillMode
        {
            get
            {
                return _shadowFillMode;
            }
            set
            {
                if (_shadowFillMode != value)
                {
                    // Shadow settings follow the same compare, record, assign, notify order as the
                    // body settings. In SyncToNee each one is sent to the matching shadow field of
                    // FXTextParameter.
                    ObjectUndoUnit.SetProperty(this, "ShadowFillMode", _shadowFillMode, value);

                   _shadowFillMode = value;
                    NotifyPropertyChanged("ShadowFillMode");
                }
            }
        }

        #endregion

        #region ShadowColor Property

        /// <summary>
        /// Gets or sets the texture color.
        /// </summary>
        public uint ShadowColor
        {
            get
            {
                return _shadowColor;
            }
            set
            {
                if (_shadowColor != value)
                {
                    ObjectUndoUnit.SetProperty(this, "ShadowColor", _shadowColor, value);
                    _shadowColor = value;
                    NotifyPropertyChanged("ShadowColor");
                }
            }
        }

        #endregion

        #region ShadowGradientColor Property

        /// <summary>
        /// Gets or sets the texture gradient color.
        /// </summary>
        public uint ShadowGradientColor
        {
            get
            {
                return _shadowGradientColor;
            }
            set
            {
                if (_shadowGradientColor != value)
                {
                    ObjectUndoUnit.SetProperty(this, "ShadowGradientColor", _shadowGradientColor, value);

                    _shadowGradientColor = value;
                    NotifyPropertyChanged("ShadowGradientColor");
                }
            }
        }

        #endregion

        #region ShadowGradientAngle Property

        /// <summary>
        /// Gets or sets the gradient angle.
        /// </summary>
        public double ShadowGradientAngle
        {
            get
            {
                return _shadowGradientAngle;
            }
            set
            {
                if (_shadowGradientAngle != value)
                {
                    ObjectUndoUnit.SetProperty(this, "ShadowGradientAngle", _shadowGradientAngle, value);

                    _shadowGradientAngle = value;
                    NotifyPropertyChanged("ShadowGradientAngle");
                }
            }
        }

        #endregion

        #region ShadowAngle Property

        /// <summary>
        /// Gets or sets the shadow angle.
        /// </summary>
        public double ShadowAngle
        {
            get
            {
                return _shadowAngle;
            }
            set
            {
                if (_shadowAngle != value)
                {
                    // ShadowAngle, ShadowDistance and ShadowOpacity are the shadow settings that
                    // IsModified checks against their defaults, using DoubleUtilities.AreClose
                    // rather than exact equality.
                    ObjectUndoUnit.SetProperty(this, "ShadowAngle", _shadowAngle, value);

                    _shadowAngle = value;
                    NotifyPropertyChanged("ShadowAngle");
                }
            }
        }

        #endregion

        #region ShadowDistance Property

        /// <summary>
        /// Gets or sets the shadow distance.
        /// </summary>
        public double ShadowDistance
        {
            get
            {
                return _shadowDistance;
            }
            set
            {
                if (_shadowDistance != value)
                {
                    ObjectUndoUnit.SetProperty(this, "ShadowDistance", _shadowDistance, value);

                    _shadowDistance = value;
                    NotifyPropertyChanged("ShadowDistance");
                }
            }
        }

        #endregion

        #region ShadowOpacity Property

        /// <summary>
        /// Gets or sets the shadow opacity.
        /// </summary>
        public double ShadowOpacity
        {
            get
            {
                return _shadowOpacity;
            }
            set
            {
                if (_shadowOpacity != value)
                {
                    ObjectUndoUnit.SetProperty(this, "ShadowOpacity", _shadowOpacity, value);

                    _shadowOpacity = value;
                    NotifyPropertyChanged("ShadowOpacity");
                }
            }
        }

        #endregion

        #region ShadowSmooth Property

        /// <summary>
        /// Gets or sets the shadow smooth factor.
        /// </summary>
        public double ShadowSmooth
        {
            get
            {
                return _shadowSmooth;
            }
            set
            {
                if (_shadowSmooth != value)
                {
                    // ShadowSmooth, like the other shadow doubles, is stored as given with no
                    // clamping in this class.
                    ObjectUndoUnit.SetProperty(this, "ShadowSmooth", _shadowSmooth, value);
                   
                    _shadowSmooth = value;
                    NotifyPropertyChanged("ShadowSmooth");
                }
            }
        }

        #endregion

        #region OutlineFillMode Property

        /// <summary>
        /// Gets or sets the texture type.
        /// </summary>
        public TextFillMode OutlineFillMode
        {
            get
            {
                return _outlineFillMode;
            }
            set
            {
                if (_outlineFillMode != value)
                {
                    // Outline settings mirror the body ones (fill mode, two colors, gradient
                    // angle, opacity, texture, tiling) and add OutlineThickness. They map to the
                    // outline fields of FXTextParameter.
                    ObjectUndoUnit.SetProperty(this, "OutlineFillMode", _outlineFillMode, value);

                    _outlineFillMode = value;
                    NotifyPropertyChanged("OutlineFillMode");
                }
            }
        }

        #endregion

        #region OutlineColor Property

        /// <summary>
        /// Gets or sets the texture color.
        /// </summary>
        public uint OutlineColor
        {
            get
            {
                return _outlineColor;
            }
            set
            {
                if (_outlineColor != value)
                {
                    ObjectUndoUnit.SetProperty(this, "OutlineColor", _outlineColor, value);

                    _outlineColor = value;
                    NotifyPropertyChanged("OutlineColor");
                }
            }
        }

        #endregion

        #region OutlineGradientColor Property

        /// <summary>
        /// Gets or sets the texture gradient color.
        /// </summary>
        public uint OutlineGradientColor
        {
            get
            {
                return _outlineGradientColor;
            }
            set
            {
                if (_outlineGradientColor != value)
                {
                    ObjectUndoUnit.SetProperty(this, "OutlineGradientColor", _outlineGradientColor, value);

                    _outlineGradientColor = value;
                    NotifyPropertyChanged("OutlineGradientColor");
                }
            }
        }

        #endregion

        #region OutlineGradientAngle Property

        /// <summary>
        /// Gets or sets the outline gradient angle.
        /// </summary>
        public double OutlineGradientAngle
        {
            get
            {
                return _outlineGradientAngle;
            }
            set
            {
                if (_outlineGradientAngle != value)
                {
                    ObjectUndoUnit.SetProperty(this, "OutlineGradientAngle", _outlineGradientAngle, value);

                    _outlineGradientAngle = value;
                    NotifyPropertyChanged("OutlineGradientAngle");
                }
            }
        }

        #endregion

        #region OutlineOpacity Property

        /// <summary>
        /// Gets or sets the texture opacity.
        /// </summary>
        public double OutlineOpacity
        {
            get
            {
                return _outlineOpacity;
            }
            set
            {
                if (_outlineOpacity != value)
                {
                    ObjectUndoUnit.SetProperty(this, "OutlineOpacity", _outlineOpacity, value);

                    _outlineOpacity = value;
                    NotifyPropertyChanged("OutlineOpacity");
                }
            }
        }

        #endregion

        #region OutlineThickness Property

        /// <summary>
        /// Gets or sets the outline thickness.
        /// </summary>
        public double OutlineThickness
        {
            get
            {
                return _outlineThickness;
            }
            set
            {
                if (_outlineThickness != value)
                {
                    // A thickness of zero or below is accepted like any other double; no check is
                    // made here.
                    ObjectUndoUnit.SetProperty(this, "OutlineThickness", _outlineThickness, value);

                    _outlineThickness = value;
                    NotifyPropertyChanged("OutlineThickness");
                }
            }
        }

        #endregion

        #region OutlineTexture Property

        /// <summary>
        /// Gets or sets the outline texture id.
        /// </summary>
        public string OutlineTexture
        {
            get
            {
                return _outlineTexture;
            }
            set
            {
                if (_outlineTexture != value)
                {
                    // OutlineTexture goes to pt.OutlineTexture on the engine side, not to the
                    // parameter block, just as Texture goes to pt.BodyTexture.
                    ObjectUndoUnit.SetProperty(this, "OutlineTexture", _outlineTexture, value);

                    _outlineTexture = value;
                    NotifyPropertyChanged("OutlineTexture");
                }
            }
        }

        #endregion

        #region FontInfo Property

        /// <summary>
        /// Gets or sets the font information.
        /// </summary>
        public FXFontInfo FontInfo
        {
            get
            {
                return _fontInfo;
            }
            set
            {
                // FXFontInfo is compared field by field on fontName, fontSize and fontStyle. Two
                // values that agree on these three are treated as equal and produce no undo step
                // or notification.
                if (_fontInfo.fontName != value.fontName ||
                    _fontInfo.fontSize != value.fontSize ||
                    _fontInfo.fontStyle != value.fontStyle)
                {
                    // The whole FXFontInfo value is recorded for undo, so undoing restores name,
                    // size and style together.
                    ObjectUndoUnit.SetProperty(this, "FontInfo", _fontInfo, value);

                    _fontInfo = value;
                    NotifyPropertyChanged("FontInfo");
                }
            }
        }

        #endregion

        #region Alignment Property

        /// <summary>
        /// Gets or sets the alignment.
        /// </summary>
        public TextAlignment Alignment
        {
            get
            {
                return _alignment;
            }
            set
            {
                if (_alignment != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Alignment", _alignment, value);

                    _alignment = value;
                    NotifyPropertyChanged("Alignment");
                }
            }
        }

        #endregion

        #region Default Value Property

        /// <summary>
        /// DefaultValue and the other Default properties are filled by LoadFromNee with the values
        /// read from the engine, and copied by the copy constructor. The public setters of this
        /// class never touch them, so they keep the loaded state for IsModified to compare against.
        /// </summary>
        public string DefaultValue { get; internal set; }

        #endregion

        #region Default MultiLine Property

        /// <summary>
        /// DefaultMultiLine is recorded and copied, but IsModified does not compare it.
        /// </summary>
        public bool DefaultMultiLine { get; internal set; }

        #endregion

        #region Default Shadow Fill Mode Property

        public TextFillMode DefaultShadowFillMode { get; internal set; }

        #endregion

        #region Default Shadow Color Property

        public uint DefaultShadowColor { get; internal set; }

        #endregion

        #region Default Shadow Gradient Color Property

        public uint DefaultShadowGradientColor { get; internal set; }

        #endregion

        #region Default Shadow Gradient Angle Property

        public double DefaultShadowGradientAngle { get; internal set; }

        #endregion

        #region Default Shadow Distance Property

        public double DefaultShadowDistance { get; internal set; }

        #endregion

        #region Default Shadow Angle Property

        public double DefaultShadowAngle { get; internal set; }

        #endregion

        #region Default Shadow Opacity Property

        public double DefaultShadowOpacity { get; internal set; }

        #endregion

        #region Default Shadow Smooth Property

        public double DefaultShadowSmooth { get; internal set; }

        #endregion

        #region Default Fill Mode Property

        public TextFillMode DefaultFillMode { get; internal set; }

        #endregion

        #region Default Color Property

        public uint DefaultColor { get; internal set; }

        #endregion

        #region Default Gradient Color Property

        public uint DefaultGradientColor { get; internal set; }

        #endregion

        #region Default Gradient Angle Property

        public double DefaultGradientAngle { get; internal set; }

        #endregion

        #region Default Opacity Property

        public double DefaultOpacity { get; internal set; }

        #endregion

        #region Default Texture Property

        public string DefaultTexture { get; internal set; }

        #endregion

        #region Default TileTex Property

        public int DefaultTileTex { get; internal set; }

        #endregion

        #region Default Outline TileTex Property

        public int DefaultOutlineTileTex { get; internal set; }

        #endregion
        #region Default OutlineFillMode Property

        public TextFillMode DefaultOutlineFillMode { get; internal set; }

        #endregion

        #region Default OutlineColor Property

        public uint DefaultOutlineColor { get; internal set; }

        #endregion

        #region Default OutlineGradientColor Property

        public uint DefaultOutlineGradientColor { get; internal set; }

        #endregion

        #region Default OutlineGradientAngle Property

        public double DefaultOutlineGradientAngle { get; internal set; }

        #endregion

        #region Default OutlineOpacity Property

        public double DefaultOutlineOpacity { get; internal set; }

        #endregion

        #region Default OutlineThickness Property

        public double DefaultOutlineThickness { get; internal set; }

        #endregion

        #region Default OutlineTexture Property

        public string DefaultOutlineTexture { get; internal set; }

        #endregion

        #region Default Alignment Property

        public TextAlignment DefaultAlignment { get; internal set; }

        #endregion

        #region IsModified Property

        /// <summary>
        /// Reports a change if the base class does, or if any of six settings differs from its
        /// default. Value, Color and Alignment are compared exactly; ShadowAngle, ShadowDistance
        /// and ShadowOpacity go through DoubleUtilities.AreClose. Other settings such as FillMode
        /// or OutlineColor do not take part, so editing only those leaves the result to the base
        /// class. Example: with ShadowDistance loaded as 4.0, setting it to 6.0 makes this true.
        /// </summary>
        public override bool IsModified
        {
            get
            {
                return base.IsModified ||
                    DefaultValue != Value ||
                    DefaultColor != _color || !DoubleUtilities.AreClose(DefaultShadowAngle, _shadowAngle) ||
                    !DoubleUtilities.AreClose(DefaultShadowDistance, _shadowDistance) || !DoubleUtilities.AreClose(DefaultShadowOpacity, _shadowOpacity) ||
                    DefaultAlignment != Alignment;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of FXPropertyText class.
        /// </summary>
        public FXPropertyText()
            : base()
        {
            // The parameterless constructor sets only the type. All text settings keep their field
            // defaults (null strings, zero numbers) until LoadFromNee or Deserialize fills them.
            _type = FXPropertyType.Text;
        }

        /// <summary>
        /// Initializes a new instance of FXPropertyText class.
        /// </summary>
        internal FXPropertyText(FXProperty fx)
            : base(fx)
        {
            // The source must be an FXPropertyText: for other types the as-cast yields null, and
            // the first member access below then throws a NullReferenceException.
            var copyFrom = fx as FXPropertyText;

            _type = FXPropertyType.Text;
            // Name, NeeIndex and the interpolation method are copied into the protected fields
            // directly, after base(fx) has run.
            _name = copyFrom.Name;
            _neeIndex = copyFrom.NeeIndex;
            _interplateMethod = copyFrom.InterpolateMethod;

            // Every setting is copied together with its default straight into the fields,
            // bypassing the setters. Cloning therefore records no undo steps and raises no
            // notifications, and the clone compares against the same defaults as the source.
            _alignment = copyFrom.Alignment;
            DefaultAlignment = copyFrom.DefaultAlignment;

            _value = copyFrom.Value;
            DefaultValue = copyFrom.DefaultValue;

            _fillMode = copyFrom.FillMode;
            DefaultFillMode = copyFrom.DefaultFillMode;

            _color = copyFrom.Color;
            DefaultColor = copyFrom.DefaultColor;

            _gradientColor = copyFrom.GradientColor;
            DefaultGradientColor = copyFrom.DefaultGradientColor;

            _gradientAngle = copyFrom.GradientAngle;
            DefaultGradientAngle = copyFrom.DefaultGradientAngle;

            _opacity = copyFrom.Opacity;
            DefaultOpacity = copyFrom.DefaultOpacity;

            _texture = copyFrom.Texture;
            DefaultTexture = copyFrom.DefaultTexture;

            _tileTex = copyFrom.TileTex;
            DefaultTileTex = copyFrom.DefaultTileTex;

            // The multiline flag can only be set here or in LoadFromNee, since IsMultiLine has no
            // setter.
            _bMultiLine = copyFrom.IsMultiLine;
            DefaultMultiLine = copyFrom.DefaultMultiLine;

            _shadowFillMode = copyFrom.ShadowFillMode;
            DefaultShadowFillMode = copyFrom.DefaultShadowFillMode;

            _shadowColor = copyFrom.ShadowColor;
            DefaultShadowColor = copyFrom.DefaultShadowColor;

            _shadowGradientColor = copyFrom.ShadowGradientColor;
            DefaultShadowGradientColor = copyFrom.DefaultShadowGradientColor;

            _shadowGradientAngle = copyFrom.ShadowGradientAngle;
            DefaultShadowGradientAngle = copyFrom.DefaultShadowGradientAngle;

            _shadowAngle = copyFrom.ShadowAngle;
            DefaultShadowAngle = copyFrom.DefaultShadowAngle;

            _shadowDistance = copyFrom.ShadowDistance;
            DefaultShadowDistance = copyFrom.DefaultShadowDistance;

            _shadowOpacity = copyFrom.ShadowOpacity;
            DefaultShadowOpacity = copyFrom.DefaultShadowOpacity;

            _shadowSmooth = copyFrom.ShadowSmooth;
            DefaultShadowSmooth = copyFrom.DefaultShadowSmooth;

            _outlineFillMode = copyFrom.OutlineFillMode;
            DefaultOutlineFillMode = copyFrom.DefaultOutlineFillMode;

            _outlineColor = copyFrom.OutlineColor;
            DefaultOutlineColor = copyFrom.DefaultOutlineColor;

            _outlineGradientColor = copyFrom.OutlineGradientColor;
            DefaultOutlineGradientColor = copyFrom.DefaultOutlineGradientColor;

            _outlineGradientAngle = copyFrom.OutlineGradientAngle;
            DefaultOutlineGradientAngle = copyFrom.DefaultOutlineGradientAngle;

            _outlineThickness = copyFrom.OutlineThickness;
            DefaultOutlineThickness = copyFrom.DefaultOutlineThickness;

            _outlineOpacity = copyFrom.OutlineOpacity;
            DefaultOutlineOpacity = copyFrom.DefaultOutlineOpacity;

            _outlineTexture = copyFrom.OutlineTexture;
            DefaultOutlineTexture = copyFrom.DefaultOutlineTexture;

            _outlineTileTex = copyFrom.OutlineTileTex;
            DefaultOutlineTileTex = copyFrom.DefaultOutlineTileTex;

            // FontInfo has no Default counterpart, so only the current value is copied.
            _fontInfo = copyFrom.FontInfo;

        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Reads the engine-side property into this object. Values go straight into fields, so no
        /// undo steps or notifications are produced. Each Default property is set equal to the
        /// value just read, which makes the settings IsModified compares start out unmodified.
        /// </summary>
        internal override void LoadFromNee()
        {
            // _fxProperty must implement IFXPropertyText; otherwise the explicit cast throws
            // InvalidCastException.
            var pt = (IFXPropertyText)_fxProperty;

            _value = pt.Text;
            DefaultValue = _value;

            _bMultiLine = pt.IsMultiline;
            DefaultMultiLine = _bMultiLine;

            // An engine alignment outside the four known ones becomes TextAlignment.None through
            // ConvertAlignmentFromNee.
            _alignment = ConvertAlignmentFromNee(pt.Alignment);
            DefaultAlignment = _alignment;

            // Most style values come from the FXTextParameter block. The text, multiline flag,
            // alignment and both texture ids are read from the property itself.
            FXTextParameter param = pt.Parameter;

            _fillMode = ConvertFillModeFromNee(param.fillMode);
            DefaultFillMode = _fillMode;

            _color = param.color;
            DefaultColor = _color;

            _gradientColor = param.gradientColor;
            DefaultGradientColor = _gradientColor;

            _gradientAngle = param.gradientAngle;
            DefaultGradientAngle = _gradientAngle;

            _opacity = param.opacity;
            DefaultOpacity = _opacity;

            // The body texture id is read from pt.BodyTexture, not from param.
            _texture = pt.BodyTexture;
            DefaultTexture = _texture;

            _tileTex = param.tileTex;
            DefaultTileTex = _tileTex;

            // Shadow and outline fill modes go through the same conversion as the body fill mode,
            // so an unknown engine value becomes None for all three.
            _shadowFillMode = ConvertFillModeFromNee(param.shadowFillMode);
            DefaultShadowFillMode = _shadowFillMode;

            _shadowColor = param.shadowColor;
            DefaultShadowColor = _shadowColor;

            _shadowGradientColor = param.shadowGradientColor;
            DefaultShadowGradientColor = _shadowGradientColor;

            _shadowGradientAngle = param.shadowGradientAngle;
            DefaultShadowGradientAngle = _shadowGradientAngle;

            _shadowAngle = param.shadowAngle;
            DefaultShadowAngle = _shadowAngle;

            _shadowDistance = param.shadowDistance;
            DefaultShadowDistance = _shadowDistance;

            _shadowOpacity = param.shadowOpacity;
            DefaultShadowOpacity = _shadowOpacity;

            _shadowSmooth = param.shadowSmooth;
            DefaultShadowSmooth = _shadowSmooth;

            _outlineFillMode = ConvertFillModeFromNee(param.outlineFillMode);
            DefaultOutlineFillMode = _outlineFillMode;

            _outlineColor = param.outlineColor;
            DefaultOutlineColor = _outlineColor;

            _outlineGradientColor = param.outlineGradientColor;
            DefaultOutlineGradientColor = _outlineGradientColor;

            _outlineGradientAngle = param.outlineGradientAngle;
            DefaultOutlineGradientAngle = _outlineGradientAngle;

            _outlineThickness = param.outlineThickness;
            DefaultOutlineThickness = _outlineThickness;

            _outlineOpacity = param.outlineOpacity;
            DefaultOutlineOpacity = _outlineOpacity;

            // The outline texture id, like the body one, comes from the property rather than from
            // param.
            _outlineTexture = pt.OutlineTexture;
            DefaultOutlineTexture = _outlineTexture;

            _outlineTileTex = param.outlineTileTex;
            DefaultOutlineTileTex = _outlineTileTex;

            // The font is read without setting a default, as there is no DefaultFontInfo.
            _fontInfo = param.fontInfo;
        }

        /// <summary>
        /// Writes the text and its style back to the engine property, the way LoadFromNee reads them.
        /// </summary>
        internal override void SyncToNee()
        {
            // SyncToNee needs a bound engine property. A negative _neeIndex or a null
            // _fxPropertySet leaves no slot to write to, so ArgumentException is thrown before
            // anything is changed.
            if (_neeIndex < 0 || _fxPropertySet == null)
                throw new ArgumentException();

            var pt = (IFXPropertyText)_fxProperty;

            // Text, alignment and both texture ids are set on the property object; the multiline
            // flag is not written back.
            pt.Text = _value;
            pt.Alignment = ConvertAlignmentToNee(_alignment);
            pt.BodyTexture = _texture;
            pt.OutlineTexture = _outlineTexture;

            // The parameter block is read into a local, edited, and then assigned back through
            // pt.Parameter. This way the engine property receives the new values even if the
            // getter hands out a copy.
            FXTextParameter param = pt.Parameter;
            // Fill modes pass through ConvertFillModeToNee, so any TextFillMode outside the four
            // named ones is written as FILLMODE_NONE.
            param.fillMode = ConvertFillModeToNee(_fillMode);
            param.color = _color;
            param.gradientColor = _gradientColor;
            param.gradientAngle = _gradientAngle;
            param.opacity = _opacity;
            param.tileTex = _tileTex;
            param.shadowFillMode = ConvertFillModeToNee(_shadowFillMode);
            param.shadowColor = _shadowColor;
            param.shadowGradientColor = _shadowGradientColor;
            param.shadowGradientAngle = _shadowGradientAngle;
            param.shadowAngle = _shadowAngle;
            param.shadowDistance = _shadowDistance;
            param.shadowOpacity = _shadowOpacity;
            param.shadowSmooth = _shadowSmooth;
            param.outlineFillMode = ConvertFillModeToNee(_outlineFillMode);
            param.outlineColor = _outlineColor;
            param.outlineGradientColor = _outlineGradientColor;
            param.outlineGradientAngle = _outlineGradientAngle;
            param.outlineThickness = _outlineThickness;
            param.outlineOpacity = _outlineOpacity;
            param.outlineTileTex = _outlineTileTex;
            param.fontInfo = _fontInfo;
            pt.Parameter = param;

            // The interpolation method is converted by the base class helper and set after the
            // parameter block.
            pt.InterpolateMethodType = base.ConvertToNee(_interplateMethod);
            // Storing through _fxPropertySet.SetProperty puts the edited property into the set at
            // _neeIndex; every edit above is made on pt first.
            _fxPropertySet.SetProperty(_neeIndex, (IFXProperty)pt);
        }

        /// <summary>
        /// Sets the text and the opacity of the background behind it, which is the first long
        /// property of the same property set (as for subtitles).
        /// </summary>
        internal void SetValueAndBackgroundOpacity(string value, int opacity)
        {
            // The text goes through the Value setter, so it is undoable and notifies listeners.
            Value = value;

            // With no PropertySet, only the text changes and opacity is ignored.
            if (PropertySet != null)
            {
                // The first FXPropertyLong found in PropertySet.Properties receives opacity. The
                // loop then stops, so later long properties are untouched; if there is none,
                // nothing besides the text changes.
                foreach (FXProperty property in PropertySet.Properties)
                {
                    FXPropertyLong backgroundOpacity = property as FXPropertyLong;
                    if (backgroundOpacity != null)
                    {
                        backgroundOpacity.Value = opacity;
                        break;
                    }
                }
            }
        }

        internal override void SyncValueFrom(FXProperty property)
        {
            // The direct cast throws InvalidCastException when property is not an FXPropertyText.
            var copyFrom = (FXPropertyText)property;

            // Every value is applied through its public setter, so only values that differ produce
            // an undo step and a PropertyChanged event. IsMultiLine and the Default values are not
            // copied.
            this.InterpolateMethod = copyFrom.InterpolateMethod;
            Alignment = copyFrom.Alignment;
            Value = copyFrom.Value;
            FillMode = copyFrom.FillMode;
            Color = copyFrom.Color;
            GradientColor = copyFrom.GradientColor;
            GradientAngle = copyFrom.GradientAngle;
            Opacity = copyFrom.Opacity;
            Texture = copyFrom.Texture;
            TileTex = copyFrom.TileTex;
            ShadowFillMode = copyFrom.ShadowFillMode;
            ShadowColor = copyFrom.ShadowColor;
            ShadowGradientColor = copyFrom.ShadowGradientColor;
            ShadowGradientAngle = copyFrom.ShadowGradientAngle;
            ShadowAngle = copyFrom.ShadowAngle;
            ShadowDistance = copyFrom.ShadowDistance;
            ShadowOpacity = copyFrom.ShadowOpacity;
            ShadowSmooth = copyFrom.ShadowSmooth;
            OutlineFillMode = copyFrom.OutlineFillMode;
            OutlineColor = copyFrom.OutlineColor;
            OutlineGradientColor = copyFrom.OutlineGradientColor;
            OutlineGradientAngle = copyFrom.OutlineGradientAngle;
            OutlineThickness = copyFrom.OutlineThickness;
            OutlineOpacity = copyFrom.OutlineOpacity;
            OutlineTexture = copyFrom.OutlineTexture;
            OutlineTileTex = copyFrom.OutlineTileTex;
            // FontInfo counts as changed only when name, size or style differ.
            FontInfo = copyFrom.FontInfo;
        }

        #endregion

        #region Clone

        /// <summary>
        /// Creates a clone of this instance.
        /// </summary>
        /// <returns>a clone</returns>
        public override object Clone()
        {
            // Cloning uses the internal copy constructor, so the clone carries the current values
            // and the defaults without any undo steps.
            return new FXPropertyText(this);
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Maps the engine alignment to the editor's TextAlignment one to one. Any value not
        /// listed, for example an out-of-range integer cast to the enum, falls back to None.
        /// </summary>
        public static TextAlignment ConvertAlignmentFromNee(FXTextAlignment alignment)
        {
            switch (alignment)
            {
                case FXTextAlignment.TEXTALIGNMENT_NONE:
                    return TextAlignment.None;

                case FXTextAlignment.LEFT:
                    return TextAlignment.Left;
                        
                case FXTextAlignment.CENTER:
                    return TextAlignment.Center;

                case FXTextAlignment.RIGHT:
                    return TextAlignment.Right;

                default:
                    return TextAlignment.None;
            }
        }

        /// <summary>
        /// The reverse of ConvertAlignmentFromNee, with unlisted values falling back to
        /// TEXTALIGNMENT_NONE. Converting a listed value one way and back returns the same value.
        /// </summary>
        public static FXTextAlignment ConvertAlignmentToNee(TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.None:
                    return FXTextAlignment.TEXTALIGNMENT_NONE;

                case TextAlignment.Left:
                    return FXTextAlignment.LEFT;

                case TextAlignment.Center:
                    return FXTextAlignment.CENTER;

                case TextAlignment.Right:
                    return FXTextAlignment.RIGHT;

                default:
                    return FXTextAlignment.TEXTALIGNMENT_NONE;
            }
        }

        /// <summary>
        /// Maps NONE to None, PURECOLOR to Pure, GRADIENTCOLOR to Gradient and TEXTURE to Texture;
        /// anything else becomes None.
        /// </summary>
        public static TextFillMode ConvertFillModeFromNee(FXTextFillMode fillMode)
        {
            switch (fillMode)
            {           
                case FXTextFillMode.FILLMODE_NONE:
                    return TextFillMode.None;

                case FXTextFillMode.FILLMODE_PURECOLOR:
                    return TextFillMode.Pure;

                case FXTextFillMode.FILLMODE_GRADIENTCOLOR:
                    return TextFillMode.Gradient;

                case FXTextFillMode.FILLMODE_TEXTURE:
                    return TextFillMode.Texture;

                default:
                    return TextFillMode.None;
            }
        }

        /// <summary>
        /// The inverse of ConvertFillModeFromNee. In SyncToNee the body, shadow and outline fill
        /// modes all pass through it.
        /// </summary>
        public static FXTextFillMode ConvertFillModeToNee(TextFillMode fillMode)
        {
            switch (fillMode)
            {
                case TextFillMode.None:
                    return FXTextFillMode.FILLMODE_NONE;

                case TextFillMode.Pure:
                    return FXTextFillMode.FILLMODE_PURECOLOR;

                case TextFillMode.Gradient:
                    return FXTextFillMode.FILLMODE_GRADIENTCOLOR;

                case TextFillMode.Texture:
                    return FXTextFillMode.FILLMODE_TEXTURE;

                default:
                    return FXTextFillMode.FILLMODE_NONE;
            }
        }

        #endregion

        #region Serialize Members

        /// <summary>
        /// The base class writes its fields first. The text-specific fields are then written only
        /// when the target is a Serialization.FXPropertyText; otherwise the call ends after the
        /// base part.
        /// </summary>
        internal override void Serialize(Serialization.FXProperty property)
        {
            base.Serialize(property);

            var fx = property as Serialization.FXPropertyText;
            if (fx != null)
            {
                fx.Value = _value;
                fx.Alignment = _alignment;

                fx.FillMode = _fillMode;
                fx.Color = _color;
                fx.GradientColor = _gradientColor;
                fx.GradientAngle = _gradientAngle;
                fx.Opacity = _opacity;
                fx.Texture = _texture;
                fx.TileTex = _tileTex;

                // The multiline flag is saved here. On load it is not assigned, since IsMultiLine
                // has no setter.
                fx.IsMultiLine = _bMultiLine;

                fx.ShadowFillMode = _shadowFillMode;
                fx.ShadowColor = _shadowColor;
                fx.ShadowGradientColor = _shadowGradientColor;
                fx.ShadowGradientAngle = _shadowGradientAngle;
                fx.ShadowAngle = _shadowAngle;
                fx.ShadowDistance = _shadowDistance;
                fx.ShadowOpacity = _shadowOpacity;
                fx.ShadowSmooth = _shadowSmooth;

                fx.OutlineFillMode = _outlineFillMode;
                fx.OutlineColor = _outlineColor;
                fx.OutlineGradientColor = _outlineGradientColor;
                fx.OutlineGradientAngle = _outlineGradientAngle;
                fx.OutlineOpacity = _outlineOpacity;
                fx.OutlineThickness = _outlineThickness;
                fx.OutlineTexture = _outlineTexture;
                fx.OutlineTileTex = _outlineTileTex;

                // FontInfo is written in the engine's own font form. Deserialize reads it back
                // this way only when fx.Version is greater than 1.
                fx.FontInfo = _fontInfo;
            }
        }

        /// <summary>
        /// Restores the base part first, then the text settings when the source is a
        /// Serialization.FXPropertyText. Unlike LoadFromNee, values go through the public setters,
        /// so each one that differs from the current value records an undo step and raises
        /// PropertyChanged. The Default values are left as they were, which lets IsModified report
        /// a loaded change.
        /// </summary>
        internal override void Deserialize(Serialization.FXProperty property)
        {
            base.Deserialize(property);

            var fx = property as Serialization.FXPropertyText;
            if (fx != null)
            {
                // Value and Alignment come first, then the body, shadow and outline settings. The
                // setters are independent, so the order only affects the sequence of undo steps
                // and notifications.
                Value = fx.Value;
                Alignment = fx.Alignment;

                FillMode = fx.FillMode;
                Color = fx.Color;
                GradientColor = fx.GradientColor;
                GradientAngle = fx.GradientAngle;
                Opacity = fx.Opacity;
                Texture = fx.Texture;
                TileTex = fx.TileTex;

                ShadowFillMode = fx.ShadowFillMode;
                ShadowColor = fx.ShadowColor;
                ShadowGradientColor = fx.ShadowGradientColor;
                ShadowGradientAngle = fx.ShadowGradientAngle;
                ShadowAngle = fx.ShadowAngle;
                ShadowDistance = fx.ShadowDistance;
                ShadowOpacity = fx.ShadowOpacity;
                ShadowSmooth = fx.ShadowSmooth;

                OutlineFillMode = fx.OutlineFillMode;
                OutlineColor = fx.OutlineColor;
                OutlineGradientColor = fx.OutlineGradientColor;
                OutlineGradientAngle = fx.OutlineGradientAngle;
                OutlineOpacity = fx.OutlineOpacity;
                OutlineThickness = fx.OutlineThickness;
                OutlineTexture = fx.OutlineTexture;
                OutlineTileTex = fx.OutlineTileTex;

                // Version 2 and later store an FXFontInfo directly. Version 1 or lower stores
                // fx.Font, whose field names follow the Win32 LOGFONT layout, and that has to be
                // converted.
                if (fx.Version > 1)
                {                  
                    FontInfo = fx.FontInfo;
                }
                else
                {
                    // Convert standard font to the effect engine's font.
                    FXFontInfo fontInfo = new FXFontInfo();
                    // Three face names are matched case-insensitively (the third argument to
                    // String.Compare is true) and replaced by their bold-named counterparts. Any
                    // other name is used as stored.
                    if (String.Compare(fx.Font.lfFaceName, "Caledo", true) == 0)
                    {
                        fontInfo.fontName = "Caledo Bold";
                    }
                    else if (String.Compare(fx.Font.lfFaceName, "Xolonium", true) == 0)
                    {
                        fontInfo.fontName = "Xolonium Bold";
                    }
                    else if (String.Compare(fx.Font.lfFaceName, "Comic Neue Angular", true) == 0)
                    {
                        fontInfo.fontName = "Comic Neue Angular Bold";
                    }
                    else
                    {
                        fontInfo.fontName = fx.Font.lfFaceName;
                    }

                    // LOGFONT heights may be negative, so the absolute value is taken: a stored
                    // lfHeight of -24 gives fontSize 24, as does 24.
                    fontInfo.fontSize = (uint)Math.Abs(fx.Font.lfHeight);
                    // Style flags start at zero and are ORed in below: 1 when lfWeight is above
                    // 500, 2 for italic, 4 for underline and 8 for strikeout. Example: weight 700
                    // with lfItalic 1 gives 1|2 = 3, while weight 400 with only lfUnderline 1
                    // gives 4.
                    fontInfo.fontStyle = 0;
					
                    // A weight of exactly 500 does not count as bold; only values above it set the
                    // 1 bit.
                    if (fx.Font.lfWeight > 500)
                    {
                        fontInfo.fontStyle |= 1;
                    }
                    // For italic, underline and strikeout, only a flag value of exactly 1 is
                    // treated as set.
                    if (fx.Font.lfItalic == 1)
                    {
                        fontInfo.fontStyle |= 2;
                    }
                    if (fx.Font.lfUnderline == 1)
                    {
                        fontInfo.fontStyle |= 4;
                    }
                    if (fx.Font.lfStrikeOut == 1)
                    {
                        fontInfo.fontStyle |= 8;
                    }

                    // The converted font is applied through the FontInfo setter, so it records an
                    // undo step if it differs from the current font.
                    FontInfo = fontInfo;
                }
            }
        }
        #endregion
        #endregion

        #region Protected Members

        /// <summary>
        /// The current font for the text. Unlike the other settings, it has no Default counterpart.
        /// </summary>
        protected FXFontInfo _fontInfo;
        
        /// <summary>
        /// The current text; DefaultValue holds the text as loaded from the engine.
        /// </summary>
        protected string _value;

        /// <summary>
        /// Backing field for the read-only IsMultiLine.
        /// </summary>
        protected bool _bMultiLine;

        /// <summary>
        /// Shadow settings, read from and written to the shadow fields of FXTextParameter.
        /// </summary>
        protected TextFillMode _shadowFillMode;
        protected uint _shadowColor;
        protected uint _shadowGradientColor;
        /// <summary>
        /// The gradient angles are explicitly initialized to 0.0, which is also the default for a
        /// double field.
        /// </summary>
        protected double _shadowGradientAngle = 0.0;
        protected double _shadowAngle;
        protected double _shadowDistance;
        protected double _shadowOpacity;
        protected double _shadowSmooth;
       
        /// <summary>
        /// Body fill settings; _texture maps to the engine's BodyTexture.
        /// </summary>
        protected TextFillMode _fillMode;
        protected uint _color;
        protected uint _gradientColor;
        protected double _gradientAngle = 0.0;
        protected double _opacity;
        protected string _texture;
        protected int _tileTex;
        /// <summary>
        /// Tiling for the outline texture, kept next to the body tiling and written to
        /// param.outlineTileTex.
        /// </summary>
        protected int _outlineTileTex;

        /// <summary>
        /// Outline settings, including _outlineThickness, which has no body or shadow counterpart.
        /// </summary>
        protected TextFillMode _outlineFillMode;
        protected uint _outlineColor;
        protected uint _outlineGradientColor;
        protected double _outlineGradientAngle = 0.0;
        protected double _outlineOpacity;
        protected double _outlineThickness;
        protected string _outlineTexture;

        /// <summary>
        /// Alignment in the editor's TextAlignment, converted to and from FXTextAlignment at the
        /// engine boundary.
        /// </summary>
        protected TextAlignment _alignment;
        #endregion
    }
}
