/*
 * Base for one effect property that mirrors a property in the effect engine, found by a fixed
 * index inside an engine property set. LoadValue resolves that engine property, reads its display
 * and internal names and its interpolation, then lets the subclass read the value through
 * LoadFromNee; subclasses also clone, write back through SyncToNee and copy values from another
 * property. Interpolation is translated between the engine's enum and the editor's, and only
 * supported combinations are accepted. Serialization keeps name, type and interpolation, and the
 * undo history is held weakly.
 */
using System;
using System.Text;
using SelleVan.Common;
using SelleVan.Utilities.UndoRedo;
using SelleVan.Editing.Serialization;
using System.Runtime.CompilerServices;

namespace SelleVan.Editing
{
    public abstract class FXProperty : DataModel, IUndoableObject, ICloneable, IDisposable
    {
        #region Members
        /// <summary>
        /// Index of this property inside the engine set; used again whenever the set is replaced.
        /// </summary>
        protected uint _neeIndex;
        protected string _name;
        protected string _internalName;
        protected FXPropertyType _type;
        protected InterpolateMethod _interplateMethod;

        protected NFX.IFXPropertyConfig _fxPropertyConfig;
        protected NFX.IFXPropertySet _fxPropertySet;
        protected NFX.IFXProperty _fxProperty;
        protected PropertySet _propertySet;

        //Undo
        WeakReference _undoHistory;
        #endregion

        public abstract object Clone();      
        internal abstract void LoadFromNee();
        internal abstract void SyncToNee();
        internal abstract void SyncValueFrom(FXProperty property);
        #region Properties
        public string Name
        {
            get { return _name; }
            internal set { _name = value; }
        }

        public string InternalName
        {
            get { return _internalName; }
            internal set { _internalName = value; }
        }
        public PropertySet PropertySet
        {
            get { return _propertySet; }
            set { _propertySet = value; }
        }

        public FXPropertyType Type
        {
            get { return _type; }
        }

        internal virtual NFX.IFXPropertySet FXPropertySet
        {
            get
            {
                return _fxPropertySet;
            }
            // Replacing the engine set looks the property up again at the same index; a null set
            // keeps the previous property.
            set
            {
                _fxPropertySet = value;
                if(_fxPropertySet != null)                    
                {
                   _fxProperty  = _fxPropertySet.GetProperty(_neeIndex);
                }
            }
        }

        public virtual InterpolateMethod InterpolateMethod
        {
            get
            {
                return _interplateMethod;
            }
            // Unchanged or unsupported methods are ignored without notice; for example, Bezier on
            // a Color property leaves the current method in place.
            set
            {
                if (_interplateMethod != value && IsThisMethodSupported(value))
                {
                    _interplateMethod = value;
                    NotifyPropertyChanged("InterpolateMethod");
                }
            }
        }

        /// <summary>
        /// True when the engine set is a static property set; only then does the copy constructor
        /// share the engine references.
        /// </summary>
        public bool IsStaticProperty
        {
            get { return _fxPropertySet is NFX.IFXStaticPropertySet; }
        }
        #endregion

        internal uint NeeIndex
        {
            get { return _neeIndex; }
        }

        public virtual bool IsModified
        {
            get { return false; }
        }

        public FXProperty()
        {
        }

        /// <summary>
        /// Shares the engine config. The engine set and property are shared only for static
        /// properties; otherwise they stay null until FXPropertySet is assigned. Names, type and
        /// interpolation are not copied here.
        /// </summary>
        public FXProperty(FXProperty fx)
        {
            _fxPropertyConfig = fx._fxPropertyConfig;
            if (fx.IsStaticProperty)
            {
                _fxPropertySet = fx._fxPropertySet;
                _fxProperty = fx._fxProperty;
            }
        }

