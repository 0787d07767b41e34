using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Documents
{
	/// <summary>The writes and reads of the documents (InvoiceBase) in the invoices table that the data provider takes.</summary>
	public static class DocumentDataAccess
	{
		private const string Columns = @"ID AS Id, DocumentType, InvoiceNumber AS Number, OperationID AS OperationNumber, OperationType, PartnerID AS PartnerId,
  InvoiceDate AS Date, InvoiceDate AS IssuedDate, TaxDate, ReferenceNumber, ReferenceDate, Recipient, RecipientEGN, Provider, Reason, Description, Location AS PointOfSale,
  PaymentMethodID AS PaymentMethodId, PaymentMethod AS PaymentMethodString";

		/// <summary>The number after the last issued document's: of the operations at the location, or of all when it is 0.</summary>
		public static long GetNextDocumentId (this DataProvider provider, long locationId)
		{
			return provider.ExecuteScalar<long> (@"SELECT COALESCE(MAX(InvoiceNumber), 0) + 1 FROM invoices WHERE OperationType NOT IN (@purchase, @purchaseReturn)
  AND (@location = 0 OR OperationID IN (SELECT Acct FROM operations WHERE ObjectID = @location))",
				new DbParam ("purchase", OperationType.Purchase), new DbParam ("purchaseReturn", OperationType.PurchaseReturn), new DbParam ("location", locationId));
		}

		/// <summary>
		/// Saves the document as a new row; an issued one (<paramref name="issued"/>) whose number
		/// another document of its kind has is refused. The number is kept as a number, whatever
		/// the length it is shown at.
		/// </summary>
		public static void AddDocument (this DataProvider provider, InvoiceBase document, int numberLength, bool issued = false)
		{
			if (issued && provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM invoices WHERE InvoiceNumber = @number AND DocumentType = @kind AND OperationType = @type",
				new DbParam ("number", document.Number), new DbParam ("kind", document.DocumentType), new DbParam ("type", document.OperationType)) > 0)
				throw new InvoiceNumberInUseException (document.DocumentNumber);

			provider.ExecuteNonQuery (@"INSERT INTO invoices (DocumentType, InvoiceNumber, OperationID, OperationType, PartnerID, InvoiceDate, TaxDate, ReferenceNumber, ReferenceDate,
  Recipient, RecipientEGN, Provider, Reason, Description, Location, PaymentMethodID, PaymentMethod)
VALUES (@kind, @number, @operation, @type, @partner, @date, @taxDate, @reference, @referenceDate, @recipient, @egn, @provider, @reason, @description, @location, @paymentId, @payment)",
				new DbParam ("kind", document.DocumentType), new DbParam ("number", document.Number), new DbParam ("operation", document.OperationNumber),
				new DbParam ("type", document.OperationType), new DbParam ("partner", document.PartnerId ?? 0), new DbParam ("date", document.Date),
				new DbParam ("taxDate", document.TaxDate), new DbParam ("reference", document.ReferenceNumber), new DbParam ("referenceDate", document.ReferenceDate),
				new DbParam ("recipient", document.Recipient ?? string.Empty), new DbParam ("egn", document.RecipientEGN ?? string.Empty),
				new DbParam ("provider", document.Provider ?? string.Empty), new DbParam ("reason", document.Reason ?? string.Empty),
				new DbParam ("description", document.Description ?? string.Empty), new DbParam ("location", document.PointOfSale ?? string.Empty),
				new DbParam ("paymentId", document.PaymentMethodId), new DbParam ("payment", document.PaymentMethodString ?? string.Empty));
			document.Id = provider.GetLastAutoId ();
		}

		/// <summary>The rows of the documents with the number.</summary>
		public static long [] GetIssuedDocumentIds (this DataProvider provider, long number)
		{
			return provider.ExecuteList<long> ("SELECT ID FROM invoices WHERE InvoiceNumber = @number", new DbParam ("number", number)).ToArray ();
		}

		/// <summary>Deletes the partner's documents of the kind with the number (as typed, with or without its leading zeros) kept under operations of the type.</summary>
		public static void DeleteDocument (this DataProvider provider, string number, long partnerId, DocumentType documentType, OperationType operationType, long userId)
		{
			provider.ExecuteNonQuery ("DELETE FROM invoices WHERE InvoiceNumber = @number AND PartnerID = @partner AND DocumentType = @kind AND OperationType = @type",
				new DbParam ("number", long.Parse (number)), new DbParam ("partner", partnerId), new DbParam ("kind", documentType), new DbParam ("type", operationType));
		}

		/// <summary>The documents of the kind kept under operations of the type that the query lets through; the purchase totals are not read here.</summary>
		public static IManageableListModel<T> GetAllDocuments<T> (this DataProvider provider, DataQuery dataQuery, DocumentType documentType, bool getPurchaseTotal, OperationType operationType)
		{
			return provider.ExecuteDataQuery<T> (dataQuery, $"SELECT {Columns} FROM invoices WHERE DocumentType = @kind AND OperationType = @type",
				new DbParam ("kind", documentType), new DbParam ("type", operationType));
		}
	}
}
