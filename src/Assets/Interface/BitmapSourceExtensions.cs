/*
 * Returns a new bitmap that shows the source rotated by the given angle in degrees and leaves the
 * source untouched; a null source throws ArgumentNullException.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelleVan.Assets.Interface
{
    public static class BitmapSourceExtensions
    {
        public static BitmapSource Rotate(this BitmapSource source, int angle)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            var tb = new TransformedBitmap();
            tb.BeginInit();
            tb.Source = source;
            tb.Transform = new RotateTransform(angle);
            tb.EndInit();
            return tb;
        }
    }
}
