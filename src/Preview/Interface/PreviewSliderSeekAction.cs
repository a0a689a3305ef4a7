/*
 * Slider seek phases: start, ongoing seeking and end.
 */
namespace SelleVan.Preview.Interface
{
    public enum PreviewSliderSeekAction
    {
        SlideSeekStart,
        SlideSeeking,
        SlideSeekEnd
    }
}
