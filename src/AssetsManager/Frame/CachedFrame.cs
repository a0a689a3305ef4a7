/*
 * Holds a cached image for one timeline position with a lifecycle score, reference count plus
 * freshness times 10, that starts at 11. IncreaseReferenceCount raises it; each DecreaseLifecycle
 * first spends freshness, then removes 5 references at a time, and the frame is dead once the
 * score reaches 0.
 */
using System;

using System.Windows;
using System.Windows.Media;

namespace SelleVan.AssetsManager.Frame
{
    internal sealed class CachedFrame
    {
        private long _position;
        public long Position
        {
            get { return _position; }
        }

        private ImageSource _image;
        public ImageSource Image
        {
            get { return _image; }
        }

        private int _referenceCount = 1;
        private int _freshness = 1;
        private const int _freshnessStep = 10;
        private const int _lifecycleStep = 5;

        internal int LifecycleValue
        {
            get { return _referenceCount + _freshness * _freshnessStep; }
        }

        internal bool IsDead
        {
            get { return LifecycleValue <= 0; }
        }

        public CachedFrame(long position, ImageSource image)
        {
            if (position < 0)
                throw new ArgumentOutOfRangeException("position");
            if (image == null)
                throw new ArgumentNullException("image");

            _position = position;
            _image = image;
        }
        
        public void IncreaseReferenceCount()
        {
            _referenceCount++;
        }

        /// <summary>
        /// Example: a new frame (score 11) drops to 1 after one call and to 0, dead, after the
        /// next; with 7 references the score goes 17, 7, 2, 0.
        /// </summary>
        public void DecreaseLifecycle()
        {
            if (_freshness > 0)
                _freshness--;
            else if (_referenceCount >= _lifecycleStep)
                _referenceCount -= _lifecycleStep;
            else
                _referenceCount = 0;
        }
    }
}
