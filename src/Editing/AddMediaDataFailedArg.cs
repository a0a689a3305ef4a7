using SelleVan.Assets.Interface;

namespace SelleVan.Editing
{
}
