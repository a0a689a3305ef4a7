/*
 * Groups one source's cached frames by target width, with one SameSizeFrames per width key, and
 * keeps a byte total over them. Adds and lookups both use the group stored under the requested
 * width key. A group for targetSize is created only when no group exists for its width yet.
 * ClearOutdatedFrames prunes each group, drops empty ones and rebuilds the total from what
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelleVan.AssetsManager.Frame
{
    internal class SameSourceFrames
    {
        public string SourceId
        {
            get { return _sourceId; }
        }

        public long DataSize
        {
            get { return _dataSize; }
        }

        public int SizeCount
        {
            get { return _sameSourceFrames.Count; }
        }

        public SameSourceFrames(string sourceId)
        {
            if (string.IsNullOrEmpty(sourceId))
            {
                throw new ArgumentException("Id of source must be specified.", "sourceId");
            }
            _sourceId = sourceId;
        }

        public bool AddFrame(CachedFrame frame, Size targetSize)
        {
            if (frame == null)
            {
                throw new ArgumentNullException("frame");
            }

            if (targetSize.IsEmpty)
            {
                throw new ArgumentException("The size of frame should be specified.", "targetSize");
            }

            SameSizeFrames sameSizeFrames = null;
            if (_sameSourceFrames.Count > 0)
            {
                _sameSourceFrames.TryGetValue(targetSize.Width, out sameSizeFrames);
            }

            if (sameSizeFrames == null)
            {
                sameSizeFrames = new SameSizeFrames(targetSize);
                // The key is the width alone, so two target sizes with the same width map to the
                // same key.
                _sameSourceFrames.Add(targetSize.Width, sameSizeFrames);
            }

            if (sameSizeFrames.AddFrame(frame))
            {
                // The total rises only when the group accepted the frame, which keeps it equal to
                // the sum of the groups' own totals.
                _dataSize += CacheStorage.GetFrameSize(
                    (int)frame.Image.Width,
                    (int)frame.Image.Height);
                return true;
            }

            return false;
        }

        public CachedFrame GetFrame(int width, long position)
        {
            // A non-positive width or a negative position returns null instead of throwing.
            if (width <= 0 || position < 0)
            {
                return null;
            }

            SameSizeFrames sameSizeFrames = null;
            if (_sameSourceFrames.Count > 0)
            {
                _sameSourceFrames.TryGetValue(width, out sameSizeFrames);
            }

            if (sameSizeFrames != null)
            {
                return sameSizeFrames.GetFrame(position);
            }

            return null;
        }

        public void ClearOutdatedFrames()
        {
            List<int> cleanUpList = new List<int>();
            foreach (KeyValuePair<int, SameSizeFrames> size in _sameSourceFrames)
            {
                SameSizeFrames sameSizeFrames = size.Value;
                sameSizeFrames.ClearOutdatedFrames();
                if (sameSizeFrames.Count == 0)
                {
                    cleanUpList.Add(size.Key);
                }
            }

            foreach (int width in cleanUpList)
            {
                _sameSourceFrames.Remove(width);
            }

            // Rebuilt from scratch rather than adjusted frame by frame, because each group has
            // already taken its dead frames off its own total.
            RecalculateDataSize();
        }

        private void RecalculateDataSize()
        {
            _dataSize = 0;
            foreach (KeyValuePair<int, SameSizeFrames> size in _sameSourceFrames)
            {
                _dataSize += size.Value.DataSize;
            }
        }

        private string _sourceId;
        private long _dataSize;

        private SortedList<int, SameSizeFrames> _sameSourceFrames =
            new SortedList<int, SameSizeFrames>();
    }
}
