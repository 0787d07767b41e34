using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Component.Documenting;

namespace Warehouse.Component
{
	/// <summary>An exchanger that writes printed forms (PDF, e-invoice files ...) instead of table data.</summary>
	[TypeExtensionPoint ("/Warehouse/Component/DocumentExchange")]
	public interface IDocumentExporter
	{
		void Export (ExportDocumentSettings settings, IList<Form> forms);
	}
}
