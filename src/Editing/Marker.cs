/*
 * Holds one timeline marker: a position, a UI position, a marker type and an enabled flag. Each of
 * these is changed through a property setter that records the old and new values with
 * ObjectUndoUnit and then raises a change notification. The undo history is held only weakly, so a
 * marker does not keep a history alive. A clone copies the history link along with the position,
 * type and flag.
 */
using System;
using SelleVan.Common;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    public class Marker : DataModel, IUndoableObject, ICloneable
    {
        #region Fields

        private long _position;
        private double _uiPosition;
        private ClipMarkerType _type;
        /// <summary>
        /// Weak link to the shared undo History. It is read through UndoHistory, which returns null
        /// when the link is unset or its target has been collected.
        /// </summary>
        private WeakReference _undoHistory;
        private bool _isEnabled = true;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// The constructors write fields directly, so building a marker records no undo step and
        /// raises no notification.
        /// </summary>
        public Marker(long position)
        {
            this._position = position;
        }

        public Marker(ClipMarkerType type, long position)
            : this(position)
        {
            this._type = type;
        }

        /// <summary>
        /// Copies the position, type, enabled flag and history link. UIPosition is not copied and
        /// starts at 0.
        /// </summary>
        protected Marker(Marker cloneItem)
            : this(cloneItem.Position)
        {
            this._isEnabled = cloneItem.IsEnabled;
            this._type = cloneItem.MarkerType;
            this.UndoHistory = cloneItem.UndoHistory;
        }
        #endregion Constructor

        #region Properties

        public long Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (this._position != value)
                {
                    // The undo unit is recorded before the field changes, with the old value first
                    // and the new value second. Setting an equal value skips both the undo unit
                    // and the notification.
                    ObjectUndoUnit.SetProperty(this, "Position", this._position, value);
                    this._position = value;
                    NotifyPropertyChanged("Position");
                    return;
                }
            }
        }

        public double UIPosition
        {
            get
            {
                return _uiPosition;
            }
            set
            {
                // Changes of 0.1 or less are ignored: from 10.0, setting 10.05 does nothing, while
                // 10.2 is stored and recorded.
                if (Math.Abs(_uiPosition - value) > 0.1)
                {
                    ObjectUndoUnit.SetProperty(this, "UIPosition", this._uiPosition, value);
                    this._uiPosition = value;
                    NotifyPropertyChanged("UIPosition");
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (this._isEnabled != value)
                {
                    ObjectUndoUnit.SetProperty(this, "IsEnabled", this._isEnabled, value);
                    this._isEnabled = value;
                    NotifyPropertyChanged("IsEnabled");
                    return;
                }
            }
        }

        public ClipMarkerType MarkerType
        {
            get
            {
                return _type;
            }
            set
            {
                if(this._type != value)
                {
                    ObjectUndoUnit.SetProperty(this, "MarkerType", this._type, value);
                    this._type = value;
                    NotifyPropertyChanged("MarkerType");
                }
            }
        }
        #endregion Properties
        #region IUndoableObject Members

        public History UndoHistory
        {
            get
            {
                if (_undoHistory == null || !_undoHistory.IsAlive)
                    return null;

                return _undoHistory.Target as History;
            }
            // Even a null value is wrapped; that WeakReference is never alive, so the getter then
            // returns null.
            set { _undoHistory = new WeakReference(value); }
        }

        #endregion IUndoableObject Members

        #region ICloneable Members

        public object Clone()
        {
            return new Marker(this);
        }

        #endregion
    }
}
