/*
 * Delegate for a variable-found event whose handler returns an object.
 */
namespace SelleVan.Editing.WlmmConv
{
    internal delegate object VariableFoundEventHandler(object sender, VariableFoundEventArgs e);
}
