namespace SelleVan.Editing
{
    /// <summary>
    /// The screen shape a fixed thumbnail is shown for.
    /// </summary>
    internal enum ScreenViewType
    {
        Standard,
        Widescreen,
        Portrait
    }
}
