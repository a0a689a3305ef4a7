/*
 * Records, per adding task, which files were added and which failed, and publishes each step as an
 * AddMediaAssetEvent. Progress calls publish an event for the one file they report and also add
 * that file to the task's accumulated maps. The completion call publishes those maps whole and
 * then forgets the task. Until NotifyContentLoaded runs, every event is queued instead of
 * published, then flushed in the order it was made.
 */
using System;
using System.Collections.Generic;
using SelleVan.Assets.Interface;
using SelleVan.Editing;

namespace SelleVan.Assets
{
    /// <summary>
    /// Publishes the progress and completion of the media adding tasks of a library as AddMediaAssetEvent,
    /// holding the events back until the content of the library is loaded.
    /// </summary>
    class AddMediaTaskNotifier
    {
        /// <summary>
        /// Added paths per task id, kept until the task completes so its Completed event can carry
        /// all of them.
        /// </summary>
        private IDictionary<Guid, IDictionary<string, AssetId>> _pathToAssetIds = new Dictionary<Guid, IDictionary<string, AssetId>>();
        /// <summary>
        /// Failed paths with their error codes per task id, removed together with the added paths
        /// on completion.
        /// </summary>
        private IDictionary<Guid, IDictionary<string, AssetAddErrCode>> _pathToErrorCodes = new Dictionary<Guid, IDictionary<string, AssetAddErrCode>>();
        /// <summary>
        /// Events made before the content is loaded, in the order they were made;
        /// NotifyContentLoaded publishes and clears them.
        /// </summary>
        private IList<AddMediaAssetEventArgs> _readyEventList = new List<AddMediaAssetEventArgs>();
        private bool _contentLoaded = false;

        /// <summary>
        /// Held by each public Nofity method and by the flush, so recording, queuing and publishing
        /// don't interleave between threads.
        /// </summary>
        private readonly object _eventLock = new object();


        public bool ContentLoaded
        {
            get { return this._contentLoaded; }
            // Setting true here publishes nothing already queued; only NotifyContentLoaded flushes
            // the queue.
            set { this._contentLoaded = value; }
        }


        /// <summary>
        /// Notifies that a file of the task is added (assetId) or failed (errCode).
        /// </summary>
        public void NofityProgressChanged(string path, AssetAddErrCode errCode, AssetId assetId, LibraryId libraryId, Guid id)
        {
            lock (_eventLock)
            {
                // The progress event carries only this one file; a path lands in both maps when an
                // asset id and an error code are both given.
                IDictionary<string, AssetId> pathToAssetId = new Dictionary<string, AssetId>();
                IDictionary<string, AssetAddErrCode> pathToErrorCode = new Dictionary<string, AssetAddErrCode>();
                if (assetId != null)
                {
                    pathToAssetId[path] = assetId;
                    GetTaskItems(this._pathToAssetIds, id)[path] = assetId;
                }
                if (errCode != AssetAddErrCode.NoError)
                {
                    pathToErrorCode[path] = errCode;
                    GetTaskItems(this._pathToErrorCodes, id)[path] = errCode;
                }

                Notify(new AddMediaAssetEventArgs(AddMediaAssetStatus.ProgressChanged, libraryId, id, pathToAssetId, pathToErrorCode));
            }
        }

        /// <summary>
        /// Notifies that the task is done, with the files added and failed in it.
        /// </summary>
        public void NofityCompleted(LibraryId libraryId, Guid id)
        {
            lock (_eventLock)
            {
                IDictionary<string, AssetId> pathToAssetId = GetTaskItems(this._pathToAssetIds, id);
                IDictionary<string, AssetAddErrCode> pathToErrorCode = GetTaskItems(this._pathToErrorCodes, id);
                // The maps fetched above stay referenced by the event, so removing them here only
                // ends the task: a later call with the same id starts empty. A task completed
                // without any progress call reports two freshly made empty maps.
                this._pathToAssetIds.Remove(id);
                this._pathToErrorCodes.Remove(id);

                Notify(new AddMediaAssetEventArgs(AddMediaAssetStatus.Completed, libraryId, id, pathToAssetId, pathToErrorCode));
            }
        }

        public void NotifyContentLoaded()
        {
            lock (_eventLock)
            {
                this._contentLoaded = true;
                if (this._readyEventList.Count > 0)
                {
                    foreach (AddMediaAssetEventArgs args in this._readyEventList)
                    {
                        EditingSolution.GetEvent<AddMediaAssetEvent>().Publish(args);
                    }
                    this._readyEventList.Clear();
                }
            }
        }

        /// <summary>
        /// Callers hold _eventLock; publishes at once once loaded, otherwise queues the event for
        /// the flush.
        /// </summary>
        private void Notify(AddMediaAssetEventArgs args)
        {
            if (this._contentLoaded)
            {
                EditingSolution.GetEvent<AddMediaAssetEvent>().Publish(args);
            }
            else
            {
                this._readyEventList.Add(args);
            }
        }

        /// <summary>
        /// Returns the task's map, creating and storing an empty one the first time the id is seen.
        /// </summary>
        private static IDictionary<string, T> GetTaskItems<T>(IDictionary<Guid, IDictionary<string, T>> tasks, Guid id)
        {
            IDictionary<string, T> items;
            if (!tasks.TryGetValue(id, out items))
            {
                items = new Dictionary<string, T>();
                tasks.Add(id, items);
            }
            return items;
        }
    }
}
