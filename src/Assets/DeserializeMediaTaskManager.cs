/*
 * Queues deserialization tasks in arrival order and announces each finished task as a
 * LibraryDeserializeEvent, holding those announcements back until content has loaded. A worker
 * takes a task with GetFirstTask, then calls NotifyCurrentTaskDone for the task it took.
 * NotifyContentLoaded later publishes every held announcement in the order it was held. The queue
 * and the held announcements are guarded by two separate locks.
 */
using System.Collections.Generic;
using SelleVan.Assets.Interface;
using SelleVan.Common;
using SelleVan.Editing;

namespace SelleVan.Assets
{
    class DeserializeMediaTaskManager
    {
        private IList<DeserializeMediaTask> _taskList = new List<DeserializeMediaTask>();
        private IList<LibraryDeserializeArgs> _readyEventList = new List<LibraryDeserializeArgs>();
        private DeserializeMediaTask _currentTask;
        private bool _contentLoaded = false;

        /// <summary>
        /// Both locks are static, so every manager instance waits on the same two objects even
        /// though each instance has its own lists.
        /// </summary>
        private static readonly object _taskLock = new object();
        private static readonly object _eventLock = new object();


        /// <summary>
        /// Setting this directly does not publish held announcements; only NotifyContentLoaded
        /// flushes them.
        /// </summary>
        public bool ContentLoaded
        {
            get { return this._contentLoaded; }
            set { this._contentLoaded = value; }
        }


        public void AddTask(DeserializeMediaTask task)
        {
            lock (_taskLock)
            {
                this._taskList.Add(task);
            }
        }

        /// <summary>
        /// Removes and returns the oldest task and remembers it as the current task; on an empty
        /// queue it returns null and leaves the current task as it was.
        /// </summary>
        public DeserializeMediaTask GetFirstTask()
        {
            lock (_taskLock)
            {
                if (this._taskList.Count > 0)
                {
                    this._currentTask = this._taskList[0];
                    this._taskList.RemoveAt(0);

                    return this._currentTask;
                }
            }
            return null;
        }

        /// <summary>
        /// Needs a prior GetFirstTask that returned a task, because it reads the current task's
        /// LibraryId and ID; with no current task it throws a NullReferenceException.
        /// </summary>
        public void NotifyCurrentTaskDone()
        {
            lock (_eventLock)
            {
                LibraryDeserializeArgs args = new LibraryDeserializeArgs(this._currentTask.LibraryId, this._currentTask.ID);
                if (this._contentLoaded)
                {
                    EditingSolution.GetEvent<LibraryDeserializeEvent>().Publish(args);
                }
                else
                {
                    this._readyEventList.Add(args);
                }
            }
        }

        public void NotifyContentLoaded()
        {
            lock (_eventLock)
            {
                // The flag is set under the same lock that NotifyCurrentTaskDone checks it under,
                // so each announcement is either held and flushed here or published directly,
                // never left behind.
                this._contentLoaded = true;
                if (this._readyEventList.Count > 0)
                {
                    foreach (LibraryDeserializeArgs args in this._readyEventList)
                    {
                        EditingSolution.GetEvent<LibraryDeserializeEvent>().Publish(args);
                    }
                    this._readyEventList.Clear();
                }
            }
        }
    }
}
