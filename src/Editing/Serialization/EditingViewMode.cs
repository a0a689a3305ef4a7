/*
 * Two editing layouts a user can work in: timeline or storyboard.
 */
namespace SelleVan.Editing.Serialization
{
    public enum EditingViewMode
    {
        Timeline,
        Storyboard
    }
}
