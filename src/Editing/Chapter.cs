/*
 * A chapter mark at a frame position on the timeline, owned by a ChapterManager. Without a stored
 * name it displays a localized "Chapter" label numbered from its place in the manager's list. Once
 * it is in that list, position changes are undoable, re-check whether the position is within
 * range, and raise the manager's range event. TryNewPosition clamps a proposed position between
 * the neighbouring chapters and the timeline marks. Serialization copies only the stored name and
 * the raw position.
 */
using System;

using SelleVan.Assets.Interface;
using SelleVan.AssetsManager;
using SelleVan.Common;
using SelleVan.Editing.Serialization;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    public class Chapter : DataModel, IUndoableObject
    {
        private string _name = String.Empty;
        private long _position = 0;
        private bool _isEnabled = true;
        private ChapterManager _manager = null;

        /// <summary>
        /// Returns the stored name, which may be empty, unlike Name.
        /// </summary>
        public string OutName
        {
            get
            {
                return _name;
            }
        }

        public string Name 
        {
            get 
            {
                if (!String.IsNullOrEmpty(_name))
                {
                    return _name;
                }
                else
                {
                    // The displayed number is the list index plus 2, so the first chapter in the
                    // list is labelled 2.
                    int index = _manager.Chapters.IndexOf(this) + 2;
                    
                    return NVResources.Strings.EditingChapter + " " + index;
                }           
            }
            set 
            {
                // Clearing a name that is already null or empty records no undo unit.
                if(String.IsNullOrEmpty(_name) && String.IsNullOrEmpty(value))
                {
                    return;
                }

                if (_name != value)
                {
                    ObjectUndoUnit.SetProperty(this, "Name", _name, value);
                    _name = value;
                    NotifyPropertyChanged("Name");      
                }
            }
        }

        public  long Position
        {
            get { return _position; }
            set
            {
                // A chapter not yet in the list, such as one just built for Add, takes the
                // position silently, with no undo unit, notification or range check.
                if (_manager.Chapters.Contains(this))
                {
                    if (value != _position)
                    {
                        ObjectUndoUnit.SetProperty(this, "Position", _position, value);
                        _position = value;
                        NotifyPropertyChanged("Position");
                        // The enabled state is recomputed from the new position before listeners
                        // hear of the range change.
                        IsEnabled = _manager.IsValidRange(_position);
                        _manager.NotifyChapterRangeChanged();
                    }
                }
                else
                {                   
                    _position = value;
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
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyPropertyChanged("IsEnabled");
                }
            }
        }

        public Chapter(string name, long position, ChapterManager manager)
        {
            _manager = manager;
            _name = name;
            _position = position;
        }


        /// <summary>
        /// Trys to move the chapter to the new timeline position
        /// </summary>
        /// <returns>The timeline position after the move</returns>
        public long TryNewPosition(long newPosition)
        {

            // A disabled chapter cannot move and reports its current position.
            if (!IsEnabled)
            {
                return Position;
            }

            long correctPosition = newPosition;

            long beginPosition = this.GetValidBeginPosition();
            long endPosition = this.GetValidEndPosition();

            // Example: previous chapter at 100, next at 400, marks 0 to 1000, minimum 30. A
            // proposed 390 becomes 370, 110 becomes 130, and 250 is kept. If the gap is narrower
            // than twice the minimum, the upper clamp wins.
            if (newPosition > endPosition - _manager.MinimunChapter)
            {
                correctPosition = endPosition - _manager.MinimunChapter;
            }
            else if (newPosition < beginPosition + _manager.MinimunChapter)
            {
                correctPosition = beginPosition + _manager.MinimunChapter;
            }
            return correctPosition;
        }

        internal void NotifyIndexChanged()
        {
            NotifyPropertyChanged("Name");
        }

        /// <summary>
        /// The lower bound is the previous chapter's position, or 0 for the first chapter, raised
        /// to the mark-in. It throws if the chapter is not in the list.
        /// </summary>
        private long GetValidBeginPosition()
        {
            int index = _manager.Chapters.IndexOf(this);
            if (index < 0)
            {
                throw new InvalidOperationException();
            }

            long beginPositionByChapters = index == 0 ? 0 : _manager.Chapters[index - 1].Position;
            return Math.Max(beginPositionByChapters, _manager.TimelineMarkIn);
        }

        /// <summary>
        /// The upper bound is the next chapter's position, or the timeline length for the last
        /// chapter, lowered to the mark-out.
        /// </summary>
        private long GetValidEndPosition()
        {
            int index = _manager.Chapters.IndexOf(this);
            if (index < 0)
            {
                throw new InvalidOperationException();
            }

            long endPositionByChapters = index == _manager.Chapters.Count - 1 ? _manager.TimelineDuration : _manager.Chapters[index + 1].Position;
            return Math.Min(endPositionByChapters, _manager.TimelineMarkOut);
        }

        #region IUndoableObject Members

        /// <summary>
        /// A weak reference keeps the chapter from holding the history alive. The getter returns
        /// null when the history was never set or has been collected.
        /// </summary>
        WeakReference _undoHistory;
        public History UndoHistory
        {
            get
            {
                if (_undoHistory == null || !_undoHistory.IsAlive)
                {
                    return null;
                }
                else
                {
                    return _undoHistory.Target as History;
                }
            }
            set
            {
                _undoHistory = new WeakReference(value);
            }
        }

        #endregion

        internal Serialization.Chapter Serialize()
        {
            Serialization.Chapter chapter = new SelleVan.Editing.Serialization.Chapter();
            // The raw field is written, so a displayed default name is not saved.
            chapter.Name = _name;
            chapter.Position = _position;
            return chapter;
        }

        internal void Deserialize(Serialization.Chapter chapter)
        {
            // Fields are set directly, with no undo unit or change notification.
            _name = chapter.Name;
            _position = chapter.Position;
        }
    }
}
