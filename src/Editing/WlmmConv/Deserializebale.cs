/*
 * Internal contracts: one turns a content string into an object, and the other reads XML using
 * such a calculator.
 */
using System.Xml;

namespace SelleVan.Editing.WlmmConv
{
    internal interface IContentCalculator
    {
        object GetResult(string content);
    }

    internal interface IXmlDeserializeble
    {
        void ReadXml(IContentCalculator calculator, XmlReader reader);
    }
}
