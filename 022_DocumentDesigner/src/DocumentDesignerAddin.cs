/*
 * Plugs into the host through a Mono.Addins extension point as the document designer, handing back
 * a designer page for a given document by delegating to WbpDocumentDesigner.Create.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Presentation;
using Warehouse.DocumentDesigner;
using Mono.Addins;

[Extension("/Warehouse/Presentation/DocumentDesigner")]
sealed class DocumentDesignerAddin : IDocumentDesigner
{
	public WbpBase GetPage(DocumentBase document)
	{
		return WbpDocumentDesigner.Create(document);
	}
}
