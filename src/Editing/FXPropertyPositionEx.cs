namespace SelleVan.Editing {
    using Utils = SelleVan.Utilities;
    using UndoRedo = SelleVan.Utilities.UndoRedo;

    /// <summary>
    /// Contains values to describe a position (2 values, X and Y). A subclass from FXPropertyPosition that alloews to syncronize the position with
    /// another position.
    /// </summary>
    public sealed class FXPropertyPositionEx : FXPropertyPosition {
        /// <summary>
        /// The position which is kept in sync with this position
        /// </summary>
        public FXPropertyPosition _relatedPosition;

        public FXPropertyPosition RelatedPosition {
            set { _relatedPosition = value; }
        }

        public override double ValueX {
            get {
                return base.ValueX;
            }
            set {
                base.ValueX = value;
                if( this._relatedPosition != null )
                    this._relatedPosition.ValueX = value;

            }
        }

        public override double ValueY {
            get {
                return base.ValueY;
            }
            set {
                base.ValueY = value;
                if( this._relatedPosition != null )
                    this._relatedPosition.ValueY = value;
            }
        }

        public override InterpolateMethod InterpolateMethod {
            get {
                return base.InterpolateMethod;
            }
            set {
                base.InterpolateMethod = value;
                if( _relatedPosition != null ) {
                    _relatedPosition.InterpolateMethod = value;
                }
            }
        }
    }
}
