namespace SelleVan.Editing
{
}
