/*
 * Internal target kinds; Express implicitly takes 2 because it follows Advance = 1.
 */
namespace SelleVan.Editing.WlmmConv
{
    internal enum TargetType
    {
        None = 0,
        Advance = 1,
        Express
    }
}
