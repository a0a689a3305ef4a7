/*
 * Keeps grabbed frames in memory, grouped first by source id and then by target size, and tracks
 * their total size in bytes. AddFrame and GetFrame check their arguments and turn away anything at
 * or above 320 by 240. The rest they pass to a SameSourceFrames object for that source, which is
 * created on first use. The running DataSize goes up on each accepted add and down by a source's
 * own total on RemoveSource. After outdated frames are pruned, it is rebuilt from the per-source
 * totals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelleVan.AssetsManager.Frame
{
    internal sealed class CacheStorage
    {
        public long DataSize
        {
            get { return _dataSize; }
        }

        public bool AddFrame(string sourceId, CachedFrame frame, Size targetSize)
        {
            if (string.IsNullOrEmpty(sourceId))
            {
                throw new ArgumentException("Id of source must be specified.", "sourceId");
            }

            if (frame == null || frame.Image == null)
            {
                throw new ArgumentException("Frame must be specified.", "frame");
            }

            if (targetSize.IsEmpty)
            {
                throw new ArgumentException("Target size should be specified.", "targetSize");
            }

            // The limits are compared with >=, so a target exactly 320 wide or 240 high is already
            // refused. An oversized frame returns false instead of throwing, so callers see it as
            // simply not cached.
            if (targetSize.Width >= maxFrameWidth || targetSize.Height >= maxFrameHeight)
            {
                return false;
            }

            SameSourceFrames sameSourceFrames;
            // TryGetValue leaves the out variable null when the id is absent, and the null check
            // below relies on that to create the source group on first use.
            _sourceList.TryGetValue(sourceId, out sameSourceFrames);

            if (sameSourceFrames == null)
            {
                sameSourceFrames = new SameSourceFrames(sourceId);
                _sourceList.Add(sourceId, sameSourceFrames);
            }

            if (sameSourceFrames.AddFrame(frame, targetSize))
            {
                // The byte count comes from the image's actual pixel size, not from targetSize.
                // For example, a 160x120 image adds 160 * 120 * 4 = 76800 bytes.
                _dataSize += GetFrameSize((int)frame.Image.Width, (int)frame.Image.Height);
                return true;
            }

            return false;
        }

        public CachedFrame GetFrame(string sourceId, int width, long position)
        {
            if (string.IsNullOrEmpty(sourceId))
            {
                throw new ArgumentException("Id of source must be specified", "sourceId");
            }

            if (width <= 0)
            {
                throw new ArgumentOutOfRangeException("position", "Width must be bigger than 0.");
            }

            if (position < 0)
            {
                throw new ArgumentOutOfRangeException("position", "Position must be bigger than or equal to 0.");
            }

            // Only the width is bounded here, because height is not part of the lookup.
            if (width >= maxFrameWidth)
            {
                return null;
            }

            SameSourceFrames sameSourceFrames;
            _sourceList.TryGetValue(sourceId, out sameSourceFrames);

            if (sameSourceFrames != null)
            {
                return sameSourceFrames.GetFrame(width, position);
            }

            return null;
        }

        public void Clear()
        {
            _sourceList.Clear();
            _dataSize = 0;
        }

        public void RemoveSource(string sourceId)
        {
            if (string.IsNullOrEmpty(sourceId))
            {
                throw new ArgumentException("Id of source must be specified.", "sourceId");
            }

            SameSourceFrames sameSourceFrames;
            _sourceList.TryGetValue(sourceId, out sameSourceFrames);

            if (sameSourceFrames != null)
            {
                // Subtracting the removed source's own DataSize keeps the total right without
                // walking every other source.
                if (_sourceList.Remove(sourceId))
                {
                    _dataSize -= sameSourceFrames.DataSize;
                }
            }
        }

        /// <summary>
        /// Counts four bytes per pixel, which matches the ARGB format the grabber asks for. For
        /// example, 320x240 gives 307200.
        /// </summary>
        public static long GetFrameSize(int width, int height)
        {
            return width * height * 4;
        }

        #region private Members

        /// <summary>
        /// Ages every frame through its SameSourceFrames and drops sources left with no size
        /// groups. DataSize is then recomputed from scratch, because dead frames were removed a
        /// level below. Keys are gathered first because a SortedList cannot change while it is
        /// being enumerated.
        /// </summary>
        private void ClearOutdatedFrames()
        {
            List<string> removeList = new List<string>();
            foreach (KeyValuePair<string, SameSourceFrames> source in _sourceList)
            {
                SameSourceFrames sameSourceFrames = source.Value;
                sameSourceFrames.ClearOutdatedFrames();

                if (sameSourceFrames.SizeCount == 0)
                {
                    removeList.Add(source.Key);
                }
            }

            foreach (string key in removeList)
            {
                _sourceList.Remove(key);
            }

            RecalculateDataSize();
        }

        private void RecalculateDataSize()
        {
            _dataSize = 0;
            foreach (KeyValuePair<string, SameSourceFrames> source in _sourceList)
            {
                _dataSize += source.Value.DataSize;
            }
        }

        #endregion private Members

        #region private Members

        //
        // The maximum memory usage of frame storage.
        //
        private const int maxCacheSize = 20971520; // 20M

        //
        // The limitation of frame size
        //
        private const int maxFrameWidth = 320;
        /// <summary>
        /// The same bounds are used by AddFrame (width and height) and by GetFrame (width only).
        /// </summary>
        private const int maxFrameHeight = 240;

        //
        // The content of storage, a set of sources whose images are the same.
        //
        private SortedList<string, SameSourceFrames> _sourceList
            = new SortedList<string, SameSourceFrames>();

        //
        // The size of current frame data.
        //
        private long _dataSize;
        #endregion
    }

}
