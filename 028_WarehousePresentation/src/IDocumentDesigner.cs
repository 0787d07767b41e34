using Mono.Addins;
using Warehouse.Business.Documenting;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The designer of a document's print form, registered at /Warehouse/Presentation/DocumentDesigner:
	/// it gives the work-book page that edits the form of the document.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/DocumentDesigner")]
	public interface IDocumentDesigner
	{
		WbpBase GetPage (DocumentBase document);
	}
}
