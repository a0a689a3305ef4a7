/*
 * An item reports whether it is custom and holds a settable custom name.
 */
namespace SelleVan.Movie.Interface
{
    public interface ICustomizableItem
    {
        bool IsCustom { get; }
        string CustomName { get; set; }
    }
}
