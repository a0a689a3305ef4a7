/*
 * Same pattern as the boolean property, but for a colour stored as a uint. LoadFromNee takes the
 * nee value as both current and default, the Value setter records undo and notifies, and SyncToNee
 * pushes the value and interpolation method into the nee property set at _neeIndex.
 */
namespace SelleVan.Editing
{
	using System;

	public class FXPropertyColor : FXProperty
	{
		protected uint _value;
		protected uint _defaultValue;

		public uint DefaultValue
		{
			get
			{
				return _defaultValue;
			}
		}

		public uint Value
		{
			get
			{
				return _value;
			}
			set
			{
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
				return base.IsModified || !(DefaultValue == Value);
			}
		}

		public FXPropertyColor()
		{
			_type = FXPropertyType.Color;
		}

		/// <summary>
		/// Copy constructor used by Clone; fx must be an FXPropertyColor, otherwise the cast gives
		/// null and the first field copy throws.
		/// </summary>
		internal FXPropertyColor(FXProperty fx) : base(fx)
		{
			FXPropertyColor p = fx as FXPropertyColor;
			_type = FXPropertyType.Color;
			_name = p.Name;
			_neeIndex = p.NeeIndex;
			_interplateMethod = p.InterpolateMethod;
			_value = p.Value;
			_defaultValue = p.DefaultValue;
		}

		/// <summary>
		/// loaded from nee
		/// </summary>
		internal override void LoadFromNee()
		{
			NFX.IFXPropertyColor p = (NFX.IFXPropertyColor) _fxProperty;
			_value = p.Value;
			_defaultValue = _value;
		}

		/// <summary>
		/// Sync property to nee
		/// </summary>
		internal override void SyncToNee()
		{
			// A property with no nee index or no property set cannot be written back, so the call
			// is rejected before the nee object is touched.
			if(_neeIndex < 0 || _fxPropertySet == null)
				throw new ArgumentException();

			NFX.IFXPropertyColor p = (NFX.IFXPropertyColor) _fxProperty;
			p.Value = _value;
			p.InterpolateMethodType = base.ConvertToNee(_interplateMethod);
			_fxPropertySet.SetProperty(_neeIndex,(NFX.IFXProperty)p);
		}

		internal override void SyncValueFrom(FXProperty property)
		{
			FXPropertyColor fxp = (FXPropertyColor)property;
			this.InterpolateMethod = fxp.InterpolateMethod;
			this.Value = fxp.Value;
		}

		/// <summary>
		/// clone
		/// </summary>
		public override object Clone()
		{
			return new FXPropertyColor(this);
		}

		internal override void Serialize(Serialization.FXProperty property)
		{
			base.Serialize(property);

			Serialization.FXPropertyColor fx = property as Serialization.FXPropertyColor;
			if( fx != null )
			{
				fx.Value = _value;
			}
		}

		internal override void Deserialize(Serialization.FXProperty property)
		{
			base.Deserialize(property);

			// Deserialize goes through the Value setter, so a restored value that differs is
			// recorded for undo and raises a change notice.
			Serialization.FXPropertyColor fx = property as Serialization.FXPropertyColor;
			if(fx != null)
			{
				this.Value = fx.Value;
			}
		}
	}
}
