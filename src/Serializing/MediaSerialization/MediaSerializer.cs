using SelleVan.AssetsManager;
using SelleVan.AssetsManager.Serialization;
using SelleVan.Common;
using SelleVan.Assets.Interface;
using SelleVan.Assets;

namespace SelleVan.Serializing.MediaSerialization
{
}
