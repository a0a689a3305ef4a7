namespace SelleVan.Editing {
    using System;
    using System.Windows;

    using Utils = SelleVan.Utilities;
    using UndoRedo = SelleVan.Utilities.UndoRedo;
    
    /// <summary>
    /// A little helper-class, which allows to change effect-properties defined as long's
    /// </summary>
    public class FXPropertyLong : FXProperty {
        #region Protected Fields
        /// <summary>
        /// Highest value which is possible
        /// </summary>
        protected int _max = 50;
        
        /// <summary>
        /// Lowest value which is possible
        /// </summary>
        protected int _min = -50;

        /// <summary>
        /// Current value of the property
        /// </summary>
        protected int _value;

        /// <summary>
        /// Value which is set by default in case properties must be reset to default values.
        /// </summary>
        protected int _defaultValue;

        /// <summary>
        /// Value which is used to change the values by a fixed amount.
        /// </summary>
        protected int _step = 1;
        #endregion
        
        #region Public Properties
        /// <summary>
        /// Returns the default value, which has been set withput any user interaction
        /// </summary>
        public int DefaultValue {
            get { return this._defaultValue; }
        }
        
        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public int Value {
            get {
                return this._value;
            }
            set {
                if( value > this.Max ) {
                    value = this.Max;
                } else if( value < this.Min ) {
                    value = this.Min;
                }

                if( this._value != value ) {
                    UndoRedo.ObjectUndoUnit.SetProperty( this, "Value", this._value, value );
                    this._value = value;
                    NotifyPropertyChanged( "Value" );
                }
            }
        }

        /// <summary>
        /// Gets the maximum value possible in this property
        /// </summary>
        public int Max {
            get { return this._max; }
        }
        
        /// <summary>
        /// Gets the minimum value possible in this property
        /// </summary>
        public int Min {
            get { return this._min; }
        }

        public int Step { get { return this._step; } }

        /// <summary>
        /// Returns true if the value has been changed from it's constructor value.
        /// </summary>
        public override bool IsModified {
            get {
                return base.IsModified || !(this.DefaultValue == this.Value);
            }
        }
        #endregion
        
        #region Public Methods
        /// <summary>
        /// Initializes an empty long value
        /// </summary>
        public FXPropertyLong() {
            this._type = FXPropertyType.Long;
        }

        /// <summary>
        /// Initializes a new instance of the FXPropertyLong class
        /// with values from ar FXProperty
        /// </summary>
        internal FXPropertyLong( FXProperty fx ) : base( fx ) {
            FXPropertyLong fxLong = fx as FXPropertyLong;

            this._type = FXPropertyType.Long;
            this._name = fxLong.Name;
            this._neeIndex = fxLong.NeeIndex;
            this._interplateMethod = fxLong.InterpolateMethod;

            this._defaultValue = fxLong.DefaultValue;
            this._value = fxLong.Value;
            this._max = fxLong.Max;
            this._min = fxLong.Min;
            this._step = fxLong.Step;
        }
        #endregion
        
        #region Internal (Syncronization) Methods
        /// <summary>
        /// Promotes the values from the NeExxxxxInterop-Component to the .NET-Component.
        /// </summary>
        internal override void LoadFromNee() {
            NFX.IFXPropertyLong fxLong = this._fxProperty as NFX.IFXPropertyLong;
            this._value = fxLong.Value;
            this._defaultValue = this._value;

            this._min = fxLong.ValueMin;
            this._max = fxLong.ValueMax;
            this._step = fxLong.ValueStep;
        }

        /// <summary>
        /// Promotes the values from the NeEVxxxx-Component to the NeExxxxxInterop-Component.
        /// </summary>
        internal override void SyncToNee() {
            if( this._neeIndex < 0 || this._fxPropertySet == null ) {
                throw new ArgumentException();
            }

            NFX.IFXPropertyLong fxLong = this._fxProperty as NFX.IFXPropertyLong;
            fxLong.Value = this._value;
            fxLong.InterpolateMethodType = this.ConvertToNee( this._interplateMethod );

            this._fxPropertySet.SetProperty( this._neeIndex, this._fxProperty );
        }
        
        /// <summary>
        /// Low level function to set an temporary value.
        /// </summary>
        /// <param name="value">Value which should be set</param>
        /// <returns>True in case the NeEVxxxx property has been created. False otherwise.</returns>
        public bool TrySyncTemporaryValueToNee( int value ) {
            if( value > this.Max ) {
                value = this.Max;
            } else if( value < this.Min ) {
                value = this.Min;
            }

            if( this._neeIndex < 0 || this._fxPropertySet == null || this._fxProperty == null ) {
                return false;
            }

            NFX.IFXPropertyLong fxLong = this._fxProperty as NFX.IFXPropertyLong;
            fxLong.Value = value;
            fxLong.InterpolateMethodType = this.ConvertToNee( this._interplateMethod );

            this._fxPropertySet.SetProperty( this._neeIndex, this._fxProperty );
            
            return true;
        }

        internal override void SyncValueFrom( FXProperty property ) {
            FXPropertyLong fxlong = ( FXPropertyLong ) property;
            this.InterpolateMethod = fxlong.InterpolateMethod;
            this.Value = fxlong.Value;
        }

        public override object Clone() {
            return new FXPropertyLong( this );
        }

        internal override void Serialize( SelleVan.Editing.Serialization.FXProperty property ) {
            base.Serialize( property );
            SelleVan.Editing.Serialization.FXPropertyLong longProperty = property as SelleVan.Editing.Serialization.FXPropertyLong;
            if( longProperty != null ) {
                longProperty.Value = this._value;
            }
        }

        internal override void Deserialize( SelleVan.Editing.Serialization.FXProperty property ) {
            base.Deserialize( property );
            SelleVan.Editing.Serialization.FXPropertyLong longProperty = property as SelleVan.Editing.Serialization.FXPropertyLong;
            if( longProperty != null ) {
                this.Value = longProperty.Value;
            }
        }
        #endregion
    }
}
