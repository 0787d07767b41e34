using Mono.Addins;
using Warehouse.Business.Operations;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Draws up the document (invoice) of a saved operation in its own window; the creators register
	/// at /Warehouse/Presentation/DocumentCreator and are asked by FormHelper.CreateDocument.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/DocumentCreator")]
	public interface IDocumentCreator
	{
		bool SupportsOperaiton (Operation operation);

		void Run (Operation operation);
	}
}
