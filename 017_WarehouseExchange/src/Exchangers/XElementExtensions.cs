using System.Linq;
using System.Xml.Linq;

namespace Warehouse.Exchange.Exchangers
{
	static class XElementExtensions
	{
		/// <summary>Puts the element and every element already under it in the namespace, which becomes the document's default one.</summary>
		public static void SetDefaultXmlNamespace (this XElement element, string ns)
		{
			XNamespace xmlns = ns;
			foreach (XElement e in element.DescendantsAndSelf ().ToList ())
				e.Name = xmlns + e.Name.LocalName;
		}
	}
}
