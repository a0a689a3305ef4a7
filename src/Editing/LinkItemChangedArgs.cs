/*
 * Internal event delegate taking a sender and a LinkageItemChangedEventArgs.
 */
namespace SelleVan.Editing
{
    internal delegate void LinkageItemChangedEventHandler(object sender, LinkageItemChangedEventArgs e);
}