        #region NFX Methods
        /// <summary>
        /// Both Catmull-Rom variants map to Bezier, so a property loaded with the variant that
        /// ignores relative time is written back as plain Catmull-Rom. Unlisted engine methods
        /// become None.
        /// </summary>
        protected InterpolateMethod ConvertFromNee(NFX.FXInterpolateMethod method)
        {
            switch (method)
            {
                case NFX.FXInterpolateMethod.cJumpMethod:
                    return InterpolateMethod.Jump;
                case NFX.FXInterpolateMethod.cLinearMethod:
                    return InterpolateMethod.Linear;
                case NFX.FXInterpolateMethod.cCatmullRomMethod:
                case NFX.FXInterpolateMethod.cCatmullRomIgnoringRelativeTimeMethod:
                    return InterpolateMethod.Bezier;
                default:
                    return InterpolateMethod.None;
            }
        }

        /// <summary>
        /// None and any other unlisted value are sent to the engine as linear.
        /// </summary>
        protected NFX.FXInterpolateMethod ConvertToNee(InterpolateMethod method)
        {
            switch (method)
            {
                case InterpolateMethod.Jump:
                    return NFX.FXInterpolateMethod.cJumpMethod;
                case InterpolateMethod.Linear:
                    return NFX.FXInterpolateMethod.cLinearMethod;
                case InterpolateMethod.Bezier:
                    return NFX.FXInterpolateMethod.cCatmullRomMethod;
                default:
                    return NFX.FXInterpolateMethod.cLinearMethod;
            }
        }

        /// <summary>
        /// Unknown, Enum, Frame and Text properties accept no interpolation change at all.
        /// </summary>
        protected bool IsThisMethodSupported(InterpolateMethod method)
        {
            if (_type == FXPropertyType.Unknown
                || FXPropertyType.Enum == _type
                || FXPropertyType.Frame == _type
                || FXPropertyType.Text == _type)
            {
                return false;
            }
            //bezier color is not supported. in nee
            if (InterpolateMethod.Bezier == method && FXPropertyType.Color == _type)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Load Nee Properties
        /// <summary>
        /// The index, names, interpolation and engine references are all stored before LoadFromNee
        /// runs, because the subclass reads its value through them. A null property set throws
        /// ArgumentException.
        /// </summary>
        internal void LoadValue(uint index, NFX.IFXPropertySet propertySet, NFX.IFXPropertyConfig config)
        {
            if (index < 0 || propertySet == null)
                throw new ArgumentException("index");

            _fxProperty = propertySet.GetProperty(index);

            _neeIndex = index;
            _name = config.GetString(_fxProperty.NameID);

            _internalName = _fxProperty.Name;

            _interplateMethod = ConvertFromNee(_fxProperty.InterpolateMethodType);

            _fxPropertySet = propertySet;
            _fxPropertyConfig = config;

            LoadFromNee();
        }
        #endregion

        #region IDisposable Methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops the references to the engine objects; the finalizer takes the same path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _fxPropertySet = null;
            _fxProperty = null;
        }

        ~FXProperty()
        {
            Dispose(false);
        }
        #endregion

        #region IUndoableObject
        public virtual History UndoHistory
        {
            get
            {
                if (_undoHistory == null || !_undoHistory.IsAlive)
                    return null;

                return _undoHistory.Target as History;
            }
            set
            {
                _undoHistory = new WeakReference(value);
            }
        }
        #endregion

        #region Serialization
        internal virtual void Serialize(Serialization.FXProperty property)
        {
            if(property != null)
            {
                property.Name = _name;
                property.Type = _type;
                property.InterpolateMethod = InterpolateMethod;
            }
        }

        /// <summary>
        /// Goes through the InterpolateMethod setter, so an unsupported or unchanged method is
        /// ignored; name and type are not restored.
        /// </summary>
        internal virtual void Deserialize(Serialization.FXProperty property)
        {
            if (property != null)
            {
                InterpolateMethod = property.InterpolateMethod;
            }
        }
        #endregion
    }
}
