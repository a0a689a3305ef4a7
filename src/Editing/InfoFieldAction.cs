/*
 * Two info field actions: Show is 0 and Hide is 1.
 */
namespace SelleVan.Editing
{
    public enum InfoFieldAction
    {
        Show = 0,
        Hide = 1
    }
}
