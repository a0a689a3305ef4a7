namespace SelleVan.Editing
{
    /// <summary>
    /// Track height selection.
    /// </summary>
    public enum TrackHeight
    {
        Small,
        Medium,
        Large,
        Custom
    }
}
