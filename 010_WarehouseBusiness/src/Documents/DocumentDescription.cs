using Warehouse.Data;

namespace Warehouse.Business.Documents
{
	/// <summary>A document drawn up for an operation (an invoice, a note that corrects one ...): its kind, number and date.</summary>
	public class DocumentDescription
	{
		public DocumentType Type { get; set; }
		public string Number { get; set; }
		public DateTime Date { get; set; }
	}
}
