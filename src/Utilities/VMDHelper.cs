namespace SelleVan.Utilities
{
    /// <summary>
    /// Rules that need a resolution and an aspect ratio together.
    /// </summary>
    public static class VMDHelper
    {
        /// <summary>
        /// Width of the active picture in an SD frame: the 4:3 or 16:9 display ratio applies to
        /// these 704 of the frame's 720 pixels, the rest is overscan.
        /// </summary>
        private const double SDActiveWidth = 704.0;

        /// <summary>
        /// True for an SD frame (720x480, 720x576) shown at 4:3 or 16:9.
        /// </summary>
        public static bool HasOverScan(this VMDResolution resolution, VMDAspectRatio aspectRatio)
        {
            return resolution.IsSD && (aspectRatio.Is4x3 || aspectRatio.Is16x9);
        }

        /// <summary>
        /// The display ratio of the whole frame: with overscan the frame is wider than the ratio
        /// of its active picture, 720/704 times it.
        /// </summary>
        public static double GetRealDisplayAspectRatio(VMDResolution resolution, VMDAspectRatio aspectRatio)
        {
            if (HasOverScan(resolution, aspectRatio))
            {
                return aspectRatio.DoubleValue * resolution.Width / SDActiveWidth;
            }
            return aspectRatio.DoubleValue;
        }
    }
}
