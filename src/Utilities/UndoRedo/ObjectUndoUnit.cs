using System;
using System.Globalization;

using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Utilities.UndoRedo
{
    /// <summary>
    /// Describes an object property change which can be either undone or redone.
    /// 
    /// ObjectUndoUnits are intended to be created with the SetProperty method, like
    /// so: ObjectUndoUnit.SetProperty(target, "Name", oldName, newName).
    /// </summary>

    public class ObjectUndoUnit : IUndoUnit
    {
        #region Private Members
        /// <summary>
        /// Initializes a new instance of the ObjectUndoUnit.  The target and property
        /// name describe the subject of the change.  The original and new values are the
        /// old and new values associated with the change.
        /// 
        /// This constructor is private, access is available through the static method
        /// SetProperty.
        /// </summary>
        /// <param name="target">The IUndoableObject to whom the change occured.</param>
        /// <param name="propName">The property the change was performed on.</param>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>

        private ObjectUndoUnit(IUndoableObject target, string propName, object oldValue, object newValue)
        {
            _target = target;
            _propName = propName;
            _oldVal = oldValue;
            _newVal = newValue;
        }

        private IUndoableObject _target;
        private string _propName;
        private object _newVal;
        private object _oldVal;
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Creates the ObjectUndoUnit and records it against the IUndoableObject
        /// provided. The target IUndoable object should have its undo manager
        /// property set.
        /// </summary>
        /// <param name="target">The target IUndoableObject.</param>
        /// <param name="propName">The property name the change occurs against.</param>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        public static void SetProperty(IUndoableObject target, string propName, object oldValue, object newValue)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (target.UndoHistory == null || !target.UndoHistory.IsStarted)
            {
                return;
            }

            if (propName == null)
            {
                throw new ArgumentNullException("propName");
            }

            if (propName.Length == 0)
            {
                throw new ArgumentException("A empty propName is not acceptable.", "propName");
            }

            if (!target.UndoHistory.CurrentCommand.IsInUndoRedo)
            {
                target.UndoHistory.CurrentCommand.Add(new ObjectUndoUnit(target, propName, oldValue, newValue));
            }
        }

        public static bool HasSameTarget(ObjectUndoUnit changeTarget, ObjectUndoUnit changeSource )
        {
            return (changeSource.Target == changeTarget.Target) &&
                    string.Equals(changeSource.PropertyName, changeTarget.PropertyName);
        }

        public static IUndoUnit CombineObjectChanges(ObjectUndoUnit preUnit, ObjectUndoUnit curUnit)
        {
        	if (object.Equals(preUnit.OldValue, curUnit.NewValue))
        	{
                //cancel each other, do nothing
        	    return null;
        	}

            curUnit._oldVal = preUnit.OldValue;
            return curUnit;
        }
        #endregion

        #region Public Methods

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0}. Object: {1}, Property: {2}, New Value: {3}, Old Value: {4}",
                "ObjectUndoUnit",    //underlying typename
                Target.GetType().ToString(),
                PropertyName,
                NewValue,
                OldValue
                );
        }

        #region Undo/Redo
        private void DoSetProperty(object value)
        {
            _target.GetType().GetProperty(_propName).SetValue(_target, value, null);
        }
        #endregion
        #endregion

        #region Public Properties

        public IUndoableObject Target
        {
            get
            {
                return _target;
            }
        }

        public string PropertyName
        {
            get
            {
                return _propName;
            }
        }

        public object NewValue
        {
            get
            {
                return _newVal;
            }
        }

        public object OldValue
        {
            get
            {
                return _oldVal;
            }
        }
        #endregion

        #region IUndoUnit
        /// <summary>
        /// Undo the change described in this ObjectUndoUnit.
        /// </summary>
        public void Undo()
        {
            DoSetProperty(_oldVal);
        }

        /// <summary>
        /// Redo the change described in this ObjectUndoUnit.
        /// </summary>
        public void Redo()
        {
            DoSetProperty(_newVal);
        }
        #endregion
    }
}
