using SelleVan.Common;

namespace SelleVan.Editing
{
    /// <summary>
    /// Event handlers for tiemline changed
    /// </summary>
    public delegate void TimelineChangedEventHandler(object sender, TimelineChangedEventArgs e);
}
