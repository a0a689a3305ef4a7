/*
 * Holds one queued batch of frames along with the grabber that will fill them, plus a cursor over
 * the frames. Each task takes the next id from a shared static counter when it is built, and
 * callers use that id to cancel it. The cursor starts at -1, before the first frame, and
 * MoveToNextFrame advances it. Disposing the task disposes the grabber it holds.
 */
using System;
using System.Collections.Generic;

namespace SelleVan.AssetsManager.Frame
{
    internal class RetrievingTask : IDisposable
    {
        // Get Id of the tasks. We can cancel the task if it's id is specified.
        public int Id
        {
            get { return _taskId; }
        }

        public FrameGrabber FrameGrabber
        {
            get
            {
                return _frameGrabber;
            }
        }

        public AssetFrame CurrentFrame
        {
            get
            {
                try
                {
                    // An index out of range, including -1 before the first move, returns null
                    // instead of throwing.
                    return _frames[_index];
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
        }

        public int FrameCount
        {
            get
            {
                return _frames.Count;
            }
        }

        internal List<AssetFrame> Frames
        {
            get
            {
                return _frames;
            }
        }

        public RetrievingTask(FrameGrabber frameGrabber, List<AssetFrame> frames)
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
                throw new ArgumentException("Please specify the frame to retrieve.", "frames");
            }

            _frameGrabber = frameGrabber;
            // The caller's list is stored by reference, so RemoveCurrentFrame and any outside
            // changes affect the same list.
            _frames = frames;
            _taskId = GetNewTaskId();
        }

        public bool MoveToNextFrame()
        {
            // Advances only while a next frame exists. For example, with three frames the index
            // goes -1, 0, 1, 2, and the fourth call returns false.
            if (_index >= -1 && _index < _frames.Count - 1)
            {
                ++_index;
                return true;
            }

            return false;
        }

        public void ResetCurrentIndex()
        {
            _index = -1;
        }

        public bool RemoveCurrentFrame()
        {
            if (_frames.Count > 0 && _index >= 0)
            {
                _frames.RemoveAt(_index);
                // Stepping back makes the next MoveToNextFrame land on the frame that moved into
                // the removed slot.
                --_index;
                return true;
            }

            return false;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposing the grabber releases its COM object; the frames list is left untouched.
            if (disposing && _frameGrabber != null)
            {
                _frameGrabber.Dispose();
            }
        }

        #endregion IDisposable

        #region private Members

        private static int GetNewTaskId()
        {
            // The counter restarts after int.MaxValue or a negative value, so issued ids start
            // again from 1.
            if (_taskIdSequence < 0 || _taskIdSequence == Int32.MaxValue)
            {
                _taskIdSequence = 0;
            }

            return ++_taskIdSequence;
        }

        private int _taskId;
        private FrameGrabber _frameGrabber;
        private List<AssetFrame> _frames;
        private int _index = -1;

        private static int _taskIdSequence;
        #endregion
    }

}
