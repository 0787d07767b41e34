using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Documents
{
	/// <summary>
	/// The invoice of a sale (issued, numbered one after another) or of a purchase (received,
	/// under the supplier's number): its number and dates, the invoice it refers to, who received
	/// and who issued it, and how it is paid; kept in the invoices table.
	/// </summary>
	public class Invoice : InvoiceBase, IIdentifiableEntity
	{
		private static readonly EntityTable<Invoice> table = new EntityTable<Invoice> ("invoices",
			"InvoiceNumber=Number", "OperationID=OperationId", "OperationType", "PartnerID=PartnerId", "InvoiceDate=Date", "TaxDate",
			"ReferenceNumber", "ReferenceDate", "Recipient", "RecipientEGN", "Provider", "Reason", "Description", "Location=PointOfSale",
			"PaymentMethodID=PaymentMethodId", "PaymentMethod=PaymentMethodString", "DocumentType");

		/// <summary>The number of the operation the invoice is issued for (OperationNumber).</summary>
		public long OperationId
		{
			get => OperationNumber;
			set => OperationNumber = value;
		}

		public Invoice ()
		{
		}

		/// <summary>The invoice drawn up for the operations, dated today: issued (numbered after the last one) for sales, received for purchases.</summary>
		public Invoice (params Operation [] operations)
		{
			Date = BusinessDomain.Today;
			LoadOperations (operations, operations.All (o => o.OperationType != OperationType.Purchase));
			TaxDate = OperationDate;
		}

		public override string Name => NumberString;

		public override string FormName => "Invoice";

		public override object Clone ()
		{
			return MemberwiseClone ();
		}

		/// <summary>The invoice in its international form, with this one's operations and lines.</summary>
		public override InvoiceBase GetInternational ()
		{
			var international = new InternationalInvoice ();
			CopyTo (international);
			international.allOperations.AddRange (allOperations);
			international.Details.AddRange (Details);
			return international;
		}

		/// <summary>The invoice a sale is issued with: the number after the last issued one, dated today.</summary>
		public static Invoice CreateFromSale (Sale sale)
		{
			Invoice invoice = CreateFromOperation (sale);
			invoice.Number = BusinessDomain.DataAccessProvider.ExecuteScalar<long> (
				"SELECT COALESCE(MAX(InvoiceNumber), 0) + 1 FROM invoices WHERE OperationType = @type", new DbParam ("type", OperationType.Sale));
			return invoice;
		}

		/// <summary>The invoice a purchase is received with; its number is the supplier's, typed in.</summary>
		public static Invoice CreateFromPurchase (Purchase purchase)
		{
			return CreateFromOperation (purchase);
		}

		private static Invoice CreateFromOperation (Operation operation)
		{
			return new Invoice {
				OperationId = operation.Id,
				OperationType = operation.OperationType,
				PartnerId = operation.PartnerId,
				Date = BusinessDomain.Today,
				TaxDate = operation.Date,
				PointOfSale = operation.Location ?? string.Empty
			};
		}

		/// <summary>The invoices received with purchases that the query lets through.</summary>
		public static IManageableListModel<Invoice> GetAllReceived (DataQuery dataQuery, bool getPurchaseTotal = false)
		{
			return GetAll (dataQuery, getPurchaseTotal, OperationType.Purchase);
		}

		/// <summary>The invoices issued for sales that the query lets through.</summary>
		public static IManageableListModel<Invoice> GetAllIssued (DataQuery dataQuery, bool getPurchaseTotal = false)
		{
			return GetAll (dataQuery, getPurchaseTotal, OperationType.Sale);
		}

		/// <summary>The invoices kept under operations of the type, each with its operation's lines and totals.</summary>
		private static IManageableListModel<Invoice> GetAll (DataQuery dataQuery, bool getPurchaseTotal, OperationType operationType)
		{
			IManageableListModel<Invoice> invoices = BusinessDomain.DataAccessProvider.GetAllDocuments<Invoice> (dataQuery, DocumentType.Invoice, getPurchaseTotal, operationType);
			invoices.FirstOrDefault ()?.FillDetails (invoices);
			return invoices;
		}

		/// <summary>The issued invoice with the number, with its operation's lines; null when there is none.</summary>
		/// <summary>The operation a document of a list (a row of the invoices table) is kept under; null when it names none.</summary>
		public static Operation GetOperation (SourceItemId entity)
		{
			long? id = entity.GetLongValue (DataField.Id, DataField.Operation_Id);
			long operationId = id.HasValue ? BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT OperationID FROM invoices WHERE ID = @id", new DbParam ("id", id.Value)) : -1;
			return operationId > 0 ? Operation.GetById (GetOperationType (entity), operationId) : null;
		}

		public static Invoice GetIssuedByNumber (long number)
		{
			return WithDetails (table.GetFirst ("InvoiceNumber = @number AND OperationType = @type", new DbParam ("number", number), new DbParam ("type", OperationType.Sale)));
		}

		/// <summary>The invoice issued for the operation of the type (of any type but a purchase for Any), with its lines; null when there is none.</summary>
		public static Invoice GetIssuedForOperation (long operationId, OperationType operationType)
		{
			return WithDetails (operationType == OperationType.Any ?
				table.GetFirst ("OperationID = @id AND OperationType <> @type", new DbParam ("id", operationId), new DbParam ("type", OperationType.Purchase)) :
				table.GetFirst ("OperationID = @id AND OperationType = @type", new DbParam ("id", operationId), new DbParam ("type", operationType)));
		}

		/// <summary>The invoice received with the purchase, with its lines; null when there is none.</summary>
		public static Invoice GetReceivedForOperation (long operationId)
		{
			return GetIssuedForOperation (operationId, OperationType.Purchase);
		}

		private static Invoice WithDetails (Invoice invoice)
		{
			invoice?.FillDetails (new [] { invoice });
			return invoice;
		}

		/// <summary>The number as invoices show it: ten digits, with leading zeros.</summary>
		public static string GetFormattedInvoiceNumber (long number)
		{
			return number.ToString ("D10");
		}

		/// <summary>Whether an issued invoice has the number <paramref name="number"/> (with or without its leading zeros).</summary>
		public static bool IsNumberUsed (string number)
		{
			long value;
			return long.TryParse (number, out value) &&
				table.GetFirst ("InvoiceNumber = @number AND OperationType = @type", new DbParam ("number", value), new DbParam ("type", OperationType.Sale)) != null;
		}

		/// <summary>The recipients the partner's invoices named, the partner's liable person first.</summary>
		public static List<string> GetRecipientSuggestions (long partnerId)
		{
			return GetSuggestions ("Recipient", partnerId, Partner.GetById (partnerId)?.LiablePerson);
		}

		public static List<string> GetEGNSuggestions (long partnerId)
		{
			return GetSuggestions ("RecipientEGN", partnerId, null);
		}

		/// <summary>Who issued the partner's invoices, the logged user first.</summary>
		public static List<string> GetProviderSuggestions (long partnerId)
		{
			return GetSuggestions ("Provider", partnerId, BusinessDomain.LoggedUser?.Name);
		}

		public static List<string> GetReasonSuggestions (long partnerId)
		{
			return GetSuggestions ("Reason", partnerId, null);
		}

		private static List<string> GetSuggestions (string column, long partnerId, string first)
		{
			var suggestions = new List<string> ();
			if (!string.IsNullOrWhiteSpace (first))
				suggestions.Add (first);
			foreach (string value in BusinessDomain.DataAccessProvider.ExecuteList<string> (
				$"SELECT DISTINCT {column} FROM invoices WHERE PartnerID = @partner AND {column} <> '' ORDER BY {column}", new DbParam ("partner", partnerId)))
				if (!suggestions.Contains (value))
					suggestions.Add (value);
			return suggestions;
		}

		/// <summary>Saves the invoice; an issued one whose number another invoice has is refused.</summary>
		public override void CommitChanges ()
		{
			if (OperationType == OperationType.Sale &&
				table.GetFirst ("InvoiceNumber = @number AND OperationType = @type AND ID <> @id",
					new DbParam ("number", Number), new DbParam ("type", OperationType), new DbParam ("id", Id)) != null)
				throw new InvoiceNumberInUseException (NumberString);

			table.Save (this);
		}
	}
}
