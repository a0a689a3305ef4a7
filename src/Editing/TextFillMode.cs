/*
 * Text fill modes: None is -1, then Pure, Gradient and Texture as 0 to 2.
 */
namespace SelleVan.Editing
{
    public enum TextFillMode
    {
        None = -1,
        Pure = 0,
        Gradient = 1,
        Texture = 2
    }
}
