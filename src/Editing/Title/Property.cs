/*
 * Exposes the parameters of an engine effect as editable items, with one subclass per engine
 * property kind. Effect.AddFXProperty picks a subclass by name. InitValue then copies the index,
 * name, interpolation method, current value and limits out of a property set, and SyncValue binds
 * the wrapper to a set and writes changed values back. Each Value setter records undo, notifies,
 * and calls SyncValue with the bound set, so edits reach the engine only while a set is bound and
 * stay local otherwise. A write happens only when the engine value differs, and it goes through
 * SetProperty on the set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NFX;

namespace SelleVan.Editing.Title
{
    public abstract class Property : DataNote
    {
        /// <summary>
        /// Position of this property inside its set. The same index is used for every set the
        /// wrapper is later bound to.
        /// </summary>
        protected uint _neeIndex;
        /// <summary>
        /// Resource id that InitValue turns into Name through the config's GetString.
        /// </summary>
        protected int _nameId;
        protected string _name;
        /// <summary>
        /// Set by SyncValue and set to null when a keyframe unbinds. Value setters write through
        /// it.
        /// </summary>
        protected IFXPropertySet _propertySet;
        protected FXInterpolateMethod _interplateMethod;

        public string Name
        {
            get { return _name; }
        }

        public uint NeeIndex
        {
            get { return _neeIndex; }
        }
        public int NameId
        {
            get { return _nameId; }
        }

        internal IFXPropertySet FXPropertySet
        {
            get {return _propertySet;}
        }        
        
        /// <summary>
        /// The new method reaches the bound set through the base SyncValue, which every subclass
        /// override calls first.
        /// </summary>
        public FXInterpolateMethod InterpolateMethod
        {
            get { return _interplateMethod; }
            set 
            {
                DataNote.ObjectUndoUnit.SetProperty(this, "InterpolateMethod", _interplateMethod, value);
                _interplateMethod = value;
                NotifyPropertyChanged("InterpolateMethod");
                SyncValue(_propertySet);
            }
        }

        /// <summary>
        /// Reads from the given set but does not bind to it; binding happens in SyncValue.
        /// Subclasses call this first so _neeIndex is set before they read their typed value.
        /// </summary>
        internal virtual void InitValue(uint index, IFXPropertySet propertySet, IFXPropertyConfig config)
        {
            _neeIndex = index;
            _nameId = propertySet.GetProperty(_neeIndex).NameID;
            _interplateMethod = propertySet.GetProperty(_neeIndex).InterpolateMethodType;
            // Uses the config passed in, which Effect supplies as its effect's PropertyConfig.
            _name = config.GetString(_nameId);
        }

        /// <summary>
        /// Passing null unbinds. Otherwise the interpolation method is written back only when it
        /// differs.
        /// </summary>
        internal virtual void SyncValue(IFXPropertySet propertySet)
        {
            _propertySet = propertySet;
            if (propertySet != null)
            {
                var property = propertySet.GetProperty(_neeIndex);
                if (property.InterpolateMethodType != _interplateMethod)
                {
                    property.InterpolateMethodType = _interplateMethod;
                    propertySet.SetProperty(_neeIndex, (IFXProperty)property);
                }
            }
        }
    }

    /// <summary>
    /// Wraps a boolean engine property.
    /// </summary>
    public class PropertyBool : Property
    {
        protected bool _value;

        public bool Value
        {
            get { return _value; }
            set 
            {
                // Same order as every subclass: undo records the old value, the field changes,
                // listeners are notified, and then the bound set, if any, receives the value.
                DataNote.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
                _value = value;
                NotifyPropertyChanged("Value");
                SyncValue(_propertySet);
            }
        }

        protected override void DoAdded(DataNote parent)
        {
            base.DoAdded(parent);
        }

        internal override void InitValue(uint index, IFXPropertySet propertySet, IFXPropertyConfig config)
        {
            base.InitValue(index, propertySet, config);
            IFXPropertyBool property = propertySet.GetProperty(_neeIndex) as IFXPropertyBool;
            _value = property.Value;
        }

        internal override void SyncValue(IFXPropertySet propertySet)
        {
            base.SyncValue(propertySet);
            if (propertySet != null)
            {
                IFXPropertyBool property = propertySet.GetProperty(_neeIndex) as IFXPropertyBool;
                // The values are compared first, so an unchanged value causes no SetProperty call.
                if (property.Value != this._value)
                {
                    property.Value = _value;
                    propertySet.SetProperty(_neeIndex, (IFXProperty)property);
                }
            }
        }
 
    }

    /// <summary>
    /// Wraps an integer engine property whose range and step are read once in InitValue.
    /// </summary>
    public class PropertyLong : Property
    {
        protected int _value;
        /// <summary>
        /// The limits are for editors; the Value setter does not clamp against them.
        /// </summary>
        protected int _max;
        protected int _min;
        protected int _step;

        public int Max
        {
            get { return _max; }
        }

        public int Min
        {
            get { return _min; }
        }

        public int Step
        {
            get { return _step; }
        }

        public int Value
        {
            get { return _value; }
            set 
            {
                DataNote.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
                _value = value;
                NotifyPropertyChanged("Value");
                SyncValue(_propertySet);
            }
        }

        protected override void DoAdded(DataNote parent)
        {
            base.DoAdded(parent);
         }

        internal override void InitValue(uint index, IFXPropertySet propertySet, IFXPropertyConfig config)
        {
            base.InitValue(index, propertySet, config);
            // The limits and step are not refreshed when the wrapper is later rebound to another
            // set.
            IFXPropertyLong property = propertySet.GetProperty(_neeIndex) as IFXPropertyLong;
            _value = property.Value;
            _min = property.ValueMin;
            _max = property.ValueMax;
            _step = property.ValueStep;
        }

        internal override void SyncValue(IFXPropertySet propertySet)
        {
            base.SyncValue(propertySet);
            if (propertySet != null)
            {
                IFXPropertyLong property = propertySet.GetProperty(_neeIndex) as IFXPropertyLong;
                if (property.Value != this._value)
                {
                    property.Value = _value;
                    propertySet.SetProperty(_neeIndex, (IFXProperty)property);
                }
            }
        }         
   }

    /// <summary>
    /// Wraps a floating-point engine property whose Min and Max come from the engine at init.
    /// </summary>
    public class PropertyDouble : Property
    {
        protected double _value;
        protected double _max;
        protected double _min;

        public double Max
        {
            get { return _max; }
        }

        public double Min
        {
            get { return _min; }
        }

        public double Value
        {
            get 
            { 
                return _value; 
            }
            set 
            {
                DataNote.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
                _value = value;
                NotifyPropertyChanged("Value");
                SyncValue(_propertySet);
            }
        }

        protected override void DoAdded(DataNote parent)
        {
            base.DoAdded(parent);
         }

        internal override void InitValue(uint index, IFXPropertySet propertySet, IFXPropertyConfig config)
        {
            base.InitValue(index, propertySet, config);
            IFXPropertyDouble property = propertySet.GetProperty(_neeIndex) as IFXPropertyDouble;
            _value = property.Value;
            _min = property.ValueMin;
            _max = property.ValueMax;
        }

        internal override void SyncValue(IFXPropertySet propertySet)
        {
            base.SyncValue(propertySet);
            if (propertySet != null)
            {
                IFXPropertyDouble property = propertySet.GetProperty(_neeIndex) as IFXPropertyDouble;
                // Uses an exact comparison, so any different double, however small, is written
                // back.
                if (property.Value != this._value)
                {
                    property.Value = _value;
                    propertySet.SetProperty(_neeIndex, (IFXProperty)property);
                }
            }
        }
        
   }

    /// <summary>
    /// Wraps an enumeration property. Value is the selected index and Items holds the display
    /// strings.
    /// </summary>
    public class PropertyEnum : Property
    {
        /// <summary>
        /// Filled only by InitValue, so a wrapper that was never initialized has no items.
        /// </summary>
        protected List<string> _items = new List<string>();
        protected int _value;

        public List<string> Items
        {
            get { return _items; }
        }

        public int Value
        {
            get { return _value; }
            set 
            {
                DataNote.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
                _value = value;
                NotifyPropertyChanged("Value");
                SyncValue(_propertySet);
            }
        }

        protected override void DoAdded(DataNote parent)
        {
            base.DoAdded(parent);
        }
        internal override void InitValue(uint index, IFXPropertySet propertySet, IFXPropertyConfig config)
        {
            base.InitValue(index, propertySet, config);
            IFXPropertyEnum property = propertySet.GetProperty(_neeIndex) as IFXPropertyEnum;
            _value = (int)property.Index;

            // Each item is a resource id turned into text through the config, so Items[i] is the
            // label for index i.
            uint count = property.ValueCount;
            for (uint i = 0; i < count; i++)
            {
                int resourceIndex = property.GetValueItem((int)i);
                string item = config.GetString(resourceIndex);
                _items.Add(item);
            }
        }

        internal override void SyncValue(IFXPropertySet propertySet)
        {
            base.SyncValue(propertySet);
            if (propertySet != null)
            {
                IFXPropertyEnum property = propertySet.GetProperty(_neeIndex) as IFXPropertyEnum;
                // Writes the index, not the label.
                if (property.Index != this._value)
                {
                    property.Index = _value;
                    propertySet.SetProperty(_neeIndex, (IFXProperty)property);
                }
            }
        }

    }

    /// <summary>
    /// Wraps a color property held as a 32-bit unsigned value, copied as is in both directions.
    /// </summary>
    public class PropertyColor : Property
    {
        protected uint _value;

        public uint Value
        {
            get { return _value; }
            set
            {
                DataNote.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
                _value = value;
                NotifyPropertyChanged("Value");
                SyncValue(_propertySet);
            }
        }

        protected override void DoAdded(DataNote parent)
        {
            base.DoAdded(parent);
        }

        internal override void InitValue(uint index, IFXPropertySet propertySet, IFXPropertyConfig config)
        {
            base.InitValue(index, propertySet, config);
            IFXPropertyColor property = propertySet.GetProperty(_neeIndex) as IFXPropertyColor;
            _value = property.Value;
        }

        internal override void SyncValue(IFXPropertySet propertySet)
        {
            base.SyncValue(propertySet);
            if (propertySet != null)
            {
                IFXPropertyColor property = propertySet.GetProperty(_neeIndex) as IFXPropertyColor;
                if (property.Value != this._value)
                {
                    property.Value = _value;
                    propertySet.SetProperty(_neeIndex, (IFXProperty)property);
                }
            }
        }
        
   }

    /// <summary>
    /// Wraps a frame property whose value is the engine property's FilePath string.
    /// </summary>
    public class PropertyFrame : Property
    {
        protected string _value;
        
        public string Value
        {
            get { return _value; }
            set
            {
                DataNote.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
                _value = value;
                NotifyPropertyChanged("Value");
                SyncValue(_propertySet);
            }
        }

        protected override void DoAdded(DataNote parent)
        {
            base.DoAdded(parent);
        }

        internal override void InitValue(uint index, IFXPropertySet propertySet, IFXPropertyConfig config)
        {
            base.InitValue(index, propertySet, config);
            IFXPropertyFrame property = propertySet.GetProperty(_neeIndex) as IFXPropertyFrame;
            _value = property.FilePath;
        }

        internal override void SyncValue(IFXPropertySet propertySet)
        {
            base.SyncValue(propertySet);
            if (propertySet != null)
            {
                IFXPropertyFrame property = propertySet.GetProperty(_neeIndex) as IFXPropertyFrame;
                // String inequality compares by content, so setting the same path again writes
                // nothing.
                if (property.FilePath != this._value)
                {
                    property.FilePath = _value;
                    propertySet.SetProperty(_neeIndex, (IFXProperty)property);
                }
            }
        }
    }

    /// <summary>
    /// Plain mutable point used for position values and their limits.
    /// </summary>
    public class FxPosition
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// Wraps a two-coordinate position property with per-axis limits.
    /// </summary>
    public class PropertyPosition : Property
    {
        /// <summary>
        /// These instances exist from construction, so InitValue fills them in place instead of
        /// replacing them.
        /// </summary>
        protected FxPosition _value = new FxPosition();
        protected FxPosition _max = new FxPosition();
        protected FxPosition _min = new FxPosition();

        public FxPosition Max
        {
            get { return _max; }
        }

        public FxPosition Min
        {
            get { return _min; }
        }

        public FxPosition Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The setter stores the given FxPosition reference. Changing X or Y on the
                // returned object afterwards goes through no undo, notification or SyncValue.
                DataNote.ObjectUndoUnit.SetProperty(this, "Value", _value, value);
                _value = value;
                NotifyPropertyChanged("Value");
                SyncValue(_propertySet);
            }
        }

        protected override void DoAdded(DataNote parent)
        {
            base.DoAdded(parent);
        }

        internal override void InitValue(uint index, IFXPropertySet propertySet, IFXPropertyConfig config)
        {
            base.InitValue(index, propertySet, config);
            IFXPropertyPosition property = propertySet.GetProperty(_neeIndex) as IFXPropertyPosition;
            _value.X = property.X;
            _value.Y = property.Y;
            _min.X = property.MinX;
            _min.Y = property.MinY; 
            _max.X = property.MaxX;
            _max.Y = property.MaxY;
        }        

        internal override void SyncValue(IFXPropertySet propertySet)
        {
            base.SyncValue(propertySet);
            if (propertySet != null)
            {
                IFXPropertyPosition property = propertySet.GetProperty(_neeIndex) as IFXPropertyPosition;
                // If either coordinate differs, both are written in one SetProperty call.
                if (property.X != _value.X || property.Y != _value.Y)
                {
                    property.X = _value.X;
                    property.Y = _value.Y;
                    propertySet.SetProperty(_neeIndex, (IFXProperty)property);
                }
            }
        }        
   }
}
