namespace SelleVan.Editing
{
    /// <summary>
    /// The delegate to list to the Timeline Duration changed event action.
    /// </summary>
    public delegate void TimelineDurationChangeEventHandler(object sender, TimelineDurationChangeEventArgs e);
}
