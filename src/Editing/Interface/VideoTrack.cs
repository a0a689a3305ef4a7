/*
 * Option sets for a video track's aspect ratio, broadcast standard and output resolution. Each
 * starts with UnKnown at zero and ends with CustomDefined.
 */
namespace SelleVan.Editing.Interface
{
    public enum VideoRatio
    {
        UnKnown = 0,
        Ratio_4_3,
        Ratio_16_9,
        CustomDefined
    };

    public enum VideoFormat
    {
        UnKnown = 0,
        PAL,
        NTSC,
        CustomDefined
    };

    public enum VideoResolution
    {
        UnKnown = 0,
        TV_Standard, 
        TV_Widescreen,
        HDTV_Basic,
        HDTV_Normal,
        HDTV_FullHd,
        CustomDefined
    };
}
