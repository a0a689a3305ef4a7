namespace SelleVan.AssetsManager.Serialization
{
}
