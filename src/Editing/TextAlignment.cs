/*
 * Text alignments: None is -1, then Left, Center and Right as 0 to 2.
 */
namespace SelleVan.Editing
{
    public enum TextAlignment
    {
        None = -1,
        Left = 0,
        Center = 1,
        Right = 2
    }
}
