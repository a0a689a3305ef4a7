/*
 * Guide line orientations: UnKnown is 0, Horizontal is 1 and Vertical is 2.
 */
namespace SelleVan.Editing
{
    public enum GuideLineType
    {
        UnKnown = 0,
        Horizontal = 1,
        Vertical = 2
    }
}
