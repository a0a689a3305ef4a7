/*
 * Speed effect property that holds the track fill mode, the linked audio behavior and whether gaps
 * are filled automatically. Fill mode and linked audio start from the effect configuration, are
 * recorded through ObjectUndoUnit when changed, and raise property notifications. Cloning, syncing
 * and serialization carry these two values along, and the clone also keeps IsAutoFillGap. The NEE
 * sync hooks do nothing for this property.
 */
using System.Linq;
using SelleVan.Editing.Serialization;
using System.Windows;
using SelleVan.Common;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    public class FXPropertySpeed : FXProperty
    {
        /// <summary>
        /// Field initializers read the configuration when each instance is constructed, so later
        /// configuration changes do not alter existing instances.
        /// </summary>
        private TrackOperateMode _fillMode = EditingSolution.Configuration.Effect.TrackOperateMode;
        private LinkedAudioBehavior _linkedAudioBehavior = EditingSolution.Configuration.Effect.LinkedAudioBehavior;

        public FXPropertySpeed()
        {
            _type = FXPropertyType.Speed;
        }

        /// <summary>
        /// This copy constructor backs Clone. It assigns fields directly, bypassing the setters, so
        /// copying records no undo entry and raises no notification.
        /// </summary>
        protected FXPropertySpeed(FXPropertySpeed from)
            : base(from)
        {
            _type = FXPropertyType.Speed;
            _fillMode = from._fillMode;
            _linkedAudioBehavior = from._linkedAudioBehavior;
            IsAutoFillGap = from.IsAutoFillGap;
        }


        public TrackOperateMode FillMode
        {
            get { return _fillMode; }
            set
            {
                // Assigning the current value is a no-op: no undo entry and no notification.
                if( _fillMode != value )
                {
                    ObjectUndoUnit.SetProperty( this, "FillMode", _fillMode, value );
                    _fillMode = value;
                    NotifyPropertyChanged("FillMode");
                }
            }
        }

        public LinkedAudioBehavior LinkedAudioBehavior
        {
            get { return _linkedAudioBehavior; }
            set
            { 
                if(_linkedAudioBehavior != value)
                {
                    // A real change through this public setter is marked in
                    // IsLinkedAudioBehaviorChanged before the undo-aware internal setter applies
                    // it.
                    IsLinkedAudioBehaviorChanged = true;
                    LinkedAudioBehaviorInternal = value;
                }
            }
        }

        /// <summary>
        /// Sets the linked audio behavior with undo support and notifies the UI through LinkedAudioBehavior.
        /// </summary>
        public LinkedAudioBehavior LinkedAudioBehaviorInternal
        {
            get => LinkedAudioBehavior;
            internal set
            {
                // This setter does not compare values, so it records and notifies even when the
                // value is unchanged. The notification uses the public property name so bindings
                // to LinkedAudioBehavior refresh.
                ObjectUndoUnit.SetProperty(this, "LinkedAudioBehaviorInternal", _linkedAudioBehavior, value);
                _linkedAudioBehavior = value;
                NotifyPropertyChanged("LinkedAudioBehavior");
            }
        }

        /// <summary>
        /// Set by the public LinkedAudioBehavior setter when the value actually changes; nothing in
        /// this class resets it.
        /// </summary>
        internal bool IsLinkedAudioBehaviorChanged { get; set; }

        //  Should we fill the gap autometically when doing speed change.
        public bool IsAutoFillGap { get; set; }

        internal override void SyncValueFrom( FXProperty property )
        {
            // The cast throws if property is not an FXPropertySpeed. Values go through the public
            // setters, so changes are undo-recorded and may set IsLinkedAudioBehaviorChanged,
            // while IsAutoFillGap is not synced.
            FXPropertySpeed s = (FXPropertySpeed)property;
            FillMode = s.FillMode;
            LinkedAudioBehavior = s.LinkedAudioBehavior;
        }

        internal override void SyncToNee()
        {
        }

        internal override void LoadFromNee()
        {
        }

        public override object Clone()
        {
            return new FXPropertySpeed( this );
        }

        #region Serialization
        internal override void Serialize( Serialization.FXProperty property )
        {
            base.Serialize( property );

            // Speed fields are written only when the target is a serialization FXPropertySpeed;
            // other targets get just the base fields.
            Serialization.FXPropertySpeed p = property as Serialization.FXPropertySpeed;
            if (p != null)
            {
                p.FillMode = FillMode;
                p.LinkedAudioBehavior = LinkedAudioBehavior;
            }
        }

        internal override void Deserialize( Serialization.FXProperty property )
        {
            base.Deserialize( property );

            Serialization.FXPropertySpeed p = property as Serialization.FXPropertySpeed;
            if ( p != null )
            {
                // Loading uses the public setters, so a differing linked audio value also sets
                // IsLinkedAudioBehaviorChanged.
                FillMode = p.FillMode;
                LinkedAudioBehavior = p.LinkedAudioBehavior;
            }
        }
        #endregion
    }
}
