using System;

namespace Warehouse.Business.Reporting
{
	/// <summary>An invoice of an operation as the operation's change log recorded it (DataProvider.GetOperationDocumentChanges).</summary>
	public class DocumentChangeEntry
	{
		public string InvoiceNumber { get; set; }
		public int DocumentType { get; set; }
		public int OperationType { get; set; }
		public long PaymentTypeId { get; set; }
		public DateTime? TaxDate { get; set; }
		public string Recipient { get; set; }
		public string RecipientEGN { get; set; }
		public string Provider { get; set; }
		public string Reason { get; set; }
		public string Description { get; set; }
		public string Location { get; set; }
		public string UserName { get; set; }
		public DateTime UserRealTime { get; set; }
		public DateTime CreatedAt { get; set; }
	}
}
