using System.Xml;
using SelleVan.Common;

namespace SelleVan.AssetsManager
{
    /// <summary>
    /// Summary description for XmlDeserializeble.
    /// </summary>
    internal interface IXmlDeserializeble
    {
        void ReadXml(XmlReader reader);
    }

    /// <summary>
    /// Summary description for XmlNodeTree.
    /// </summary>
    public interface IXmlNodeTree
    {
        IXmlNodeTree Parent { get; set; }
    }

    /// <summary>
    /// SupportMode
    /// </summary>
    public enum SupportMode
    {
        /// <summary>
        /// AdvMode
        /// </summary>
        AdvancedMode = 0,
        /// <summary>
        /// EasyMode
        /// </summary>
        EasyMode
    }
}
