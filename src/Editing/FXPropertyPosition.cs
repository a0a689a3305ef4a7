namespace SelleVan.Editing {
    using System;
    using System.Windows;

    using Utils = SelleVan.Utilities;
    using UndoRedo = SelleVan.Utilities.UndoRedo;

    /// <summary>
    /// Contais values to describe a position (2 values, X and Y)
    /// </summary>
    public class FXPropertyPosition : FXProperty {
        #region Protected Fields

        /// <summary>
        /// The Value in X-Direction of the Effect
        /// </summary>
        protected double _valueX;
        
        /// <summary>
        /// The default  Value in X-Direction of the Effect
        /// </summary>
        protected double _defaultValueX;
        
        /// <summary>
        /// The Value in Y-Direction of the Effect
        /// </summary>
        protected double _valueY;
        
        /// <summary>
        /// The default Value in Y-Direction of the Effect
        /// </summary>
        protected double _defaultValueY;
        
        /// <summary>
        /// Dimension of area where X has a valid range. 
        /// </summary>
        protected double _maxX;
        
        /// <summary>
        /// Dimension of area where Y has a valid range. 
        /// </summary>
        protected double _maxY;

        /// <summary>
        /// Minimum value which is possible to move effect in horizontal direction.
        /// </summary>
        protected double _minX;

        /// <summary>
        /// Minimum value which is possible to move effect in vertical direction.
        /// </summary>
        protected double _minY;
        #endregion

        #region Public Properties
        /// <summary>
        /// The default value of the horizontal position, which has been set 
        /// without any user interaction
        /// </summary>
        public double DefaultValueX {
            get { return this._defaultValueX; }
        }
        
        /// <summary>
        /// The horizontal position of the effect on an effect
        /// </summary>
        public virtual double ValueX {
            get {
                return this._valueX;
            }
            set {
                if( value > this.MaxX ) {
                    value = this.MaxX;
                } else if( value < this.MinX ) {
                    value = this.MinX;
                }

                if( this._valueX != value ) {
                    UndoRedo.ObjectUndoUnit.SetProperty( this, "ValueX", this._valueX, value );
                    this._valueX = value;
                    NotifyPropertyChanged( "ValueX" );
                }
            }
        }
        
        /// <summary>
        /// The default value of the vertical posiion, which has been set without 
        /// any user interaction
        /// </summary>
        public double DefaultValueY {
            get { return this._defaultValueY; }
        }

        /// <summary>
        /// The vertical position of the effect on an effect
        /// </summary>
        public virtual double ValueY {
            get {
                return this._valueY;
            }
            set {
                if( value > this.MaxY ) {
                    value = this.MaxY;
                } else if( value < this.MinY ) {
                    value = this.MinY;
                }
                
                if( this._valueY != value ) {
                    UndoRedo.ObjectUndoUnit.SetProperty( this, "ValueY", this._valueY, value );
                    this._valueY = value;
                    NotifyPropertyChanged( "ValueY" );
                }
            }
        }
        
        /// <summary>
        /// The maximum horizontal value of the effect
        /// </summary>
        public double MaxX {
            get { return this._maxX; }
        }
        
        /// <summary>
        /// The maximum vertical value of the effect
        /// </summary>
        public double MaxY {
            get { return this._maxY; }
        }

        /// <summary>
        /// Minimum valid Value in horizontal direction.
        /// </summary>
        public double MinX {
            get { return this._minX; }
        }
        
        /// <summary>
        /// Minimum valid value in vertical direction.
        /// </summary>
        public double MinY {
            get { return this._minY; }
        }
        /// <summary>
        /// True if the property has been modified against the defined 
        /// default values.
        /// </summary>
        public override bool IsModified {
            get {
                return base.IsModified || this.DefaultValueX != this.ValueX || this.DefaultValueY != this.ValueY;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Initializes an empty position
        /// </summary>
        public FXPropertyPosition() {
            this._type = FXPropertyType.Position;
        }

        /// <summary>
        /// Initializes a new instance of the FXPropertyPosition class
        /// with values from ar FXProperty
        /// </summary>
        internal FXPropertyPosition( FXProperty fx) : base ( fx ) {
            FXPropertyPosition fxPos = fx as FXPropertyPosition;
            
            this._type = FXPropertyType.Position;
            this._name = fxPos.Name;
            this._neeIndex = fxPos.NeeIndex;
            this._interplateMethod = fxPos.InterpolateMethod;

            this._valueX = fxPos.ValueX;
            this._valueY = fxPos.ValueY;
            this._defaultValueX = fxPos.DefaultValueX;
            this._defaultValueY = fxPos.DefaultValueY;
            this._maxX = fxPos.MaxX;
            this._maxY = fxPos.MaxY;
            this._minX = fxPos.MinX;
            this._minY = fxPos.MinY;
        }
        #endregion

        #region Internal (Syncronization) Methods
        /// <summary>
        /// Promotes the values from the NeExxxxxInterop-Component to the .NET-Component
        /// </summary>
        internal override void LoadFromNee() {
            NFX.IFXPropertyPosition fxPosition = this._fxProperty as NFX.IFXPropertyPosition;
            this._valueX = fxPosition.X;
            this._defaultValueX = this._valueX;
            this._valueY = fxPosition.Y;
            this._defaultValueY = this._valueY;

            this._maxX = fxPosition.MaxX;
            this._maxY = fxPosition.MaxY;
            this._minX = fxPosition.MinX;
            this._minY = fxPosition.MinY;
        }

        /// <summary>
        /// Promotes the values from the NeEVxxxx-Component to the NeExxxxxInterop-Component.
        /// </summary>
        internal override void SyncToNee() {
            if( this._neeIndex < 0 || this._fxPropertySet == null ) {
                throw new ArgumentException();
            }
            
            NFX.IFXPropertyPosition fxPosition = this._fxProperty as NFX.IFXPropertyPosition;
            fxPosition.X = this._valueX;
            fxPosition.Y = this._valueY;
            
            fxPosition.InterpolateMethodType = ConvertToNee( this._interplateMethod );
            this._fxPropertySet.SetProperty( this._neeIndex, this._fxProperty );
        }

        internal override void SyncValueFrom( FXProperty property ) {
            FXPropertyPosition fxPos = ( FXPropertyPosition ) property;
            this.InterpolateMethod = fxPos.InterpolateMethod;
            this.ValueX = fxPos.ValueX;
            this.ValueY = fxPos.ValueY;
        }
        
        public override object Clone() {
            return new FXPropertyPosition( this );
        }

        internal override void Serialize( SelleVan.Editing.Serialization.FXProperty property ) {
            base.Serialize( property );
            SelleVan.Editing.Serialization.FXPropertyPosition position = property as SelleVan.Editing.Serialization.FXPropertyPosition;
            if( position != null ) {
                position.ValueX = this._valueX;
                position.ValueY = this._valueY;
            }
        }

        internal override void Deserialize( SelleVan.Editing.Serialization.FXProperty property ) {
            base.Deserialize( property );
            SelleVan.Editing.Serialization.FXPropertyPosition position = property as SelleVan.Editing.Serialization.FXPropertyPosition;
            if( position != null ) {
                this.ValueX = position.ValueX;
                this.ValueY = position.ValueY;
            }
        }
        #endregion
    }
}
