using System;

namespace Warehouse.Business
{
	/// <summary>
	/// An operation that may not be changed: why (Reason), and the sale and invoice that hold it.
	/// </summary>
	public class ReadOnlyOperationException : Exception
	{
		public enum ErrorReason
		{
			HasInvoice,
			Locked,
			LinkedDocuments,
			BasedDocumentsAlreadyCorrected,
			InWork
		}

		public ErrorReason Reason { get; set; }

		public long SaleId { get; set; }

		public string InvoiceNumber { get; set; }
	}
}
