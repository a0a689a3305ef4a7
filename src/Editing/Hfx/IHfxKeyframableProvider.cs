namespace SelleVan.Editing.Hfx
{
}
