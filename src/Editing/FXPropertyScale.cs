/*
 * Presents a pair of scale factors, one horizontal and one vertical, as a single editable
 * property, and can lock them to the same value. The Horizontal and Vertical setters write to
 * their own wrapped FXPropertyDouble and, while IsProportion is true, copy the same value into the
 * other one. Change notifications from the two wrapped properties are raised again under this
 * object's names, so editors bound here see both axes. Syncing to the native side, the property
 * set, the undo history, cloning and disposal are all passed down to the two wrapped properties,
 * with horizontal handled before vertical.
 */
namespace SelleVan.Editing {
    using System;

    using Utils = SelleVan.Utilities;
    using UndoRedo = SelleVan.Utilities.UndoRedo;

    /// <summary>
    /// The FXPropertyScale class is a helper class for FXProperyDouble that allows
    /// to handle FXPropertyDouble pairs as single instance in UI-Generic-Controllers
    /// in the FXDocumentProperty-Editor.
    /// 
    /// FXProperyScale also provides a mechanism that allows to lock the horizontal and
    /// vertical scaling to keep the aspect ratio.
    /// </summary>
    public class FXPropertyScale : FXProperty {
        #region Private Fields

        /// <summary>
        /// Captured once from the wrapped properties' DefaultValue at construction and never
        /// changed afterwards.
        /// </summary>
        public readonly double _defaultHorizontal;
        public readonly double _defaultVertical;

        /// <summary>
        /// The two wrapped properties hold the actual values and ranges; this class stores no scale
        /// value of its own.
        /// </summary>
        private FXPropertyDouble _horizontal;
        private FXPropertyDouble _vertical;
        /// <summary>
        /// Starts true; the public constructor clears it when the two starting values differ.
        /// </summary>
        private bool _isProportion = true;
        private int _presetTemplate = -1;
        #endregion

        #region Public Properties

        /// <summary>
        /// True if the Horizontal and Vertical value are equal with respect to the
        /// scaling factor
        /// </summary>
        public bool IsProportion {
            get {
                return this._isProportion;
            }
            set {
                if( this._isProportion != value ) {
                    // The undo unit is recorded before the field changes, so it stores the old
                    // value.
                    UndoRedo.ObjectUndoUnit.SetProperty( this, "IsProportion", this._isProportion, value );
                    this._isProportion = value;
                    // Turning the lock on makes the axes equal by copying horizontal onto
                    // vertical: with H=1.5 and V=2.0, V becomes 1.5; turning it off leaves both
                    // values as they are.
                    if( this._isProportion ) {
                        this._vertical.Value = this.Horizontal;
                    }
                    NotifyPropertyChanged( "IsProportion" );
                }
            }
        }

        /// <summary>
        /// The preset template, -1 if none is used.
        /// </summary>
        public int PresetTemplate {
            get {
                return this._presetTemplate;
            }
            set {
                if( this._presetTemplate != value ) {
                    UndoRedo.ObjectUndoUnit.SetProperty( this, "PresetTemplate", this._presetTemplate, value );
                    this._presetTemplate = value;
                    NotifyPropertyChanged( "PresetTemplate" );
                }
            }
        }

        /// <summary>
        /// The default horizontal value as it has been set without any user interaction.
        /// </summary>
        public double DefaultHorizontal {
            get { return this._defaultHorizontal; }
        }

        /// <summary>
        /// The current horizontal value
        /// </summary>
        public double Horizontal {
            get { return this._horizontal.Value; }
            // With the lock on, setting 1.2 writes 1.2 to both wrapped properties, so both the
            // "Horizontal" and "Vertical" notifications can follow through the child handlers.
            set {
                this._horizontal.Value = value;
                if( this._isProportion ) {
                    this._vertical.Value = value;
                }    
            }
        }

        /// <summary>
        /// The horizontal maximum scale value
        /// </summary>
        public double MaxHorizontal {
            get { return this._horizontal.Max; }
        }

        /// <summary>
        /// The horizontal minimum value
        /// </summary>
        public double MinHorizontal {
            get { return this._horizontal.Min; }
        }

