/*
 * Declares an empty class with no fields, methods or explicit constructors.
 */
namespace SelleVan.Assets
{
    /// <summary>
    /// Has only the compiler-provided public parameterless constructor.
    /// </summary>
    public class Thumbnail
    {        
    }
}
