using System.Xml;
using System.Xml.Linq;

namespace Warehouse.Data;

/// <summary>
/// Turns the XML trees of System.Xml (what web services hand over) into those of System.Xml.Linq
/// and back.
/// </summary>
public static class XmlExtensions
{
    public static XElement GetXElement(this XmlNode node) => node == null ? null : XElement.Parse(node.OuterXml);

    public static XmlElement GetXmlElement(this XElement element)
    {
        if (element == null)
            return null;

        var document = new XmlDocument();
        document.LoadXml(element.ToString());
        return document.DocumentElement;
    }
}