        /// <summary>
        /// The default vertical value, as it has been set without any user interaction
        /// </summary>
        public double DefaultVertical {
            get { return this._defaultVertical; }
        }

        /// <summary>
        /// The current vertical scal value
        /// </summary>
        public double Vertical {
            get { return this._vertical.Value; }
            set {
                // Mirrors the Horizontal setter in the opposite direction.
                this._vertical.Value = value;
                if( this._isProportion ) {

                    this._horizontal.Value = value;
                }    
            }
        }

        /// <summary>
        /// The vertical maximum scale value
        /// </summary>
        public double MaxVertical {
            get { return this._vertical.Max; }
        }

        /// <summary>
        /// The vertical minimum scale value
        /// </summary>
        public double MinVertical {
            get { return this._vertical.Min; }
        }

        /// <summary>
        /// The method used to interpolate the scale between keyframes
        /// </summary>
        public override InterpolateMethod InterpolateMethod {
            // The horizontal property is treated as the source of truth; the setter keeps both
            // axes identical so either could be read.
            get {
                return this._horizontal.InterpolateMethod;
            }
            set {
                this._horizontal.InterpolateMethod = value;
                this._vertical.InterpolateMethod = value;
            }
        }

        /// <summary>
        /// True if the scale has been modified
        /// </summary>
        public override bool IsModified {
            get {
                // Modified if the base state or either axis reports a change.
                return base.IsModified || this._horizontal.IsModified || this._vertical.IsModified;
            }
        }

        /// <summary>
        /// The property set, which is also passed to the horizontal and vertical properties
        /// </summary>
        internal override NFX.IFXPropertySet FXPropertySet {
            get {
                return base.FXPropertySet;
            }
            set {
                // Pushed to both children so that their own SyncToNee calls write into the same
                // set; the null checks matter because this can run before the children are
                // assigned.
                base.FXPropertySet = value;
                if( this._horizontal != null ) {
                    this._horizontal.FXPropertySet = value;
                }
                if( this._vertical != null ) {
                    this._vertical.FXPropertySet = value;
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a new instance of the FXPropertyScale class
        /// </summary>
        /// <param name="horizontal">The FXPropertyDouble used to control the horizontal scale factor.</param>
        /// <param name="vertical">The FXPropertyDouble used to control the vertical scale factor.</param>
        public FXPropertyScale( FXPropertyDouble horizontal, FXPropertyDouble vertical ) {
            this._type = FXPropertyType.Scale;

            // The wrapped objects are kept by reference rather than copied, so changes made
            // directly on them show up here and the other way round.
            this._defaultVertical = vertical.DefaultValue;
            this._defaultHorizontal = horizontal.DefaultValue;
            this._horizontal = horizontal;
            this._vertical = vertical;
            this._interplateMethod = horizontal.InterpolateMethod;

            if( this._horizontal.Value != this._vertical.Value ) {
                this._isProportion = false;
            }

            // Assigned to the field directly, which bypasses the FXPropertySet override and so
            // leaves the children's sets unchanged.
            this._fxPropertySet = vertical.FXPropertySet;

            // These subscriptions are what forward child changes; Dispose removes them.
            this._horizontal.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler( _horizontal_PropertyChanged );
            this._vertical.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler( _vertical_PropertyChanged );
        }

        internal FXPropertyScale( FXProperty fx ) {
            FXPropertyScale fxScale = fx as FXPropertyScale;

            this._type = FXPropertyType.Scale;
            this._interplateMethod = fxScale.InterpolateMethod;
            this._defaultHorizontal = fxScale.DefaultHorizontal;
            this._defaultVertical = fxScale.DefaultVertical;
            this._presetTemplate = fxScale.PresetTemplate;

            // Clones the children so that the copy never shares its horizontal or vertical object
            // with the source.
            this._horizontal = fxScale.GetHorizontal().Clone() as FXPropertyDouble ;
            this._vertical = fxScale.GetVertical().Clone() as FXPropertyDouble;

            this._horizontal.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler( _horizontal_PropertyChanged );
            this._vertical.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler( _vertical_PropertyChanged );
        }

        private void _vertical_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e ) {
            if( e.PropertyName == "InterpolateMethod" ) {
                NotifyPropertyChanged( e.PropertyName );
            }
            // A child "Value" change is raised as "Vertical" so that bindings on this wrapper
            // refresh.
            if( e.PropertyName == "Value" ) {
                NotifyPropertyChanged( "Vertical" );
            }
        }

        private void _horizontal_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e ) {
            if( e.PropertyName == "InterpolateMethod" ) {
                NotifyPropertyChanged( e.PropertyName );
            }
            if( e.PropertyName == "Value" ) {
                NotifyPropertyChanged( "Horizontal" );
            }
        }

        /// <summary>
        /// Performs no loading of its own; the values live in the wrapped properties.
        /// </summary>
        internal override void LoadFromNee() {}

        internal override void SyncToNee() {
            // Each axis writes its own value into the native property set.
            this._horizontal.SyncToNee();
            this._vertical.SyncToNee();
        }

        internal override void SyncValueFrom( FXProperty property ) {
            try {
                // A property of another type makes this cast throw InvalidCastException, which is
                // rethrown unchanged.
                FXPropertyScale prop = ( FXPropertyScale ) property;
                this.InterpolateMethod = prop.InterpolateMethod;
                // IsProportion is applied before the values so the lock matches the source first:
                // if this object is locked and the source has H=1 and V=2, unlocking first leaves
                // H=1 after Vertical=2, whereas with the lock still on H would also become 2.
                this.IsProportion = prop.IsProportion;
                this.Horizontal = prop.Horizontal;
                this.Vertical = prop.Vertical;
                this.PresetTemplate = prop.PresetTemplate;
            } catch( Exception ) {
                throw;
            }
        }

        public override object Clone() {
            return new FXPropertyScale( this );
        }


        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                // Removing a newly created delegate still works, because delegate equality
                // compares the target and the method.
                _horizontal.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler( _horizontal_PropertyChanged );
                _vertical.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler( _vertical_PropertyChanged );
                // Both children are disposed here, so a scale built by the public constructor also
                // disposes the objects passed in to it.
                _horizontal.Dispose();
                _vertical.Dispose();
            }
                       
