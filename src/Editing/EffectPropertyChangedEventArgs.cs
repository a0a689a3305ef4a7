using System.Xml.Serialization;
using SelleVan.Common;

namespace SelleVan.Editing
{
}
