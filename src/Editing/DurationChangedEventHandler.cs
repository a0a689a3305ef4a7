namespace SelleVan.Editing
{
    public enum DurationChangedAction
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
        Move = 3,
        Cut = 4,
        Zoom = 5
    }

    /// <summary>
    /// Event Handlers for duration changed
    /// </summary>
    public delegate void DurationChangedEventHandler(object sender, DurationChangedEventArgs e);
}
