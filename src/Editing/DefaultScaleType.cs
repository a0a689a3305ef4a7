namespace SelleVan.Editing
{
    /// <summary>
    /// How a clip is scaled into the movie frame. Stored as its number in
    /// FXPropertyScale.PresetTemplate, where -1 means no preset.
    /// </summary>
    public enum DefaultScaleType
    {
        FillOutToFrame = 0,
        FillOutWithOriginalAspectRatio = 1,
        OriginalSize = 2
    }
}
