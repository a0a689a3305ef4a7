/*
 * Stores cached frames of one target size, keyed by position, with a running byte total. Each
 * position is accepted once, and later frames for it are refused. A read raises the frame's
 * reference count. ClearOutdatedFrames ages every frame and removes dead ones, taking their size
 * off the total.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelleVan.AssetsManager.Frame
{
    internal class SameSizeFrames
    {
        public Size Size
        {
            get { return _targetSize; }
        }

        public long DataSize
        {
            get { return _dataSize; }
        }

        public int Count
        {
            get { return _sameSizeFrames.Count; }
        }

        public SameSizeFrames(Size targetSize)
        {
            if (targetSize.IsEmpty)
            {
                throw new ArgumentException("size");
            }

            _targetSize = targetSize;
        }

        public bool AddFrame(CachedFrame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            // A duplicate position returns false and keeps the stored frame, so each position
            // counts once in the total.
            if (!_sameSizeFrames.ContainsKey(frame.Position))
            {
                _sameSizeFrames.Add(frame.Position, frame);
                _dataSize += CacheStorage.GetFrameSize(
                    (int)frame.Image.Width,
                    (int)frame.Image.Height);
                return true;
            }
            return false;
        }

        public CachedFrame GetFrame(long position)
        {
            if (position < 0)
            {
                return null;
            }

            CachedFrame frame;
            if (_sameSizeFrames.TryGetValue(position, out frame))
            {
                // Every hit raises the reference count on the shared CachedFrame instance before
                // handing it out.
                frame.IncreaseReferenceCount();
                return frame;
            }

            return null;
        }

        public void ClearOutdatedFrames()
        {
            List<long> cleanUpList = new List<long>();
            foreach (KeyValuePair<long, CachedFrame> pair in _sameSizeFrames)
            {
                CachedFrame frame = pair.Value;
                // Every stored frame loses one lifecycle step on each sweep.
                frame.DecreaseLifecycle();
                if (frame.IsDead)
                {
                    cleanUpList.Add(pair.Key);
                    // Size is subtracted with the same formula used when the frame was added, so
                    // the total goes back to zero once every frame is gone.
                    _dataSize -= CacheStorage.GetFrameSize(
                        (int)frame.Image.Width,
                        (int)frame.Image.Height);
                }
            }

            // Removal waits until the enumeration ends, because a SortedList cannot change while
            // it is enumerated.
            foreach (long position in cleanUpList)
            {
                _sameSizeFrames.Remove(position);
            }
        }

        private SortedList<long, CachedFrame> _sameSizeFrames =
            new SortedList<long, CachedFrame>();
        private Size _targetSize;
        private long _dataSize;
    }

}
