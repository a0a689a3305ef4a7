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

    /// <summary>
    /// Numbering starts at 1, so default(PreviewSize), which is 0, matches no named member.
    /// QualityLow..QualityHigh are the saved preview quality; Normal..HD are the engine preview
    /// sizes that the timeline conversion picks.
    /// </summary>
    public enum PreviewSize
    {
        QualityLow = 1,
        QualityMedium,
        QualityHigh,
        Normal,
        Large,
        WideScreen,
        HD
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
}

// The editing code names these two in SelleVan.Editing.
namespace SelleVan.Editing
{
    public enum LinkedAudioBehavior
    {
        UnlinkAndMute = 0,
        UnlinkAndDelete,
        MuteAudio,
        SeparateFromVideoItem,
        AdjustingBgMusicToFitMovieDuration,
        RetainPitch
    };

    /// <summary>
    /// Not a flag set: values are fixed explicitly and 2, 5, 6, 9 and 14 are skipped, so casting
    /// one of them to TrackOperateMode yields an unnamed value.
    /// </summary>
    public enum TrackOperateMode
    {
        Standard = 0,
        Shift = 1,
        Overwrite = 3,
        General,
        Insert = 7,
        Overlay,
        Ripple = 10,
        Cut,
        Forced,
        MiscOverwrite,
        OverwriteWithShifting = 15,
        DropInsert,
        NoOverwriting,
        // The fill modes of the speed effect (FXPropertySpeed.FillMode).
        All,
        AdjustingClipToTrackDuration,
        AutoFillGap,
        PullWithTransition,
        Morph,
        // Names other versions' callers give to the Track modes General and Insert.
        Normal = General,
        Express = Insert,
        Overlap = Insert,
        InsertWithShifting = Insert
    };
}
