/*
 * Callback type that carries no sender and no arguments.
 */
namespace SelleVan.Editing
{
    public delegate void ChapterRangeChangeHandler();
}
