/*
 * Holds a double effect property limited to the range its nee property declares. LoadFromNee reads
 * the value, minimum and maximum and makes the value the default. The Value setter clamps into
 * [Min, Max] before it records undo and notifies, and SyncToNee writes the value back into the nee
 * property set at _neeIndex.
 */
namespace SelleVan.Editing
{
	using System;

	public class FXPropertyDouble : FXProperty
	{
		protected double _value;
		protected double _defaultValue;
		protected double _max;
		protected double _min;

		public double DefaultValue
		{
			get
			{
				return _defaultValue;
			}
		}

		public double Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Clamping happens before the change test: with Min 0 and Max 1, setting 1.5
				// stores 1, and if the value is already 1 nothing is recorded. Until LoadFromNee
				// or the copy constructor sets the limits, both are 0, so every set stores 0.
				if( value > Max ) value = Max;
				else if( value < Min ) value = Min;

				if (_value != value)
				{
					Utilities.UndoRedo.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
					_value = value;

					NotifyPropertyChanged("Value");
				}
			}
		}

		public double Max
		{
			get
			{
				return _max;
			}
		}

		public double Min
		{
			get
			{
				return _min;
			}
		}

		public override bool IsModified
		{
			get
			{
				return base.IsModified || !(DefaultValue == Value);
			}
		}

		public FXPropertyDouble()
		{
			_type = FXPropertyType.Double;
		}

		internal FXPropertyDouble(FXProperty fx) : base(fx)
		{
			FXPropertyDouble p = fx as FXPropertyDouble;
			_type = FXPropertyType.Double;
			_name = p.Name;
			_neeIndex = p.NeeIndex;
			_interplateMethod = p.InterpolateMethod;
			_value = p.Value;
			_defaultValue = p.DefaultValue;
			_min = p.Min;
			_max = p.Max;
		}

		/// <summary>
		/// loaded from nee
		/// </summary>
		internal override void LoadFromNee()
		{
			NFX.IFXPropertyDouble p = (NFX.IFXPropertyDouble) _fxProperty;
			// Assigned to the field directly, so the loaded value is neither clamped nor recorded
			// for undo.
			_value = p.Value;
			_defaultValue = _value;
			_max = p.ValueMax;
			_min = p.ValueMin;
		}

		/// <summary>
		/// Sync property to nee
		/// </summary>
		internal override void SyncToNee()
		{
			if(_neeIndex < 0 || _fxPropertySet == null)
				throw new ArgumentException();

			NFX.IFXPropertyDouble p = (NFX.IFXPropertyDouble) _fxProperty;
			p.Value = _value;
			p.InterpolateMethodType = base.ConvertToNee(_interplateMethod);
			_fxPropertySet.SetProperty(_neeIndex,(NFX.IFXProperty)p);
		}

		internal override void SyncValueFrom(FXProperty property)
		{
			FXPropertyDouble fxp = (FXPropertyDouble)property;
			this.InterpolateMethod = fxp.InterpolateMethod;
			this.Value = fxp.Value;
		}

		/// <summary>
		/// clone
		/// </summary>
		public override object Clone()
		{
			return new FXPropertyDouble(this);
		}

		internal override void Serialize(Serialization.FXProperty property)
		{
			base.Serialize(property);

			Serialization.FXPropertyDouble fx = property as Serialization.FXPropertyDouble;
			if( fx != null )
			{
				fx.Value = _value;
			}
		}

		internal override void Deserialize(Serialization.FXProperty property)
		{
			base.Deserialize(property);

			Serialization.FXPropertyDouble fx = property as Serialization.FXPropertyDouble;
			// Going through the setter means a restored value outside the loaded range is clamped.
			if(fx != null)
			{
				this.Value = fx.Value;
			}
		}
	}
}
