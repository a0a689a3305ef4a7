/*
 * Each PropertySet is the editable model of one keyframe of an effect, transition or basic
 * adjustment: a list of FXProperty wrappers plus the COM dynamic property set and manager they
 * read from and write to, and a position from 0 to 1 within the effect's duration. Static
 * factories build sets from an NFX.IFXPropertyConfig, and each new entry is created through
 * AddFXProperty, which maps the COM property type name to an FXProperty subclass. Each property's
 * change event comes back through FXProperty_PropertyChanged, which writes the value to the COM
 * set and raises a "Static" or "Dynamic" notification. AddSelf and RemoveSelf attach and detach
 * the keyframe from its manager, Serialize and Deserialize match entries by index and type, and
 * Dispose releases the COM references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SelleVan.Common;
using SelleVan.Utilities.UndoRedo;
using SelleVan.Editing.Serialization;

namespace SelleVan.Editing
{
    /// <summary>
    /// 参数集。
    /// </summary>
    public class PropertySet : DataModel, IUndoableObject, IDisposable
    {
        #region Fields

        /// <summary>
        /// 参数项集。
        /// </summary>
        private List<FXProperty> _properties = new List<FXProperty>();

        /// <summary>
        /// 参数项集所属于的效果。
        /// </summary>
        private VisualItem _effectItem = null;

        /// <summary>
        /// 参数项集所处于效果作用周期的位置。
        /// </summary>
        private double _position = 0;

        /// <summary>
        /// 参数集的插值方式。
        /// </summary>
        private InterpolateMethod _interplateMethod = InterpolateMethod.None;

        /// <summary>
        /// 参数集对应的NEE参数集。
        /// </summary>
        private NFX.IFXDynamicPropertySet _fxPropertySet = null;

        /// <summary>
        /// 参数集合对应的NEE参数管理器。
        /// </summary>
        private NFX.IFXDynamicPropertyManager _fxPropertyManager = null;

        /// <summary>
        /// 是否已经Dispose
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// The flag to record if effect support keyframe.
        /// </summary>
        private bool? _isKeyFrameSupprot = null;

        #endregion

        #region Properties

        /// <summary>
        /// The effect property manager that contains the properties since NEE COM object can't be got from serializing.
        /// </summary>
        internal NFX.IFXDynamicPropertyManager FXPropertyManager
        {
            get { return _fxPropertyManager; }
            // Stores only the reference; unlike FxPropertySet, nothing is passed on to the
            // properties.
            set { _fxPropertyManager = value; }
        }

        /// <summary>
        /// The FX propety set..
        /// </summary>
        internal NFX.IFXDynamicPropertySet FxPropertySet
        {
            get { return _fxPropertySet; }
            set
            {
                _fxPropertySet = value;
                // Only dynamic properties are rebound, while static properties keep the set they
                // were loaded with; assigning null, as RemoveSelf does, unbinds them, so
                // FXProperty_PropertyChanged stops writing their changes back.
                foreach (FXProperty property in this._properties)
                {
                    if(!property.IsStaticProperty)
                    {
                        property.FXPropertySet = _fxPropertySet;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the effect item.
        /// </summary>
        /// <value>
        /// The effect item.
        /// </value>
        internal VisualItem EffectItem
        {
            get { return _effectItem; }
            set { _effectItem = value; }
        }

        /// <summary>
        /// 获取参数项集。
        /// </summary>
        public List<FXProperty> Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// 获取或设置参数集所处于效果作用周期的位置。
        /// </summary>
        public double Position
        {
            get { return _position; }
            set
            {
                // Read-only sets ignore writes here, which is why LoadReadOnlyPropertySet assigns
                // _position directly.
                if (IsReadOnly)
                {
                    return;
                }

                if (_position != value)
                {
                    _position = value;
                    // Only positions strictly inside (0, 1) reach the COM set: 0.5 is pushed, but
                    // 0 or 1 is only stored locally. The factories set Position before
                    // _fxPropertySet is bound, so at that point only the field changes.
                    if (FxPropertySet != null && _position > 0 && _position < 1)
                    {
                        FxPropertySet.Position = _position;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the effect supports keyframe.
        /// </summary>
        /// <value>
        /// <c>true</c> if support keyframe; otherwise, <c>false</c>.
        /// </value>
        internal bool IsKeyFrameSupport
        {
            get
            {
                // The answer is computed once and cached for the lifetime of the instance; nothing
                // in this class resets it, so properties added after the first call do not change
                // it.
                if (_isKeyFrameSupprot != null && _isKeyFrameSupprot.HasValue)
                {
                    return _isKeyFrameSupprot.Value;
                }

                //[ACSMOVIEWIZ-16876]
                //pillarbox fill effect behave abnormal while click keyframe
                if (EffectItem != null && (EffectItem as EffectItem).NeeGuid == AssetsManager.EffectGuids.PillarBoxFiller)
                {
                    _isKeyFrameSupprot = false;
                    return false;
                }

                //[ACSMOVIEWIZ-17592]
                //there are problem when using Pan&Zoom Linear
                if (EffectItem != null && (EffectItem as EffectItem).NeeGuid == AssetsManager.EffectGuids.PanAndZoomLinearEffect)
                {
                    _isKeyFrameSupprot = false;
                    return false;
                }

                // Fast and sloww motion don't support keyframe.
                if ((EffectItem != null) && AssetsManager.EffectGuids.IsFastSlowMotion((EffectItem as EffectItem).NeeGuid))
                {
                    _isKeyFrameSupprot = false;
                    return false;
                }

                // Keyframe support means at least one dynamic, non-static property; an empty list
                // or a list of only static properties gives false.
                foreach (FXProperty property in _properties)
                {
                    if (!property.IsStaticProperty)
                    {
                        _isKeyFrameSupprot = true;
                        return true;
                    }
                }

                _isKeyFrameSupprot = false;
                return false;
            }
        }

        /// <summary>
        /// 获取或设置插值方式。
        /// </summary>
        internal InterpolateMethod InterpolateMethod
        {
            get
            {
                // None means "not yet known". The value is then derived as the greatest enum value
                // found among the properties, using the enum's numeric order, and kept, so later
                // calls return the stored value. An empty list leaves it at None.
                if (_interplateMethod == InterpolateMethod.None)
                {
                    if (_properties.Count > 0)
                    {
                        for (int i = 0; i < _properties.Count; i++)
                        {
                            if (_properties[i].InterpolateMethod > _interplateMethod)
                            {
                                _interplateMethod = _properties[i].InterpolateMethod;
                            }
                        }
                    }
                }

                return _interplateMethod;
            }
            set
            {
                // Writes the field and pushes the same method onto every current property;
                // properties added later, as in Clone, are not touched.
                _interplateMethod = value;
                foreach (FXProperty property in _properties)
                {
                    property.InterpolateMethod = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the supported interpolate methods.
        /// </summary>
        /// <value>
        /// The supported interpolate methods.
        /// </value>
        internal InterpolateMethod SupportedInterpolateMethods
        {
            get
            {
                InterpolateMethod interpolateMethods = InterpolateMethod.None;

                // Without keyframe support the result stays None.
                if (IsKeyFrameSupport)
                {
                    foreach (FXProperty property in _properties)
                    {
                        // The first Long, Double, Position or Scale property returns
                        // Jump|Linear|Bezier at once, a Color property adds only Jump|Linear and
                        // the loop goes on, and other types add nothing. For example [Color,
                        // Double] gives Jump|Linear|Bezier, [Color, Bool] gives Jump|Linear, and
                        // [Bool] gives None.
                        switch (property.Type)
                        {
                            case FXPropertyType.Long:
                            case FXPropertyType.Double:
                            case FXPropertyType.Position:
                            case FXPropertyType.Scale:
                                interpolateMethods |= InterpolateMethod.Jump | InterpolateMethod.Linear | InterpolateMethod.Bezier;
                                return interpolateMethods;

                            case FXPropertyType.Color:
                                interpolateMethods |= InterpolateMethod.Jump | InterpolateMethod.Linear;
                                break;
                        }
                    }
                }

                return interpolateMethods;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        internal bool IsReadOnly
        {
            // Only the static factories and Clone assign this; it decides whether Position,
            // UndoHistory, RemoveSelf, AddSelf and the write-back in FXProperty_PropertyChanged do
            // anything.
            get; private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is modified.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is modified; otherwise, <c>false</c>.
        /// </value>
        internal bool IsModified
        {
            get
            {
                // Returns true as soon as one property reports a change; an empty set is never
                // modified.
                foreach (var property in this._properties)
                {
                    if (property.IsModified)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="PropertySet"/> class from being created.
        /// </summary>
        protected PropertySet()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clone current property set.
        /// </summary>
        /// <returns>property set which is clone result.</returns>
        internal PropertySet Clone()
        {
            //Create cloned property set.
            var result = new PropertySet();

            //Set basic attributes.
            result.IsReadOnly = false;
            // The clone shares the effect item and the COM manager by reference, but FxPropertySet
            // is not copied, so it starts unbound until AddSelf gives it a COM set.
            result.EffectItem = this.EffectItem;
            result.FXPropertyManager = this.FXPropertyManager;
            // The result has no properties yet, so only its field is set here; the cloned
            // properties keep their own methods.
            result.InterpolateMethod = this.InterpolateMethod;
            // Goes through the setter, but with no COM set bound only the field changes.
            result.Position = this.Position;

            //Clone properties.
            foreach (var property in this.Properties)
            {
                // Each cloned property is reparented to the clone, and its change events go to the
                // clone's handler instead of this set's handler.
                var cloneProperty = (FXProperty)property.Clone();
                cloneProperty.PropertySet = result;
                cloneProperty.PropertyChanged += new PropertyChangedEventHandler(result.FXProperty_PropertyChanged);

                //Add to the result.
                result.Properties.Add(cloneProperty);
            }

            return result;
        }

        /// <summary>
        /// Copy all the FX properties from the given property set.
        /// </summary>
        /// <param name="propertySet">The source property set.</param>
        internal void CopyFrom(PropertySet propertySet)
        {
            // Sets of different sizes are treated as incompatible, and nothing at all is copied.
            if (this._properties.Count != propertySet.Properties.Count)
            {
                return;
            }

            for (int i = 0; i < this._properties.Count; i++)
            {
                // Entries are matched by index, and an entry whose type differs from the source's
                // is left unchanged.
                if (this._properties[i].Type == propertySet.Properties[i].Type)
                {
                    this._properties[i].SyncValueFrom(propertySet.Properties[i]);
                }
            }

            // Assigns the field directly, bypassing the setter, so the individual properties keep
            // their own methods; reading the source's InterpolateMethod may derive and cache its
            // value first.
            this._interplateMethod = propertySet.InterpolateMethod;
        }

        /// <summary>
        /// Copy all the static FX properties from the given property set.
        /// </summary>
        /// <param name="propertySet">The source property set.</param>
        internal void CopyStaticFrom(PropertySet propertySet)
        {
            if (this._properties.Count != propertySet.Properties.Count)
            {
                return;
            }

            for (int i = 0; i < this._properties.Count; i++)
            {
                // Only static entries of matching type are synced, so keyframe-specific values
                // stay as they are.
                if (_properties[i].Type == propertySet.Properties[i].Type && _properties[i].IsStaticProperty)
                {
                    this._properties[i].SyncValueFrom(propertySet.Properties[i]);
                }

                // The proportion flag is copied from the source entry at the same index whenever
                // the local entry is a scale property, even if that entry is not static.
                if (_properties[i] is FXPropertyScale)
                {
                    (_properties[i] as FXPropertyScale).IsProportion = (propertySet.Properties[i] as FXPropertyScale).IsProportion;
                }
            }
        }

        /// <summary>
        /// Removes the from mc.
        /// </summary>
        internal void RemoveSelf()
        {
            // Does nothing if there is no manager, if the keyframe is not bound to a COM set, or
            // if the set is read-only.
            if (this._fxPropertyManager == null ||
                this.FxPropertySet == null ||
                this.IsReadOnly)
            {
                return;
            }

            // A keyframe at position 0 uses the manager's default set, which AddSelf fetches
            // rather than creates, so that set is not removed from the manager; it is only unbound
            // here.
            if (this.Position != 0)
            {
                this._fxPropertyManager.RemoveDynamicPropertySet(this.FxPropertySet);
            }

            // The reference is kept before the property is cleared, so the setter can unbind the
            // dynamic properties and the wrapper can still be released afterwards.
            NFX.IFXDynamicPropertySet curPropertySet = this.FxPropertySet;
            this.FxPropertySet = null;
            if (Marshal.IsComObject(curPropertySet)) Marshal.ReleaseComObject(curPropertySet);
        }

        /// <summary>
        /// Adds to mc.
        /// </summary>
        internal void AddSelf()
        {
            // Does nothing if the keyframe is already bound, if there is no manager, or if the set
            // is read-only; calling AddSelf twice therefore creates only one COM set.
            if (this._fxPropertyManager == null ||
                this.FxPropertySet != null ||
                this.IsReadOnly)
            {
                return;
            }

            // Positions outside [0, 1] are rejected silently.
            if (this.Position < 0 || this.Position > 1)
            {
                return;
            }

            if (this.Position == 0)
            {
                // in the "0" situation, get the default properties,
                // because CreateDynamicPropertySet may cause exception.
                this.FxPropertySet = this._fxPropertyManager.GetDynamicPropertySet(0);
            }
            else
            {
                // Assigning through FxPropertySet rebinds every dynamic property to the new set
                // before the sync below.
                this.FxPropertySet = this._fxPropertyManager.CreateDynamicPropertySet(_position);
            }

            // Writes every current value into the newly bound COM set, so the keyframe keeps the
            // values it held while it was unbound.
            foreach (FXProperty property in _properties)
            {
                property.SyncToNee();
            }
        }

        /// <summary>
        /// Adds the FX property.
        /// </summary>
        /// <param name="index">The property index.</param>
        /// <param name="fxPropertySet">The NEE property set.</param>
        /// <param name="config">The NEE property congfiguration interface.</param>
        private void AddFXProperty(uint index, NFX.IFXPropertySet fxPropertySet, NFX.IFXPropertyConfig config)
        {
            // The COM property type enum value is turned into its name, and the text after the
            // last underscore picks the wrapper class; a name with no underscore is skipped.
            string propertyType = fxPropertySet.GetProperty(index).PropertyType.ToString();
            int index_ = propertyType.LastIndexOf('_');
            if (-1 == index_)
            {
                return;
            }

            string selfType = propertyType.Substring(index_ + 1);
            // The suffix is appended to FXProperty's full type name, so a suffix "Double" resolves
            // FXPropertyDouble in FXProperty's namespace. Type.GetType with a name that has no
            // assembly part searches only the calling assembly and the core library, and an
            // unknown suffix returns null, so the entry is skipped.
            Type type = Type.GetType(typeof(FXProperty) + selfType);
            if (null == type)
            {
                return;
            }

            // The wrapper class needs a public parameterless constructor.
            FXProperty property = Activator.CreateInstance(type) as FXProperty;
            if (null == property)
            {
                return;
            }

            // The parent is assigned before LoadValue, so the property already knows its set while
            // it loads its value from the COM set at this index.
            property.PropertySet = this;
            property.LoadValue(index, fxPropertySet, config);
            // Subscribing before the entry is added routes every later change through
            // FXProperty_PropertyChanged.
            property.PropertyChanged += new PropertyChangedEventHandler(FXProperty_PropertyChanged);
            this._properties.Add(property);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the FXProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void FXProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FXProperty property = sender as FXProperty;
            if (property != null)
            {
                // Values are written back to the COM layer only on editable sets and only for
                // properties currently bound to a COM set.
                if (!IsReadOnly && property.FXPropertySet != null)
                {
                    property.SyncToNee();
                }

                // Static properties and changes to IsProportion or InterpolateMethod are reported
                // as "Static", and all other changes as "Dynamic", so listeners can tell the two
                // kinds apart.
                if (property.IsStaticProperty ||
                    e.PropertyName == "IsProportion" ||
                    e.PropertyName == "InterpolateMethod")
                {
                    this.NotifyPropertyChanged("Static");
                }
                else
                {
                    this.NotifyPropertyChanged("Dynamic");
                }
            }
        }

        internal void EmptyInvoke()
        {
        }

        #endregion

        #region Static

        /// <summary>
        /// Loads the read only  property set.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="position">The position.</param>
        /// <param name="config">The config.</param>
        /// <param name="item">The item.</param>
        /// <returns>The read only property set.</returns>
        internal static PropertySet LoadReadOnlyPropertySet(EffectType type, double position,
            NFX.IFXPropertyConfig config, VisualItem item)
        {
            // Positions outside [0, 1] and a null config throw before anything is built.
            if (position < 0 || position > 1 || null == config)
            {
                throw new System.ArgumentException("LoadReadOnlyPropertySet");
            }

            PropertySet result = new PropertySet();
            // The set is marked read-only first, so the position must go straight into _position
            // because the setter would ignore it.
            result.IsReadOnly = true;
            result._position = position;
            result.EffectItem = item;

            // For custom effects the static properties are loaded before the dynamic ones, so they
            // come first in the list.
            if (EffectType.Custom == type)
            {
                try
                {
                    NFX.IFXStaticPropertySet staticSet = config.StaticPropertySet;
                    uint count = staticSet.PropertyCount;
                    for (uint i = 0; i < count; i++)
                    {
                        result.AddFXProperty(i, staticSet, config);
                    }
                }
                catch
                {
                }

                try
                {
                    NFX.IFXDynamicPropertyManager manager = config.DynamicPropertyManager;
                    // The manager is kept even if a later step in this block fails.
                    result._fxPropertyManager = manager;
                    uint curSetCount = manager.DynamicPropertySetCount;
                    // Looks up an existing keyframe at this position instead of creating one, so
                    // loading does not change the COM state.
                    NFX.IFXDynamicPropertySet set = manager.GetDynamicPropertySetByPosition(position);
                    result._fxPropertySet = set;
                    uint curCount = set.PropertyCount;
                    for (uint i = 0; i < curCount; i++)
                    {
                        result.AddFXProperty(i, set, config);
                    }
                }
                catch
                {
                }


                EffectItem curItem = item as EffectItem;
                // Fast and slow motion effects get an extra speed property that does not come from
                // the COM set.
                if (curItem != null && AssetsManager.EffectGuids.IsFastSlowMotion(curItem.NeeGuid))
                {
                    // Add speed property.
                    FXPropertySpeed speedProperty = new FXPropertySpeed();
                    var timeline = curItem.FindParent<Timeline>();
                    if (timeline != null)
                    {
                        // In express mode the speed property is set to fit the clip to the track
                        // duration and to adjust background music to the movie duration; otherwise
                        // only effect templates get the clip fit mode.
                        if (timeline.MovieMode == SelleVan.Movie.Interface.MovieMode.ExpressMode)
                        {
                            speedProperty.FillMode = TrackOperateMode.AdjustingClipToTrackDuration;
                            speedProperty.LinkedAudioBehavior = LinkedAudioBehavior.AdjustingBgMusicToFitMovieDuration;
                        }
                        else
                        {
                            if (curItem.EffectAsset != null && curItem.EffectAsset.IsEffectTemplate)
                            {
                                speedProperty.FillMode = TrackOperateMode.AdjustingClipToTrackDuration;
                            }
                        }
                    }
                    // The speed property goes at index 1, right after the first loaded property.
                    result._properties.Insert(1, speedProperty);
                    speedProperty.PropertyChanged += new PropertyChangedEventHandler(result.FXProperty_PropertyChanged);
                }
            }
            else if (EffectType.BasicEffect != type)
            {
                try
                {
                    NFX.IFXPropertyConfigEx configEx = (NFX.IFXPropertyConfigEx)config;
                    // Audio level uses manager index 0, and every other type uses its enum's
                    // numeric value as the index.
                    uint index = (EffectType.AudioLevel == type) ? 0 : (uint)type;

                    NFX.IFXDynamicPropertyManager manager = configEx.GetDynamicPropertyManager(index);
                    result._fxPropertyManager = manager;
                    uint curSetCount = manager.DynamicPropertySetCount;
                    NFX.IFXDynamicPropertySet set = manager.GetDynamicPropertySetByPosition(position);
                    result._fxPropertySet = set;
                    uint curCount = set.PropertyCount;
                    for (uint i = 0; i < curCount; i++)
                    {
                        result.AddFXProperty(i, set, config);
                    }
                }
                catch
                {
                }

                // For Scale the first two loaded double properties are merged into one
                // FXPropertyScale. Their handlers are removed first, which matches because
                // delegates with the same target and method compare equal, so only the combined
                // property reports changes to this set.
                if (EffectType.Scale == type)
                {
                    result._properties[0].PropertyChanged -= new PropertyChangedEventHandler(result.FXProperty_PropertyChanged);
                    result._properties[1].PropertyChanged -= new PropertyChangedEventHandler(result.FXProperty_PropertyChanged);
                    FXPropertyScale scaleProperty = new FXPropertyScale((FXPropertyDouble)result._properties[0],
                        (FXPropertyDouble)result._properties[1]);
                    result._properties.Clear();
                    result._properties.Add(scaleProperty);
                    scaleProperty.PropertyChanged += new PropertyChangedEventHandler(result.FXProperty_PropertyChanged);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the property set.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="position">The position.</param>
        /// <param name="config">The config.</param>
        /// <param name="item">The item.</param>
        /// <returns>The property set.</returns>
        internal static PropertySet CreatePropertySet(EffectType type, double position, NFX.IFXPropertyConfig config, VisualItem item)
        {
            // The same argument rules apply as for LoadReadOnlyPropertySet.
            if (position < 0 || position > 1 || null == config)
            {
                throw new System.ArgumentException("CreatePropertySet");
            }

            PropertySet result = new PropertySet();
            // The set is made editable before Position is assigned so the setter accepts the
            // value; with no COM set bound yet, only the field changes.
            result.IsReadOnly = false;
            result.Position = position;
            result.EffectItem = item;

            if (EffectType.Custom == type)
            {
                #region Custom FX

                try
                {
                    NFX.IFXStaticPropertySet staticSet = config.StaticPropertySet;
                    uint count = staticSet.PropertyCount;
                    for (uint i = 0; i < count; i++)
                    {
                        result.AddFXProperty(i, staticSet, config);
                    }
                }
                catch
                {
                }

                try
                {
                    NFX.IFXDynamicPropertyManager manager = config.DynamicPropertyManager;
                    result._fxPropertyManager = manager;
                    uint curSetCount = manager.DynamicPropertySetCount;
                    NFX.IFXDynamicPropertySet set = null;
                    // Position 0 reuses the manager's default set at index 0, and any other
                    // position creates a new keyframe in the manager.
                    if (position == 0)
                    {
                        // in the "0" situation, get the default properties,
                        // because CreateDynamicPropertySet may cause exception.
                        set = manager.GetDynamicPropertySet(0);
                    }
                    else
                    {
                        set = manager.CreateDynamicPropertySet(position);
                    }

                    result._fxPropertySet = set;
                    uint curCount = set.PropertyCount;
                    for (uint i = 0; i < curCount; i++)
                    {
                        result.AddFXProperty(i, set, config);
                    }
                }
                catch
                {
                }


                // This matches LoadReadOnlyPropertySet: fast and slow motion effects get the same
                // synthetic speed property at index 1.
                EffectItem curItem = item as EffectItem;
                if (curItem != null && AssetsManager.EffectGuids.IsFastSlowMotion(curItem.NeeGuid))
                {
                    // Add speed property.
                    FXPropertySpeed speedProperty = new FXPropertySpeed();
                    var timeline = curItem.FindParent<Timeline>();
                    if (timeline != null)
                    {
                        if (timeline.MovieMode == SelleVan.Movie.Interface.MovieMode.ExpressMode)
                        {
                            speedProperty.FillMode = TrackOperateMode.AdjustingClipToTrackDuration;
                            speedProperty.LinkedAudioBehavior = LinkedAudioBehavior.AdjustingBgMusicToFitMovieDuration;
                        }
                        else
                        {
                            if (curItem.EffectAsset != null && curItem.EffectAsset.IsEffectTemplate)
                            {
                                speedProperty.FillMode = TrackOperateMode.AdjustingClipToTrackDuration;
                            }
                        }
                    }
                    result._properties.Insert(1, speedProperty);
                    speedProperty.PropertyChanged += new PropertyChangedEventHandler(result.FXProperty_PropertyChanged);
                }

                #endregion
            }
            else if (EffectType.BasicEffect != type)
            {
                #region Basic FX

                try
                {
                    NFX.IFXPropertyConfigEx configEx = (NFX.IFXPropertyConfigEx)config;
                    // Audio level maps to manager index 0, and other types use their numeric
                    // value.
                    uint index = (EffectType.AudioLevel == type) ? 0 : (uint)type;

                    NFX.IFXDynamicPropertyManager manager = configEx.GetDynamicPropertyManager(index);
                    result._fxPropertyManager = manager;
                    uint curSetCount = manager.DynamicPropertySetCount;

                    NFX.IFXDynamicPropertySet set = null;
                    if (position == 0)
                    {
                        // in the "0" situation, get the default properties,
                        // because CreateDynamicPropertySet may cause exception.
                        set = manager.GetDynamicPropertySet(0);
                    }
                    else
                    {
                        set = manager.CreateDynamicPropertySet(position);
                    }

                    result._fxPropertySet = set;
                    uint curCount = set.PropertyCount;
                    for (uint i = 0; i < curCount; i++)
                    {
                        result.AddFXProperty(i, set, config);
                    }
                }
                catch
                {
                }

                // This is the same merge of the first two double properties into one scale
                // property as in the read-only loader.
                if (EffectType.Scale == type)
                {
                    result._properties[0].PropertyChanged -= new PropertyChangedEventHandler(result.FXProperty_PropertyChanged);
                    result._properties[1].PropertyChanged -= new PropertyChangedEventHandler(result.FXProperty_PropertyChanged);
                    FXPropertyScale scaleProperty = new FXPropertyScale((FXPropertyDouble)result._properties[0],
                        (FXPropertyDouble)result._properties[1]);
                    result._properties.Clear();
                    result._properties.Add(scaleProperty);
                    scaleProperty.PropertyChanged += new PropertyChangedEventHandler(result.FXProperty_PropertyChanged);
                }
                #endregion
            }

            return result;
        }

        /// <summary>
        /// Creates the FX Property Set for the transition item.
        /// </summary>
        /// <param name="config">The FX property configuration.</param>
        /// <param name="item">The movie item.</param>
        /// <returns>The property set.</returns>
        internal static PropertySet CreateTransitionPropertySet(NFX.IFXPropertyConfig config, VisualItem item)
        {
            // There is no argument check; with a null config both try blocks fail and the set
            // comes back empty.
            PropertySet result = new PropertySet();
            result.IsReadOnly = false;
            // The position is fixed at 0, and the default dynamic set is always used below.
            result.Position = 0;
            result.EffectItem = item;


            // A crossfade transition is returned with no properties and no COM manager or set.
            if (item != null && item is TransitionItem &&
                (item as TransitionItem).NeeGuid == AssetsManager.EffectGuids.CrossfadeEffect)
            {
                // Cross Fade have no properties.
                return result;
            }

            #region Custom FX

            if (true)
            {
                #region Custom FX

                try
                {
                    // Static properties are loaded first, then the dynamic properties of the
                    // default set; a failure in either block is swallowed.
                    NFX.IFXStaticPropertySet staticSet = config.StaticPropertySet;
                    uint count = staticSet.PropertyCount;
                    for (uint i = 0; i < count; i++)
                    {
                        result.AddFXProperty(i, staticSet, config);
                    }
                }
                catch
                {
                }

                try
                {
                    NFX.IFXDynamicPropertyManager manager = config.DynamicPropertyManager;
                    result._fxPropertyManager = manager;
                    uint curSetCount = manager.DynamicPropertySetCount;
                    NFX.IFXDynamicPropertySet set = null;

                    // in the "0" situation, get the default properties,
                    // because CreateDynamicPropertySet may cause exception.
                    set = manager.GetDynamicPropertySet(0);

                    result._fxPropertySet = set;
                    uint curCount = set.PropertyCount;
                    for (uint i = 0; i < curCount; i++)
                    {
                        result.AddFXProperty(i, set, config);
                    }
                }
                catch
                {
                }

                #endregion
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Loads the property sets.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="config">The config.</param>
        /// <param name="item">The item.</param>
        /// <returns>The property sets.</returns>
        internal static List<PropertySet> LoadPropertySets(EffectType type,
            NFX.IFXPropertyConfig config, VisualItem item)
        {
            List<PropertySet> result = new List<PropertySet>();
            // A null config throws, while a basic effect returns an empty list and never touches
            // the config.
            if (null == config)
            {
                throw new System.ArgumentException("LoadPropertySets");
            }

            if (EffectType.BasicEffect == type)
            {
                return result;
            }

            if (EffectType.Custom == type)
            {
                try
                {
                    NFX.IFXDynamicPropertyManager manager = config.DynamicPropertyManager;
                    uint curSetCount = manager.DynamicPropertySetCount;
                    // One PropertySet is built for each existing dynamic set in the manager, in
                    // manager order.
                    for (uint i = 0; i < curSetCount; i++)
                    {
                        PropertySet set = new PropertySet();
                        set.IsReadOnly = false;
                        set.EffectItem = item;
                        set._fxPropertyManager = manager;

                        try
                        {
                            #region Static FXProperties

                            // Every keyframe gets its own wrappers for the shared static
                            // properties, loaded again from the same static set.
                            NFX.IFXStaticPropertySet staticSet = config.StaticPropertySet;
                            uint staticCount = staticSet.PropertyCount;
                            for (uint j = 0; j < staticCount; j++)
                            {
                                set.AddFXProperty(j, staticSet, config);
                            }

                            #endregion
                        }
                        catch
                        {
                        }

                        try
                        {
                            #region Dynamic FXProperties

                            NFX.IFXDynamicPropertySet dynamicSet = manager.GetDynamicPropertySet(i);
                            // The keyframe's position is read from the COM set; the set is still
                            // unbound here, so the setter only stores it.
                            set.Position = dynamicSet.Position;
                            set._fxPropertySet = dynamicSet;
                            uint curCount = dynamicSet.PropertyCount;
                            for (uint j = 0; j < curCount; j++)
                            {
                                set.AddFXProperty(j, dynamicSet, config);
                            }

                            #endregion
                        }
                        catch
                        {
                            // A keyframe whose dynamic part fails to load is left out of the
                            // result, so the list can be shorter than the manager's set count.
                            continue;
                        }

                        result.Add(set);
                    }
                }
                catch
                {
                }
            }
            else if (EffectType.BasicEffect != type)
            {
                try
                {
                    NFX.IFXPropertyConfigEx configEx = (NFX.IFXPropertyConfigEx)config;
                    // This is the same index mapping as in the factories: audio level uses index 0
                    // and other types use their numeric value.
                    uint index = (EffectType.AudioLevel == type) ? 0 : (uint)type;

                    NFX.IFXDynamicPropertyManager manager = configEx.GetDynamicPropertyManager(index);
                    uint curSetCount = manager.DynamicPropertySetCount;
                    for (uint i = 0; i < curSetCount; i++)
                    {
                        PropertySet set = new PropertySet();
                        set.IsReadOnly = false;
                        set.EffectItem = item;
                        set._fxPropertyManager = manager;

                        try
                        {
                            #region Dynamic FXProperties

                            NFX.IFXDynamicPropertySet dynamicSet = manager.GetDynamicPropertySet(i);
                            set.Position = dynamicSet.Position;
                            set._fxPropertySet = dynamicSet;
                            uint curCount = dynamicSet.PropertyCount;
                            for (uint j = 0; j < curCount; j++)
                            {
                                set.AddFXProperty(j, dynamicSet, config);
                            }

                            #endregion
                        }
                        catch
                        {
                            // A failed keyframe is skipped and the loop goes on with the next
                            // index.
                            continue;
                        }

                        // Each keyframe's first two double properties are merged into one scale
                        // property, as the single-set factories do.
                        if (EffectType.Scale == type)
                        {
                            set._properties[0].PropertyChanged -= new PropertyChangedEventHandler(set.FXProperty_PropertyChanged);
                            set._properties[1].PropertyChanged -= new PropertyChangedEventHandler(set.FXProperty_PropertyChanged);
                            FXPropertyScale scaleProperty = new FXPropertyScale((FXPropertyDouble)set._properties[0],
                                (FXPropertyDouble)set._properties[1]);
                            set._properties.Clear();
                            set._properties.Add(scaleProperty);
                            scaleProperty.PropertyChanged += new PropertyChangedEventHandler(set.FXProperty_PropertyChanged);
                        }

                        result.Add(set);
                    }
                }
                catch
                {
                }
            }

            return result;
        }

        //Get the undo history of the previous operation.
        public History UndoHistory
        {
            get
            {
                // The history is read from the first property, on the assumption that all
                // properties share it; an empty set returns null.
                return _properties.Count <= 0 ? null : _properties[0].UndoHistory;
            }
            set
            {
                // Read-only sets keep their history unchanged.
                if (IsReadOnly)
                {
                    return;
                }

                // Propagate the undo history to all the properties.
                foreach (var property in this._properties)
                {
                    property.UndoHistory = value;
                }
            }
        }

        #endregion

        #region Implementation of IDisposable

        internal virtual void Serialize(Serialization.EffectProperty effectProperty)
        {
            // Reading InterpolateMethod may derive and cache it from the properties first.
            effectProperty.InterpolateMethod = InterpolateMethod;

            if (_properties.Count > 0)
            {
                // The array has the same length and order as the property list, so Deserialize can
                // match entries by index.
                effectProperty.Properties = new Serialization.FXProperty[_properties.Count];
                for (int i = 0; i < _properties.Count; ++i)
                {
                    Serialization.FXProperty property = null;

                    FXProperty currentProperty = _properties[i];
                    // Each runtime property type maps to its serialization class; a type with no
                    // case here leaves its array slot null.
                    switch (currentProperty.Type)
                    {
                        case FXPropertyType.Bool:
                            property = new Serialization.FXPropertyBool();
                            break;
                        case FXPropertyType.Color:
                            property = new Serialization.FXPropertyColor();
                            break;
                        case FXPropertyType.Double:
                            property = new Serialization.FXPropertyDouble();
                            break;
                        case FXPropertyType.Enum:
                            property = new Serialization.FXPropertyEnum();
                            break;
                        case FXPropertyType.Frame:
                            property = new Serialization.FXPropertyFrame();
                            break;
                        case FXPropertyType.Long:
                            property = new Serialization.FXPropertyLong();
                            break;
                        case FXPropertyType.Position:
                            property = new Serialization.FXPropertyPosition();
                            break;
                        case FXPropertyType.Scale:
                            property = new Serialization.FXPropertyScale();
                            break;
                        case FXPropertyType.Text:
                            property = new Serialization.FXPropertyText();
                            break;
                        case FXPropertyType.Speed:
                            property = new Serialization.FXPropertySpeed();
                            break;
                    }

                    if (property != null)
                    {
                        currentProperty.Serialize(property);
                        effectProperty.Properties[i] = property;
                    }
                }
            }
        }

        internal virtual void Deserialize(Serialization.EffectProperty effectProperty)
        {
            // With no input or no stored properties, nothing is restored, including the
            // interpolation method.
            if (effectProperty != null && effectProperty.Properties != null)
            {
                // The setter pushes the restored method onto every current property before their
                // own data is loaded.
                InterpolateMethod = effectProperty.InterpolateMethod;
                for (int i = 0; i < effectProperty.Properties.Length; ++i)
                {
                    // Entries are matched by index; stored entries beyond the local count, or with
                    // a different type, are ignored.
                    if (_properties.Count > i && _properties[i].Type == effectProperty.Properties[i].Type)
                    {
                        _properties[i].Deserialize(effectProperty.Properties[i]);
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls harmless; each COM field is released once and then set
            // to null.
            if (!_disposed)
            {
                //Release the COM object.
                if (_fxPropertySet != null)
                {
                    // ReleaseComObject removes one reference from the runtime wrapper, and the
                    // field is cleared so the same reference is never released twice.
                    if (Marshal.IsComObject(_fxPropertySet)) Marshal.ReleaseComObject(_fxPropertySet);
                    _fxPropertySet = null;
                }

                if (_fxPropertyManager != null)
                {
                    if (Marshal.IsComObject(_fxPropertyManager)) Marshal.ReleaseComObject(_fxPropertyManager);
                    _fxPropertyManager = null;
                }
            }

            _disposed = true;
        }

        #endregion
    }
}
