/*
 * Queues thumbnail requests and serves them one at a time on a single lowest-priority background
 * thread, started when the singleton is first created. Callers add a RetrievingTask under a shared
 * lock and set a manual-reset event. The worker waits on that event, takes the oldest task, and
 * resets the event when the queue is empty. Each task's frames get their FrameSource filled in
 * order by the task's grabber. The task is then disposed, which also disposes that grabber.
 * Cancelling either removes a queued task or marks a running one so its loop stops between frames.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using NEE;
using SelleVan.Assets.Interface;
using SelleVan.Common;

namespace SelleVan.AssetsManager.Frame
{
    public sealed class FrameManager : IDisposable
    {
        public static FrameManager Instance
        {
            get
            {
                // The first access also starts the worker thread through Initialize.
                if (_frameManager == null)
                {
                    _frameManager = new FrameManager();
                    _frameManager.Initialize();
                }
                return _frameManager;
            }

        }

        // We should allow multiple requests at the same time.
        public int RetrieveFrame(FrameGrabber frameGrabber, AssetFrame frame)
        {
            if (frameGrabber == null)
            {
                throw new ArgumentNullException("frameGrabber");
            }

            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            List<AssetFrame> frames = new List<AssetFrame>();
            frames.Add(frame);

            // Wrapping the single frame in a new list sends both overloads through one queueing
            // path. Both return a task id the caller can later cancel.
            return RetrieveFrame(frameGrabber, frames);
        }

        public int RetrieveFrame(FrameGrabber frameGrabber, List<AssetFrame> frames)
        {
            if (frameGrabber == null)
            {
                throw new ArgumentNullException("frameGrabber");
            }

            if (frames == null)
            {
                throw new ArgumentNullException("frames");
            }

            if (frames.Count == 0)
            {
                throw new ArgumentException("No frame to retrieve.", "frames");
            }

            RetrievingTask task = new RetrievingTask(frameGrabber, frames);

            // The background thread also need to access its task queue, we should synchronize
            // the internal state.
            lock (_taskLock)
            {
                // The event is set inside the same lock the worker holds while it checks for an
                // empty queue and resets. A task added at that moment therefore cannot be missed.
                _taskQueue.Add(task);
                StartWorkThread();
            }

            return task.Id;
        }

        public void CancelTask(int taskId)
        {
            lock (_taskLock)
            {
                // A task still in the queue is just removed, and the method returns. If the id is
                // not found, it is stored as the one cancelled id that the worker checks before
                // each frame; a later cancellation replaces it.
                for (int i = 0; i < _taskQueue.Count; ++i)
                {
                    if (_taskQueue[i].Id == taskId)
                    {
                        _taskQueue.RemoveAt(i);
                        return;
                    }
                }
            }

            // The task might has been done before the request of cancellation.
            _cancelledTask = taskId;
        }

        #region private Members

        private void Initialize()
        {
            // IsBackground lets the process exit while this thread still runs. The lowest priority
            // keeps grabbing from competing with other threads.
            Thread backgroundThread = new Thread(new ThreadStart(ThreadProc))
            {
                IsBackground = true,
                Priority = ThreadPriority.Lowest
            };

            backgroundThread.Start();
        }

        private void ThreadProc()
        {
            // Dispose clears _running. The loop blocks on the event and reads the flag only
            // between wake-ups.
            while (_running)
            {
                // Block the thread if no task is available.
                _manualResetEvent.WaitOne();

                RetrievingTask task = null;
                lock (_taskLock)
                {
                    if (_taskQueue.Count > 0)
                    {
                        task = _taskQueue[0];
                        // Tasks run in first-in, first-out order.
                        _taskQueue.RemoveAt(0);
                    }
                    else
                    {
                        // The reset happens inside the lock before looping back, so the next wait
                        // blocks until RetrieveFrame sets the event again.
                        PauseWorkThread();
                        continue;
                    }
                }

                GetFrameThumbnail(task);
                // Disposing the task also disposes its FrameGrabber, so a grabber passed to
                // RetrieveFrame must not be reused after its task has run.
                task.Dispose();
            }
        }

        private void GetFrameThumbnail(RetrievingTask task)
        {
            // If no frame has been pass to me, just return.
            if (task.FrameCount == 0)
            {
                return;
            }

            FrameGrabber frameGrabber = task.FrameGrabber;

            if (task.FrameCount == 0)
            {
                return;
            }

            // The cursor moves once to read the first frame's target size, and that size is set on
            // the grabber for every frame in the task. It is then reset to -1 so the loop below
            // starts again at the first frame.
            task.ResetCurrentIndex();
            task.MoveToNextFrame();
            frameGrabber.Initialize(task.CurrentFrame.TargetSize.Width, task.CurrentFrame.TargetSize.Height);
            task.ResetCurrentIndex();
            while (task.MoveToNextFrame())
            {
                // Cancellation is checked between frames, so frames already grabbed keep the
                // FrameSource they got.
                if (_cancelledTask == task.Id)
                {
                    break;
                }
                // A failed grab leaves this frame's FrameSource as null.
                task.CurrentFrame.FrameSource = frameGrabber.GrabToCache(task.CurrentFrame.Position);
            }
        }

        private void AddToCacheStorage(string sourceId, AssetFrame frame)
        {
        }

        private void StartWorkThread()
        {
            _manualResetEvent.Set();
        }

        private void PauseWorkThread()
        {
            _manualResetEvent.Reset();
        }

        #region IDisposable requirements

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    _manualResetEvent.Close();
                }
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            _running = false;
        }

        ~FrameManager()
        {
            Dispose(false);
        }

        #endregion IDisposable requirements



        /// <summary>
        /// Holds the id of the most recent cancellation that missed the queue. It is volatile
        /// because the worker thread reads it while callers write it.
        /// </summary>
        private volatile int _cancelledTask;
        private bool disposed;
        private List<RetrievingTask> _taskQueue = new List<RetrievingTask>();
        private ManualResetEvent _manualResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Static, so it serializes queue access from every caller and from the worker thread.
        /// </summary>
        private static readonly Object _taskLock = new Object();
        private bool _running = true;
        private Dispatcher _uiDispatcher = Dispatcher.CurrentDispatcher;
        private CacheStorage _cacheStorage = new CacheStorage();


        private static FrameManager _frameManager;
        #endregion
    }
}
