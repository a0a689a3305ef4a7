/*
 * Option sets for the media library view and editing behaviour. They cover filtering, grouping,
 * sorting and display of media, what happens to linked audio, preview quality and project mode.
 * They also cover the render path, picture export format, tooltip length and track editing mode.
 * Most start with Unknown or None at zero, so an unset setting is recognisable. SortMode repeats
 * GroupMode's keys except None.
 */
namespace SelleVan.Editing.Interface
{
    public enum FilterMode
    {
        Unknown = 0,
        All,
        LastImported,
        Used,
        MyFavorites,
        SampleMusic,
        MyMusic
    };

    public enum GroupMode
    {
        Unknown = 0,
        Name,
        Day,
        Month,
        Year,
        Duration,
        ColorLabel,
        MyAudio,
        Album,
        Artist,
        Genre,
        None
    };

    public enum SortMode
    {
        Unknown = 0,
        Name,
        Day,
        Month,
        Year,
        Duration,
        ColorLabel,
        MyAudio,
        Album,
        Artist,
        Genre
    };

    public enum MediaSortDirection
    {
        AscendingDir = 0,
        DescendingDir
    };

    public enum ViewMode
    {
        Unknown = 0,
        ThumbnailMode,
        SmallThumbnailMode,
        ListMode
    };

    public enum LinkedAudioBehavior
    {
        UnlinkAndMute = 0,
        UnlinkAndDelete
    };

    /// <summary>
    /// Numbering starts at 1, so default(PreviewSize), which is 0, matches no named member.
    /// </summary>
    public enum PreviewSize
    {
        QualityLow = 1,
        QualityMedium,
        QualityHigh
    };

    public enum ProjectMode
    {
        None = 0,
        ExpressMode,
        AdvancedMode
    };

    public enum RenderMode
    {
        Auto = 0,
        D3DImage,
        HWnd,
        Sample
    };

    public enum SavedPictureFormat
    {
        Unknown = 0,
        Gif,
        Tif,
        Bmp,
        Jpg,
        Png
    };

    public enum ToolTipShowType
    {
        Unknown = 0,
        Short,
        Long,
        None
    };

    /// <summary>
    /// Not a flag set: values are fixed explicitly and 2 is skipped, so casting 2 to
    /// TrackOperateMode yields an unnamed value.
    /// </summary>
    public enum TrackOperateMode
    {
        Standard = 0,
        Shift = 1,
        Overwrite = 3
    };
}
