using System;
using System.Collections.Generic;

using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Utilities.UndoRedo
{
    /// <summary>
    /// Describes a group of IUndoUnit instances, from which we may
    /// undo or redo.
    /// </summary>
    public class UndoCommand : List<IUndoUnit>, IUndoCommand, IUndoUnit
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Command Name.</param>
        public UndoCommand(string name, bool isOptimzie)
        {
            _name = name;
            _isOptimize = isOptimzie;
        }

        string _name;
        IUndoUnit _preAction;
        IUndoUnit _postAction;

        bool _bInUndoRedo;

        bool _isOptimize;
        /// <summary>
        /// Retrieves the name of the command.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Retrieves or sets the preceding action of the current command.
        /// </summary>
        public IUndoUnit PreAction
        {
            get
            {
                return _preAction;
            }
            set
            {
                _preAction = value;
            }
        }

        /// <summary>
        /// Retrieves or sets the following action of the current command.
        /// </summary>
        public IUndoUnit PostAction
        {
            get
            {
                return _postAction;
            }
            set
            {
                _postAction = value;
            }
        }

        #region IUndoCommand
        /// <summary>
        /// Appends a new unit to the end of the current command.
        /// </summary>
        /// <param name="undoUnit">Undo Unit.</param>
        public void Add(IUndoUnit undoUnit)
        {
            if (undoUnit == null)
            {
                throw new ArgumentNullException("undoUnit");
            }

            if (_isOptimize)
            {
                //step 1: if new old value equal do nothing
                if (undoUnit is ObjectUndoUnit)
                {
                    ObjectUndoUnit  currUnit = undoUnit as ObjectUndoUnit;

                    if (object.Equals(currUnit.NewValue, currUnit.OldValue))
                    {
                        return;
                    }

                    //step 2: check all the units, and try to combine them together.
                    for (int ii = 0; ii < this.Count; ii++)
                    {
                        IUndoUnit preUnit = this[ii];
                        if (preUnit is ObjectUndoUnit)
                        {
                            if (ObjectUndoUnit.HasSameTarget((ObjectUndoUnit)preUnit, (ObjectUndoUnit)undoUnit))
                            {
                                IUndoUnit newUnit = ObjectUndoUnit.CombineObjectChanges((ObjectUndoUnit)preUnit, (ObjectUndoUnit)undoUnit);
                                RemoveAt(ii);

                                //if the new unit old value == new value  do nothing
                                if (undoUnit is ObjectUndoUnit)
                                {
                                    ObjectUndoUnit combinedUnit = undoUnit as ObjectUndoUnit;

                                    if (object.Equals(combinedUnit.NewValue, combinedUnit.OldValue))
                                    {
                                        return;
                                    }
                                }

                                if (newUnit != null)
                                {
                                    base.Add(newUnit);
                                }

                                return;
                            }
                        }
                    }
                }
            }
            else //only check the last one,  will get performance
            {
                if (this.Count > 0)
                {
                    ObjectUndoUnit preUnit = this[this.Count - 1] as ObjectUndoUnit;
                    ObjectUndoUnit curUnit = undoUnit as ObjectUndoUnit;

                    if (curUnit != null && preUnit != null && ObjectUndoUnit.HasSameTarget(preUnit, curUnit))
                    {
                        IUndoUnit newUnit = ObjectUndoUnit.CombineObjectChanges(preUnit, curUnit);
                        RemoveAt(this.Count - 1);

                        if (newUnit != null)
                        {
                            base.Add(newUnit);
                        }

                        return;
                    }
                }
            }

            base.Add(undoUnit);
        }

        public bool IsInUndoRedo
        {
            get
            {
                return _bInUndoRedo;
            }
        }
        #endregion

        #region IUndoUnit
        /// <summary>
        /// Undoes the current command, for each command item.
        /// </summary>
        public void Undo()
        {
            _bInUndoRedo = true;

            if (PreAction != null)
            {
                PreAction.Undo();
            }

            // Operations need be undone from the end to the very beginning.
            Reverse();
            foreach (IUndoUnit item in this)
            {
                item.Undo();
            }

            if (PostAction != null)
            {
                PostAction.Undo();
            }

            _bInUndoRedo = false;
        }

        /// <summary>
        /// Redoes the current command, for each command item.
        /// </summary>
        public void Redo()
        {
            _bInUndoRedo = true;

            if (PreAction != null)
            {
                PreAction.Redo();
            }

            Reverse();
            foreach (IUndoUnit item in this)
            {
                item.Redo();
            }

            if (PostAction != null)
            {
                PostAction.Redo();
            }

            _bInUndoRedo = false;
        }
        #endregion

        /// <summary>
        /// Outputs a string describing the command with its name and unit count.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, count {1}", _name, this.Count);
        }
    }
}
