namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Keys used in variants
    /// </summary>
    public static class VariantKeys
    {
        // Key of the element that stores aspect ratio value
        public static readonly string AspectRatio = "AspectRatio";
        // Key of the element that stores quality value(high, low, etc)
        public static readonly string Quality = "Quality";
        // Key of the element that stores tv system value(PAL, NTSC, etc)
        public static readonly string TvSystem = "TvSystem";
        // Key of the element that stores performance value(fast, slow, etc)
        public static readonly string Performance = "Performance";
    }
}
