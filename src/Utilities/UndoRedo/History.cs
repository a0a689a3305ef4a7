/*
 * Keeps a linear undo stack of committed commands, with an index pointing at the last applied one.
 * Editing code opens a command with Start, recording helpers add units to it through
 * CurrentCommand, and Commit pushes it onto the stack if it holds any unit. Undo and Redo move the
 * index and replay a command while the editing manager's status is set to IsInUndoRedo, then
 * publish UndoRedoChangedEvent. Pause hides the open command so recording stops without closing
 * it. IsChanged compares the top command with a saved marker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using SelleVan.Common;
using SelleVan.Editing;
using SelleVan.Editing.Interface;

namespace SelleVan.Utilities.UndoRedo
    {
    public class History
        {
        #region Fields

        private string _name;
        /// <summary>
        /// The open command being filled; it is null between Commit and the next Start.
        /// </summary>
        private UndoCommand _currentCommand = null;
        private List<IUndoCommand> _commands = new List<IUndoCommand>();
        /// <summary>
        /// Position of the last applied command. A value of -1 means there is nothing to undo, and
        /// the commands above the index form the redo tail. For example, with three commands and
        /// _index 1, two commands can be undone and one redone.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// Zero or a negative value means the stack has no size limit; see Truncate.
        /// </summary>
        private int _maxSize;
        /// <summary>
        /// The command that was on top when IsChanged was last called with clear set.
        /// </summary>
        private UndoCommand _isChangedCommand;
        private bool _bPaused;
        private bool _isInUndoRedo;
        private bool _isFromUndoOperator;
        #endregion

        #region Constructor

        public History(string name)
            {
            if (name == null)
                {
                throw new ArgumentNullException("name");
                }
            if (name.Length == 0)
                {
                throw new ArgumentException("Name of history cannot be empty.", "name");
                }

            _name = name;
            }

        #endregion

        #region Properties

        public string Name
            {
            get { return _name; }
            }

        public int MaxSize
            {
            get { return _maxSize; }
            set { _maxSize = value; }
            }

        public bool CanUndo
            {
            get { return _index >= 0; }
            }

        public bool CanRedo
            {
            get { return (_index < (_commands.Count - 1)); }
            }

        public bool IsInUndoRedo
            {
            get { return _isInUndoRedo; }
            }

        public bool IsFromUndoOperator
            { 
            get { return _isFromUndoOperator; }
            set { _isFromUndoOperator = value; }
            }

        /// <summary>
        /// Returns null while paused. That makes IsStarted false, so every recording helper skips
        /// its work.
        /// </summary>
        internal UndoCommand CurrentCommand
            {
            get
                {
                if (_bPaused)
                    {
                    return null;
                    }
                else
                    {
                    return _currentCommand;
                    }
                }
            }

        public bool IsStarted
            {
            get
                {
                return CurrentCommand != null;
                }
            }

        #endregion

        #region Methods

        /// <summary>
        /// Start a new UndoCommand.
        /// </summary>
        public void Start(string name, bool isOptimaize)
            {
            // An unfinished command that holds units is pushed rather than discarded, while an
            // empty one is simply replaced.
            if ((_currentCommand != null) && (_currentCommand.Count > 0))
                {
                // commit before start a new commit should not occur
                NVTrace.ErrorOutput("There is command that not been commited: {0}", _currentCommand.ToString());
                Commit();
                }
            _currentCommand = new UndoCommand(name, isOptimaize);
            // Starting always unpauses, so a Pause never carries over into the next command.
            _bPaused = false;
            }

        public void Start(string name)
            {
            Start(name, false);
            }

        /// <summary>
        /// The delegate is wrapped in an ActionUndoUnit and stored as the post-action, which Commit
        /// runs once after the command is pushed.
        /// </summary>
        public void Start(string name, Action postAction)
            {
            Start(name, new ActionUndoUnit(postAction), null, false);
            }

        public void Start(string name, IUndoUnit postAction)
            {
            Start(name, postAction, null, false);
            }

        public void Start(string name, IUndoUnit postAction, bool isOptimaize)
            {
            Start(name, postAction, null, isOptimaize);
            }

        /// <summary>
        /// The pre-action is stored and run at once through Redo after the new command is open, so
        /// any units it records while running go into this command.
        /// </summary>
        public void Start(string name, IUndoUnit postAction, IUndoUnit preAction, bool isOptimaize)
            {
            Start(name, isOptimaize);

            if (postAction != null && this._currentCommand != null)
                {
                this._currentCommand.PostAction = postAction;
                }

            if (preAction != null && this._currentCommand != null)
                {
                this._currentCommand.PreAction = preAction;
                preAction.Redo();
                }
            }

        public void Pause()
            {
            _bPaused = true;
            }

        public void Resume()
            {
            _bPaused = false;
            }

        /// <summary>
        /// Commit current UndoCommand
        /// </summary>
        public void Commit()
            {
            if (_currentCommand == null)
                return;

            IUndoUnit post = null;
            // Only a command holding at least one unit reaches the stack, and only then does its
            // post-action run; an empty command is dropped together with its post-action.
            if (_currentCommand.Count > 0)
                {
                NVTrace.TraceOutput("Edting action: Index {0}, {1}", _index + 1, _currentCommand.ToString());
                AddCommand(_currentCommand);

                if (_currentCommand.PostAction != null)
                    {
                    post = _currentCommand.PostAction;
                    }
                }
            // The open command is cleared before the post-action runs, so nothing the post-action
            // does is recorded into the command just pushed.
            _currentCommand = null;
            _bPaused = false;
            if (post != null)
                {
                post.Redo();
                }
            }

        /// <summary>
        /// Undo last UndoCommand
        /// </summary>
        public void Undo()
            {
            // set the undo status,for the operator which connected with opening file
            IsFromUndoOperator = true;

            if (_currentCommand != null)
                {
                // commit before start a new commit should not occur
                NVTrace.ErrorOutput("There is command that not been commited: {0}", _currentCommand.ToString());
                Commit();
                }

            // The editing status is saved, switched to IsInUndoRedo for the replay, and restored
            // to the saved value afterwards.
            if (CanUndo)
                {
                EditingStatus preStatus = EditingSolution.Manager.EditingStatus;
                EditingSolution.Manager.SetEditingStatus(EditingStatus.IsInUndoRedo);
                _isInUndoRedo = true;

                // The post-decrement reads the command at the current index and then moves the
                // index down, so this command becomes the next one Redo replays.
                IUndoCommand cmd = _commands[_index--];
                string name = cmd.Name;

                NVTrace.TraceOutput("Edting action undo: {0}", name + cmd.ToString());
                // The black-bar event is published before the command is undone. Its arguments
                // carry undo=true and whether the name was RidBlackBars, matched without regard to
                // case.
                if (name != null && (name.Equals("UndoRidBlackBars", StringComparison.CurrentCultureIgnoreCase)))
                    {
                    EditingSolution.GetEvent<UndoRedoRidBlackEdgeEvent>().Publish(new UndoRedoRidBlackEdgeEventArgs(true, false));
                    }
                if (name != null && (name.Equals("RidBlackBars", StringComparison.CurrentCultureIgnoreCase)))
                    {
                    EditingSolution.GetEvent<UndoRedoRidBlackEdgeEvent>().Publish(new UndoRedoRidBlackEdgeEventArgs(true, true));
                    }

                cmd.Undo();
                _isInUndoRedo = false;
                EditingSolution.Manager.SetEditingStatus(preStatus);

                NotifyCanUndoRedo();
                }
            }

        /// <summary>
        /// Redo last UndoCommand
        /// </summary>
        public void Redo()
            {
            if (_currentCommand != null)
                {
                // commit before start a new commit should not occur
                NVTrace.ErrorOutput("There is command that not been commited: {0}", _currentCommand.ToString());
                Commit();
                }

            if (CanRedo)
                {
                EditingStatus preStatus = EditingSolution.Manager.EditingStatus;
                EditingSolution.Manager.SetEditingStatus(EditingStatus.IsInUndoRedo);
                _isInUndoRedo = true;

                // The pre-increment moves to the next command in the redo tail before reading it.
                IUndoCommand cmd = _commands[++_index];

                NVTrace.TraceOutput("Edting action redo: {0}", cmd.ToString());
                string name = cmd.Name;
                if (name != null && (name.Equals("UndoRidBlackBars", StringComparison.CurrentCultureIgnoreCase)))
                    {
                    EditingSolution.GetEvent<UndoRedoRidBlackEdgeEvent>().Publish(new UndoRedoRidBlackEdgeEventArgs(false, false));
                    }
                if (name != null && (name.Equals("RidBlackBars", StringComparison.CurrentCultureIgnoreCase)))
                    {
                    EditingSolution.GetEvent<UndoRedoRidBlackEdgeEvent>().Publish(new UndoRedoRidBlackEdgeEventArgs(false, true));
                    }

                cmd.Redo();

                _isInUndoRedo = false;
                EditingSolution.Manager.SetEditingStatus(preStatus);

                NotifyCanUndoRedo();
                }
            }

        /// <summary>
        /// Undoes the top command like Undo, but also deletes it from the stack so it cannot be
        /// redone. No black-bar event is published, and IsFromUndoOperator is left unchanged.
        /// </summary>
        public void UndoWithoutRedo()
            {
            if (_currentCommand != null)
                {
                // commit before start a new commit should not occur
                NVTrace.ErrorOutput("There is command that not been commited: {0}", _currentCommand.ToString());
                Commit();
                }

            if (CanUndo)
                {
                EditingStatus preStatus = EditingSolution.Manager.EditingStatus;
                EditingSolution.Manager.SetEditingStatus(EditingStatus.IsInUndoRedo);
                _isInUndoRedo = true;

                IUndoUnit cmd = _commands[_index--];
                // The index has already moved down, so the command removed is the one at the old
                // index. Removal is by reference and takes the first match.
                _commands.Remove(cmd as IUndoCommand);

                NVTrace.TraceOutput("Edting action undoWithoutRedo: {0}", cmd.ToString());
                cmd.Undo();
                _isInUndoRedo = false;
                EditingSolution.Manager.SetEditingStatus(preStatus);

                NotifyCanUndoRedo();
                }
            }

        /// <summary>
        /// Clear all UndoCommands.
        /// </summary>
        public void Flush()
            {
            // Drops the open command and every stacked one without running any of them; the
            // IsChanged marker is kept.
            _currentCommand = null;
            _bPaused = false;
            _index = -1;
            _commands.Clear();

            NotifyCanUndoRedo();
            }

        /// <summary>
        /// Returns true when the top command differs, by Equals, from the marker; with clear set,
        /// the current top becomes the new marker. For example, after a clearing call at _index 2,
        /// a new edit at index 3 makes the next call return true, and undoing back to index 2 makes
        /// it return false. With everything undone, a set marker means changed, and clearing drops
        /// it.
        /// </summary>
        public bool IsChanged(bool clear)
            {
            if (_index < 0)
                {
                if (_isChangedCommand != null)
                    {
                    if (clear)
                        {
                        _isChangedCommand = null;
                        }
                    return true;
                    }
                else
                    {
                    return false;
                    }
                }
            else
                {
                if ((_isChangedCommand != null) && _isChangedCommand.Equals(_commands[_index]))
                    {
                    return false;
                    }
                else
                    {
                    if (clear)
                        {
                        _isChangedCommand = (UndoCommand)_commands[_index];
                        }
                    return true;
                    }
                }
            }

        private void AddCommand(IUndoCommand command)
            {
            if (command != null)
                {
                // Drops the redo tail before pushing. For example, with five commands and _index
                // 2, count is 5 - 2 - 1 = 2, so entries 3 and 4 are removed, the new command lands
                // at 3 and _index becomes 3.
                int count = _commands.Count - _index - 1;
                _commands.RemoveRange(_index + 1, count);
                _commands.Add(command);
                _index++;

                Truncate();
                NotifyCanUndoRedo();
                }
            }

        /// <summary>
        /// Removes the oldest commands beyond MaxSize and shifts the index down by the same amount.
        /// For example, with MaxSize 3, four commands and _index 3, one command is removed from the
        /// front and _index becomes 2.
        /// </summary>
        private void Truncate()
            {
            if (_maxSize > 0)
                {
                if (_commands.Count > _maxSize)
                    {
                    int count = _commands.Count - _maxSize;
                    _commands.RemoveRange(0, count);
                    _index -= count;
                    }
                }
            }

        private void NotifyCanUndoRedo()
            {
            EditingSolution.GetEvent<UndoRedoChangedEvent>().Publish(EventArgs.Empty);
            }

        /// <summary>
        /// Writes each non-null unit of the open command to the debug trace; calls to it take
        /// effect only in builds that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugOutputAction()
            {
            foreach (IUndoUnit iAction in _currentCommand)
                {
                if (iAction != null)
                    {
                    NVTrace.DebugOutput(iAction.ToString());
                    }
                }
            }
        #endregion
        }
    }
