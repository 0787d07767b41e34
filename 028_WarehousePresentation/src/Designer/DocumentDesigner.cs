/*
 * Add-in extension that supplies the document designer page by wrapping each given document in a
 * new WbpDocumentDesigner.
 */
using Mono.Addins;
using Warehouse.Business.Documenting;

namespace Warehouse.Presentation.Designer
{
	[Extension ("/Warehouse/Presentation/DocumentDesigner")]
	public class DocumentDesigner: IDocumentDesigner
	{
		public WbpBase GetPage (DocumentBase document)
		{
			return new WbpDocumentDesigner (document);
		}
	}
}
