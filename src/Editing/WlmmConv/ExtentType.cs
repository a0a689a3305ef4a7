/*
 * Internal extent kinds numbered zero to three: none, effect, transition and text.
 */
namespace SelleVan.Editing.WlmmConv
{
    internal enum ExtentType
    {
        None = 0,
        Effect = 1,
        Transition = 2,
        Text = 3
    }
}
