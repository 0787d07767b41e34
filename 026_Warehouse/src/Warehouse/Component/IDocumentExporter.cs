using System.Collections.Generic;
using Warehouse.Component.Documenting;

namespace Warehouse.Component
{
	/// <summary>An exchanger that writes printed forms (PDF, e-invoice files ...) instead of table data.</summary>
	public interface IDocumentExporter
	{
		void Export (ExportDocumentSettings settings, IList<Form> forms);
	}
}
