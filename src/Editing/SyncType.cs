namespace SelleVan.Editing
{
    /// Enum for the movie synchornization type for timeline changed event.
    public enum SyncType
    {
        Preview = 1,
        MovieWizard = 2,
        Export = 3
    }
}
