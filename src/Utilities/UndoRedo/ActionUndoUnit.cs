/*
 * Wraps a delegate, optionally with one stored argument, as an undo unit that runs the same
 * delegate for both Undo and Redo. AddAction appends such a unit to the current command of the
 * target's history. History also wraps post-actions this way, so Commit can run them through Redo.
 */
using System;

namespace SelleVan.Utilities.UndoRedo
    {
    public class ActionUndoUnit : IUndoUnit
        {
        private Action _action;

        public ActionUndoUnit(Action action)
            {
            _action = action;
            }

        public static void AddAction(IUndoableObject target, Action action)
            {
            if (target == null)
                {
                throw new ArgumentNullException("target");
                }
            // Nothing is recorded when the target has no history, no open command, or a paused
            // history, because a paused history exposes no current command.
            if (target.UndoHistory == null || !target.UndoHistory.IsStarted)
                {
                return;
                }
            // No unit is added while the current command reports IsInUndoRedo, so actions that run
            // during a replay are not recorded again.
            if (!target.UndoHistory.CurrentCommand.IsInUndoRedo)
                {
                target.UndoHistory.CurrentCommand.Add(new ActionUndoUnit(action));
                }
            }

        #region IUndoUnit Members

        /// <summary>
        /// A null delegate makes both Undo and Redo do nothing.
        /// </summary>
        public void Undo()
            {
            if (_action != null)
                {
                _action.Invoke();
                }
            }

        public void Redo()
            {
            if (_action != null)
                {
                _action.Invoke();
                }
            }

        #endregion
        }

    public class ActionUndoUnit<T> : IUndoUnit
        {
        private Action<T> _action;
        private T _obj;

        public ActionUndoUnit(Action<T> action, T obj)
            {
            _action = action;
            // The argument is captured when the unit is recorded and passed unchanged on every
            // Undo and Redo.
            _obj = obj;
            }

        public static void AddAction(IUndoableObject target, Action<T> action, T obj)
            {
            if (target == null)
                {
                throw new ArgumentNullException("target");
                }
            if (target.UndoHistory == null || !target.UndoHistory.IsStarted)
                {
                return;
                }
            if (!target.UndoHistory.CurrentCommand.IsInUndoRedo)
                {
                target.UndoHistory.CurrentCommand.Add(new ActionUndoUnit<T>(action, obj));
                }
            }

        #region IUndoUnit Members

        public void Undo()
            {
            if (_action != null)
                {
                _action(_obj);
                }
            }

        public void Redo()
            {
            if (_action != null)
                {
                _action(_obj);
                }
            }

        #endregion
        }
    }
