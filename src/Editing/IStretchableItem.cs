using System;

namespace SelleVan.Editing
{
    /// <summary>
    /// Interface for the item that may be stretched by keyframe
    /// </summary>
    public interface IStretchableItem
    {
        /// <summary>
        /// It will be fired when zooming ratio changed.
        /// </summary>
        event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioChanged;

        event EventHandler<ZoomRatioChangedEventArgs> ZoomRatioPreviewChanged;
        
        double ZoomRatio { get; }
    }
}
