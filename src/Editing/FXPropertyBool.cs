/*
 * Keeps one boolean effect property of the editor in step with its nee property object.
 * LoadFromNee reads the nee value and makes it the default. Edits go through Value, so each real
 * change is recorded for undo and announced. SyncToNee writes the value and interpolation method
 * back into the nee property set at _neeIndex. Serialize and Deserialize handle only the value and
 * leave the shared fields to the base class.
 */
namespace SelleVan.Editing
{
	using System;

	public class FXPropertyBool : FXProperty
	{
		protected bool _value;

		protected bool _defaultValue;

		public bool DefaultValue
		{
			get
			{
				return _defaultValue;
			}
		}

		public bool Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Equal values skip this block, so setting the same value again adds no undo step
				// and raises no notice; the undo unit gets the old value before the field changes.
				if (_value != value)
				{
					Utilities.UndoRedo.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
					_value = value;

					NotifyPropertyChanged("Value");
				}
			}
		}

		public override bool IsModified
		{
			get
			{
				// Compares against the value read by LoadFromNee; e.g. default true and value
				// false reports modified even when the base does not.
				return base.IsModified || !(DefaultValue == Value);
			}
		}

		public FXPropertyBool()
		{
			_type = FXPropertyType.Bool;
		}

		internal FXPropertyBool(FXProperty fx) : base(fx)
		{
			FXPropertyBool p = fx as FXPropertyBool;
			_type = FXPropertyType.Bool;
			_neeIndex = p.NeeIndex;
			_name = p.Name;
			_interplateMethod = p.InterpolateMethod;
			_value = p.Value;
			_defaultValue = p.DefaultValue;
		}

		/// <summary>
		/// loaded from nee
		/// </summary>
		internal override void LoadFromNee()
		{
			NFX.IFXPropertyBool p = (NFX.IFXPropertyBool) _fxProperty;
			_value = p.Value;
			_defaultValue = _value;
		}

		/// <summary>
		/// Sync property to nee
		/// </summary>
		internal override void SyncToNee()
		{
			if(_neeIndex < 0 || _fxPropertySet == null)
				throw new ArgumentException();

			NFX.IFXPropertyBool p = (NFX.IFXPropertyBool) _fxProperty;
			p.Value = _value;
			p.InterpolateMethodType = base.ConvertToNee(_interplateMethod);
			_fxPropertySet.SetProperty(_neeIndex,(NFX.IFXProperty)p);
		}

		internal override void SyncValueFrom(FXProperty property)
		{
			FXPropertyBool fxp = (FXPropertyBool)property;
			this.InterpolateMethod = fxp.InterpolateMethod;
			this.Value = fxp.Value;
		}

		/// <summary>
		/// clone
		/// </summary>
		public override object Clone()
		{
			return new FXPropertyBool(this);
		}

		internal override void Serialize(Serialization.FXProperty property)
		{
			base.Serialize(property);
			
			Serialization.FXPropertyBool fx = property as Serialization.FXPropertyBool;
			if( fx != null )
			{
				fx.Value = _value;
			}
		}

		internal override void Deserialize(Serialization.FXProperty property)
		{
			base.Deserialize(property);

			Serialization.FXPropertyBool fx = property as Serialization.FXPropertyBool;
			if(fx != null)
			{
				this.Value = fx.Value;
			}
		}
	}
}
