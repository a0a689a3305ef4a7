namespace SelleVan.Assets.Interface
{
}