            base.Dispose( disposing );
        }

        internal FXPropertyDouble GetHorizontal() {
            return this._horizontal;
        }

        internal FXPropertyDouble GetVertical() {
            return this._vertical;
        }

        internal override void Serialize( SelleVan.Editing.Serialization.FXProperty property ) {
            base.Serialize( property );
            SelleVan.Editing.Serialization.FXPropertyScale scaleProperty = property as SelleVan.Editing.Serialization.FXPropertyScale;
            if( scaleProperty != null ) {
                // The serialized state comes from the wrapped values, not from separate fields.
                scaleProperty.IsProportion = this._isProportion;
                scaleProperty.Horizontal = this._horizontal.Value;
                scaleProperty.Vertical = this._vertical.Value;
                scaleProperty.PresetTemplate = this._presetTemplate;
            }
        }

        internal override void Deserialize( SelleVan.Editing.Serialization.FXProperty property ) {
            base.Deserialize( property );
            SelleVan.Editing.Serialization.FXPropertyScale scaleProperty = property as SelleVan.Editing.Serialization.FXPropertyScale;
            if( scaleProperty != null ) {
                // Uses the same order as SyncValueFrom, so the lock is restored before the values
                // are applied.
                this.IsProportion = scaleProperty.IsProportion;
                this.Horizontal = scaleProperty.Horizontal;
                this.Vertical = scaleProperty.Vertical;
                this.PresetTemplate = scaleProperty.PresetTemplate;
            }
        }

        public override UndoRedo.History UndoHistory {
            get {
                return base.UndoHistory;
            }
            set {
                // Gives both children the same history as this wrapper.
                base.UndoHistory = value;
                this._vertical.UndoHistory = value;
                this._horizontal.UndoHistory = value;
            }
        }
        #endregion
    }
}
