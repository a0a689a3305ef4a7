using SelleVan.Assets.Interface; 

namespace SelleVan.Editing.Extensions
{
}
