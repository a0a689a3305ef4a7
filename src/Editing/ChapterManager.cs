/*
 * Keeps a timeline's chapters in a list ordered by position. Each chapter stays at least
 * MinimunChapter frames from its neighbours and inside the mark-in/mark-out range. Timeline mark
 * and duration events update the cached range, re-evaluate every chapter's enabled state and raise
 * ChapterRangeChanged. Add and the Remove methods change the list and then record list undo units.
 * The explicit IUndoableList members let the undo system replay inserts, removals and clears
 * without recording new units; other list operations throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;

using SelleVan.Editing.Serialization;
using SelleVan.Common;
using SelleVan.Utilities.UndoRedo;

namespace SelleVan.Editing
{
    public class ChapterManager : DataModel, IUndoableList<Chapter>, IUndoableObject
    {
        private Timeline _timeline = null;
        private long _timelineDuration;
        private long _timelineMarkIn;
        /// <summary>
        /// Any value of 0 or less means no mark-out; the getter then falls back to the timeline
        /// duration.
        /// </summary>
        private long _timelineMarkOut = -1;
        private ChapterCollection _chapters = new ChapterCollection();
        private ReadOnlyObservableCollection<Chapter> _readOnlyChapters;
        /// <summary>
        /// The minimum gap in frames between chapters and between a chapter and the marks.
        /// </summary>
        private long _minimunOfChapter = 1;

        public event ChapterRangeChangeHandler ChapterRangeChanged;

        /// <summary>
        /// The wrapper is cached, whereas ReadOnlyChapters creates a new wrapper on every call;
        /// both are views of the same list.
        /// </summary>
        public ReadOnlyObservableCollection<Chapter> ReadOnlyItems
        {
            get
            {
                if (_readOnlyChapters == null)
                {
                    _readOnlyChapters = new ReadOnlyObservableCollection<Chapter>(_chapters);
                }

                return _readOnlyChapters;
            }
        }

        public long MinimunChapter
        {
            get
            {
                return _minimunOfChapter;
            }
            set
            {
                // The gap can change only while there are no chapters, since existing spacing was
                // checked against the old value. UpdateMarkAndChapters writes the field directly
                // and bypasses this check.
                if (_chapters.Count > 0)
                {
                    throw new ArgumentException("Cannot update the minimum value of a chapter after some chapters have been added.");
                }

                _minimunOfChapter = value;
            }
        }

        public ReadOnlyObservableCollection<Chapter> ReadOnlyChapters
        {
            get
            {
                return new ReadOnlyObservableCollection<Chapter>(_chapters);
            }
        }

        internal ChapterCollection Chapters
        {
            get
            {
                return this._chapters;
            }
        }

        internal long TimelineDuration
        {
            get
            {
                return _timelineDuration;
            }
            set
            {
                if (_timelineDuration != value)
                {
                    _timelineDuration = value;
                    // Chapters are enabled or disabled against the new range before listeners are
                    // told.
                    UpdateChaptersState();
                    NotifyChapterRangeChanged();
                }
            }
        }

        internal long TimelineMarkIn
        {
            get
            {
                return _timelineMarkIn;
            }
            set
            {
                if (_timelineMarkIn != value)
                {
                    _timelineMarkIn = value;
                    UpdateChaptersState();
                    NotifyChapterRangeChanged();
                }
            }
        }

        internal long TimelineMarkOut
        {
            get
            {
                // A mark-out of 0 also counts as unset.
                if (_timelineMarkOut <= 0)
                {
                    return TimelineDuration;
                }
                else
                {
                    return _timelineMarkOut;
                }
            }
            set
            {
                if (_timelineMarkOut != value)
                {
                    _timelineMarkOut = value;
                    UpdateChaptersState();
                    NotifyChapterRangeChanged();
                }
            }
        }

        internal ChapterManager(Timeline timeline, long minimunOfChapter)
        {
            _timeline = timeline;
            // The manager shares the timeline's history, and each chapter added later gets the
            // same one.
            this.UndoHistory = _timeline.UndoHistory;
            _minimunOfChapter = minimunOfChapter;
            // This must be set before any chapter is added, because the collection's notifications
            // go through it.
            _chapters.ChapterManager = this;
            // Duration and marks keep their defaults (0, 0, -1) until the timeline raises these
            // events, so no position is valid before the first duration change.
            _timeline.MarkChanged += new TimelineMarkChangeEventHandler(OnMarkChanged);
            _timeline.DurationChanged += new TimelineDurationChangeEventHandler(OnDurationChanged);
        }

        public bool CanAddChapter(long position)
        {
            if (position < 0)
            {
                // A negative position throws; any other out-of-range or too-close position just
                // returns false.
                throw new ArgumentOutOfRangeException("position");
            }

            return GetTargetIndexByPosition(position) >= 0;
        }

        public bool Add(Chapter chapter)
        {
            if (chapter == null)
            {
                throw new ArgumentNullException("chapter");
            }

            // The index keeps the list sorted; -1 means out of range or within the minimum gap of
            // a neighbour.
            int index = GetTargetIndexByPosition(chapter.Position);
            if (index >= 0)
            {
                // The list is changed first and the undo unit recorded afterwards.
                _chapters.Insert(index, chapter);
                ListUndoUnit<Chapter>.ListInsert(this, chapter, index);
                chapter.UndoHistory = this.UndoHistory;
                return true; 
            }

            return false;
        }

        public bool Remove(Chapter chapter)
        {
            if (chapter == null)
            {
                throw new ArgumentNullException("chapter");
            }
            int index = _chapters.IndexOf(chapter);
            if (index >= 0)
            {
                _chapters.RemoveAt(index);
                ListUndoUnit<Chapter>.ListRemoveAt(this, chapter, index);
                return true;
            }

            return false;
        }

        public bool RemoveAt(int index)
        {            
            // The indexer throws for an index outside the list.
            Chapter chapter = _chapters[index];
            if (chapter != null)
            {
                _chapters.RemoveAt(index);
                ListUndoUnit<Chapter>.ListRemoveAt(this, chapter, index);
                return true;
            }

            return false;
        }

        public bool RemoveAll()
        {
            if (_chapters.Count > 0)
            {
                // A copy is taken before clearing so the undo unit can restore every chapter.
                List<Chapter> list = new List<Chapter>(_chapters);
                
                // Clear raises a Reset, which refreshes only the range, not the chapter names.
                _chapters.Clear();
                ListUndoUnit<Chapter>.ListClear(this, list);
                return true;
            }

            return false;
        }

        internal void NotifyChapterRangeChanged()
        {
            if (ChapterRangeChanged != null)
            {
                ChapterRangeChanged();
            }
        }

        private int GetTargetIndexByPosition(long position)
        {
            if (!IsValidRange(position))
            {
                return -1;
            }

            // Finds the first chapter that does not end at least a minimum gap before the
            // position. Example with minimum 30 and chapters at 100 and 200: 150 returns 1, while
            // 120 and 180 return -1. A gap of exactly 30 on either side is allowed.
            int index = 0;
            for (; index < _chapters.Count; index++)
            {            
                Chapter chapter = _chapters[index];
                // if there is a chapter that its position is nearby or equal to the position , return -1
                if (chapter.Position + this.MinimunChapter > position)
                {
                    if (chapter.Position >= position && chapter.Position - this.MinimunChapter >= position)
                    {
                        break;  // this is the target index.
                    }
                    else
                    {
                        return -1;
                    }
                }
            }

            // Before the first chapter, the position must also be at least one gap from frame 0.
            if (index == 0 && position < this.MinimunChapter)
            {
                return -1;
            }

            return index;
        }

        private void OnMarkChanged(object sender, TimelineMarkChangeEventArgs e)
        {
            // Only mark-in and mark-out changes are handled; other mark types are ignored.
            switch (e.Type)
            {
                case TimelineMarkChangeType.MarkIn:
                    TimelineMarkIn = e.NewMark;
                    break;
                case TimelineMarkChangeType.MarkOut:
                    TimelineMarkOut = e.NewMark;
                    break;
            }
        }

        private void OnDurationChanged(object sender, TimelineDurationChangeEventArgs e)
        {
            TimelineDuration = e.Duration;
        }

        private void UpdateChaptersState()
        {
            foreach (Chapter chapter in _chapters)
            {
                chapter.IsEnabled = IsValidRange(chapter.Position);
            }
        }

        public void UpdateMarkAndChapters(VMDFrameRate oldFrameRate, VMDFrameRate newFrameRate)
        {
            if (oldFrameRate != newFrameRate)
            {
                // After a rate change, the gap becomes one second of frames, rounded up, and each
                // chapter keeps its time. Example: 25 to 30 fps moves frame 250 (10 seconds) to
                // 300. The moves go through Position, so they are undoable.
                _minimunOfChapter = (long)Math.Ceiling(newFrameRate.DoubleValue);
                foreach (var chapter in this.Chapters)
                {
                    long duration = RefTime.FrameCountToDuration(chapter.Position, oldFrameRate.DoubleValue);
                    chapter.Position = RefTime.DurationToFrameCount(duration, newFrameRate.DoubleValue);
                }
            }
        }

        internal bool IsValidRange(long position)
        {
            long markIn = TimelineMarkIn;
            // The mark-out is capped at the timeline length. Example: marks 0 and 1000, length
            // 1000, gap 30: positions 30 to 970 inclusive are valid.
            long markOut = Math.Min(TimelineMarkOut, TimelineDuration);
            return position >= markIn + MinimunChapter && position <= markOut - MinimunChapter;
        }
        #region IUndoableList<Chapter> Members

        void IUndoableList<Chapter>.Insert(int index, Chapter item)
        {
            // These members write straight to the collection and record no undo units.
            _chapters.Insert(index, item);
        }

        void IUndoableList<Chapter>.Insert(IList<int> indexes, IList<Chapter> items)
        {
            for (int i = 0; i < indexes.Count; i++)
            {
                _chapters.Insert(indexes[i], items[i]);
            }
        }

        void IUndoableList<Chapter>.RemoveAt(int index)
        {
            _chapters.RemoveAt(index);
        }



        void IUndoableList<Chapter>.Clear()
        {
            _chapters.Clear();
        }



        void IUndoableList<Chapter>.RemoveAt(IList<int> indexes)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Chapter>.Replace(int index, Chapter item)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Chapter>.Replace(int startIndex, IList<Chapter> items)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Chapter>.Move(int newIndex, int oldIndex)
        {
            throw new NotSupportedException();
        }

        void IUndoableList<Chapter>.Move(IList<int> newIndexes, IList<int> oldIndexes)
        {
            throw new NotSupportedException();
        }


        #endregion

        #region IUndoableObject Members

        /// <summary>
        /// A weak reference, as in Chapter; the getter returns null when the history was never set
        /// or has been collected.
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
    }
}
