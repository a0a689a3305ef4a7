namespace SelleVan.Editing
{
    using System;

    /// <summary>
    /// Text frame provider.
    /// </summary>
    internal class TextFrameProvider : FixedFrameProvider
    {
        private static readonly Uri normalFrame  = new Uri("pack://application:,,,/NVResources;component/Image/TextEffect/thumb_4_3.png");
        private static readonly Uri widescreenFrame = new Uri("pack://application:,,,/NVResources;component/Image/TextEffect/thumb_16_9.png");
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TextFrameProvider"/> class.
        /// </summary>
        public TextFrameProvider(SourceItem item)
            : base(item, normalFrame, widescreenFrame)
        {
        }
    }
}
