using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Documents
{
	/// <summary>
	/// A document kept in the invoices table for one or more operations: an invoice, or a credit or
	/// debit note that corrects one (DocumentType). It is issued (numbered one after another) for
	/// what the company sells, and received under the partner's number for what it buys; it holds
	/// the lines and totals of its operations.
	/// </summary>
	public abstract class InvoiceBase : Receipt
	{
		protected OperationType operationType;
		/// <summary>The operations the document was drawn up for, the one it is numbered after last.</summary>
		protected readonly List<Operation> allOperations = new List<Operation> ();
		/// <summary>Whether the lines of the operations are in the document.</summary>
		protected bool detailsLoaded;

		public long Id { get; set; } = -1;
		public DocumentType DocumentType { get; set; }
		public long Number { get; set; }
		/// <summary>The number of the operation the document is kept under.</summary>
		public long OperationNumber { get; set; }
		public OperationType OperationType { get => operationType; set => operationType = value; }
		public DateTime OperationDate { get; set; }
		/// <summary>The partner the document is for; null until it is given or taken from an operation.</summary>
		public long? PartnerId { get; set; }
		public DateTime TaxDate { get; set; }
		public long ReferenceNumber { get; set; }
		public DateTime ReferenceDate { get; set; }
		[FormMemberMapping ("InvoiceRecipient")]
		public string Recipient { get; set; } = string.Empty;
		/// <summary>The personal number (UCN) of the recipient.</summary>
		public string RecipientEGN { get; set; } = string.Empty;
		/// <summary>Who issued the invoice.</summary>
		[FormMemberMapping ("InvoiceProvider")]
		public string Provider { get; set; } = string.Empty;
		[FormMemberMapping ("InvoiceReason")]
		public string Reason { get; set; } = string.Empty;
		[FormMemberMapping ("InvoiceDescription")]
		public string Description { get; set; } = string.Empty;
		/// <summary>The name of the location the operation was made in.</summary>
		[FormMemberMapping ("InvoiceLocation")]
		public string PointOfSale { get; set; } = string.Empty;
		public int PaymentMethodId { get; set; }
		[FormMemberMapping ("InvoicePaymentMethod")]
		public string PaymentMethodString { get; set; } = string.Empty;

		/// <summary>The payment type the document is paid by.</summary>
		public long PaymentMethod
		{
			get => PaymentMethodId;
			set => PaymentMethodId = (int) value;
		}

		/// <summary>What the printout is asked for: the original, how many copies, and whether the page printed now is the original.</summary>
		public bool PrintOriginal { get; set; }
		public int PrintCopies { get; set; }
		/// <summary>Whether the printed document is the original or a copy; null for neither (its international form).</summary>
		public bool? IsOriginal { get; set; }
		/// <summary>Whether the document is printed in its international form too.</summary>
		public bool PrintInternational { get; set; }

		/// <summary>Whether this is the document's international form (GetInternational).</summary>
		public virtual bool IsInternational => false;

		/// <summary>The number with its leading zeros; set, its digits give the number (0 for none).</summary>
		[FormMemberMapping ("InvoiceNumber")]
		public string NumberString
		{
			get => Invoice.GetFormattedInvoiceNumber (Number);
			set => Number = long.TryParse (value, out long number) ? number : 0;
		}

		/// <summary>The number as the documents' lists show it, at the configured length.</summary>
		public string DocumentNumber => GetFormattedDocumentNumber (Number);

		public string ReferenceNumberString => ReferenceNumber > 0 ? GetFormattedDocumentNumber (ReferenceNumber) : string.Empty;

		[FormMemberMapping ("InvoiceDate")]
		public string DateString => BusinessDomain.GetFormattedDate (Date);

		[FormMemberMapping ("InvoiceTaxDate")]
		public string TaxDateString => TaxDate == DateTime.MinValue ? string.Empty : BusinessDomain.GetFormattedDate (TaxDate);

		/// <summary>"ORIGINAL" on the original's page, "COPY" on a copy's.</summary>
		[FormMemberMapping ("InvoiceOriginal")]
		public string OriginalText => IsOriginal == null ? string.Empty : IsOriginal.Value ? Translator.GetString ("ORIGINAL") : Translator.GetString ("COPY");

		/// <summary>The lines of the document's operations.</summary>
		public List<InvoiceDetail> Details { get; } = new List<InvoiceDetail> ();

		public IEnumerable<Operation> GetAllOperations ()
		{
			return allOperations;
		}

		/// <summary>
		/// Draws the document up for the operations: it is kept under the last of them (by number)
		/// and takes its partner unless one is given; an issued document with no number yet takes the
		/// next one of its kind.
		/// </summary>
		public virtual void LoadOperations (IEnumerable<Operation> operations, bool issuing)
		{
			allOperations.Clear ();
			allOperations.AddRange (operations.OrderBy (o => o.Id));
			if (allOperations.Count == 0)
				return;

			Operation last = allOperations.Last ();
			OperationNumber = last.Id;
			operationType = last.OperationType;
			OperationDate = last.Date;
			if (!PartnerId.HasValue)
				PartnerId = Partner.GetMainPartnerId (last.PartnerId);
			if (issuing && Number <= 0)
				Number = BusinessDomain.DataAccessProvider.ExecuteScalar<long> (
					"SELECT COALESCE(MAX(InvoiceNumber), 0) + 1 FROM invoices WHERE DocumentType = @kind", new DbParam ("kind", DocumentType));

			LoadOperationInfo (last, allOperations);
		}

		/// <summary>Takes the recipient, the issuer, the lines and the totals from the operations; the main one gives the partner (unless one is given) and the location.</summary>
		protected void LoadOperationInfo (Operation operation, IEnumerable<Operation> operations)
		{
			if (operation == null)
				return;

			List<Operation> all = operations.ToList ();
			if (!ReferenceEquals (all, allOperations)) {
				allOperations.Clear ();
				allOperations.AddRange (all);
			}
			PartnerId ??= Partner.GetMainPartnerId (operation.PartnerId);
			FillRecipient (PartnerId.Value, true);
			FillSupplier (operation.LocationId);
			PointOfSale = operation.Location ?? string.Empty;
			Details.Clear ();
			foreach (Operation op in all)
				Details.AddRange (op.DetailsBase.Select (d => new InvoiceDetail (d, op.GetUsePriceIn (), CurrencyId ?? 0, null, op.LocationId)));
			for (int i = 0; i < Details.Count; i++)
				Details [i].Number = i + 1;
			Total = all.Sum (o => o.Total);
			Vat = all.Sum (o => o.VAT);
			TotalPlusVat = Total + Vat;
			detailsLoaded = true;
		}

		/// <summary>Takes the document's information from its operations again.</summary>
		public virtual void RefreshOperationInformation ()
		{
			if (allOperations.Count > 0)
				LoadOperationInfo (allOperations.Last (), allOperations);
		}

		/// <summary>Fills the lines of each document whose lines are not in yet from the operation it is kept under.</summary>
		public void FillDetails (IEnumerable<InvoiceBase> documents)
		{
			foreach (InvoiceBase document in documents.Where (d => !d.detailsLoaded)) {
				Operation operation = document.GetOperation ();
				if (operation != null)
					document.LoadOperationInfo (operation, new [] { operation });
			}
		}

		/// <summary>
		/// Joins the lines of one item (and price, unless <paramref name="combinePrices"/>; and lot,
		/// unless <paramref name="combineLots"/>) into one line, at the average price of the joined ones.
		/// </summary>
		public void CombineSameItems (bool combinePrices, bool combineLots)
		{
			List<InvoiceDetail> combined = Details
				.GroupBy (d => (d.ItemId, d.ItemName, Price: combinePrices ? 0 : d.Price, d.Discount, Lot: combineLots ? null : d.Lot))
				.Select (g => {
					InvoiceDetail first = g.First ();
					if (g.Count () > 1) {
						first.Quantity = g.Sum (d => d.Quantity);
						first.Total = g.Sum (d => d.Total);
						first.Vat = g.Sum (d => d.Vat);
						first.Price = first.Quantity.IsZero () ? first.Price : first.Total / first.Quantity / ((100 - first.Discount) / 100);
					}
					return first;
				}).ToList ();
			Details.Clear ();
			Details.AddRange (combined);
			for (int i = 0; i < Details.Count; i++)
				Details [i].Number = i + 1;
		}

		/// <summary>The operation the document is kept under, with its lines.</summary>
		public virtual Operation GetOperation ()
		{
			return allOperations.LastOrDefault () ?? Operation.GetById (operationType, OperationNumber);
		}

		public TOperation GetOperation<TOperation, TDetail> () where TOperation : Operation<TDetail> where TDetail : OperationDetail
		{
			return allOperations.OfType<TOperation> ().LastOrDefault () ?? Operation.GetById (operationType, OperationNumber) as TOperation;
		}

		/// <summary>The document in its international form; here a copy, as a document has no other.</summary>
		public virtual InvoiceBase GetInternational ()
		{
			return (InvoiceBase) Clone ();
		}

		/// <summary>Gives another document this one's number, date, operation, partner and what it says.</summary>
		protected void CopyTo (InvoiceBase target)
		{
			target.Id = Id;
			target.DocumentType = DocumentType;
			target.Number = Number;
			target.Date = Date;
			target.OperationNumber = OperationNumber;
			target.operationType = operationType;
			target.OperationDate = OperationDate;
			target.PartnerId = PartnerId;
			target.TaxDate = TaxDate;
			target.ReferenceNumber = ReferenceNumber;
			target.ReferenceDate = ReferenceDate;
			target.Recipient = Recipient;
			target.RecipientEGN = RecipientEGN;
			target.Provider = Provider;
			target.Reason = Reason;
			target.Description = Description;
			target.PointOfSale = PointOfSale;
			target.PaymentMethodId = PaymentMethodId;
			target.PaymentMethodString = PaymentMethodString;
			target.CurrencyId = CurrencyId;
			target.CurrencyRate = CurrencyRate;
		}

		public abstract void CommitChanges ();

		/// <summary>Annuls the document: it is deleted.</summary>
		public virtual void Annul ()
		{
			DeleteDocumentById (Id);
		}

		/// <summary>The number at the configured length of documents' numbers, with leading zeros.</summary>
		public static string GetFormattedDocumentNumber (long number)
		{
			return number.ToString ("D" + BusinessDomain.AppConfiguration.DocumentNumberLength);
		}

		/// <summary>The highest number of the documents kept under the operation, or 0 when it has none.</summary>
		public static long GetLastDocumentNumber (long operationId, OperationType operationType)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long> (
				"SELECT COALESCE(MAX(InvoiceNumber), 0) FROM invoices WHERE OperationID = @operation AND OperationType = @type",
				new DbParam ("operation", operationId), new DbParam ("type", operationType));
		}

		/// <summary>The number of a document of the kind kept under the operation for the partner's main partner, or null when there is none.</summary>
		public static string GetDocumentNumberForOperation (long operationId, long partnerId, DocumentType documentType, OperationType operationType)
		{
			long? number = BusinessDomain.DataAccessProvider.ExecuteScalar<long?> (
				"SELECT MAX(InvoiceNumber) FROM invoices WHERE OperationID = @operation AND OperationType = @type AND DocumentType = @kind AND PartnerID = @partner",
				new DbParam ("operation", operationId), new DbParam ("type", operationType), new DbParam ("kind", documentType),
				new DbParam ("partner", Partner.GetMainPartnerId (partnerId)));
			return number.HasValue ? GetFormattedDocumentNumber (number.Value) : null;
		}

		/// <summary>The type of the operation the document a list row names is kept under: the row's own, else its document's; one that can't be read throws.</summary>
		public static OperationType GetOperationType (SourceItemId entity)
		{
			object value = entity.GetValue (DataField.OperationType);
			long? id = entity.GetLongValue (DataField.Id, DataField.Operation_Id);
			if (value == null && id.HasValue)
				value = BusinessDomain.DataAccessProvider.ExecuteScalar<int?> ("SELECT OperationType FROM invoices WHERE ID = @id", new DbParam ("id", id.Value));
			if (value == null || value == DBNull.Value)
				throw new ArgumentException ("The document names no operation type.", nameof (entity));
			return (OperationType) Convert.ToInt32 (value);
		}

		/// <summary>Whether the document was issued by the company: received ones are those of purchases and purchase returns.</summary>
		public static bool CheckIfDocumentIsIssued (SourceItemId entity, OperationType operationType)
		{
			return operationType != OperationType.Purchase && operationType != OperationType.PurchaseReturn;
		}

		/// <summary>The kinds of document, each with its name, for a filter to choose from.</summary>
		public static KeyValuePair<int, string> [] GetAllDocumentTypeFilters ()
		{
			return new [] {
				new KeyValuePair<int, string> ((int) DocumentType.Invoice, Translator.GetString ("Invoice")),
				new KeyValuePair<int, string> ((int) DocumentType.CreditNote, Translator.GetString ("Credit note")),
				new KeyValuePair<int, string> ((int) DocumentType.DebitNote, Translator.GetString ("Debit note"))
			};
		}

		/// <summary>Keeps the document under another operation's number, as when the operation is numbered anew.</summary>
		public static void SetOperationNumberForDocumentId (long documentId, long operationId)
		{
			BusinessDomain.DataAccessProvider.ExecuteNonQuery ("UPDATE invoices SET OperationID = @operation WHERE ID = @id",
				new DbParam ("operation", operationId), new DbParam ("id", documentId));
		}

		public static void DeleteDocumentById (long documentId)
		{
			BusinessDomain.DataAccessProvider.ExecuteNonQuery ("DELETE FROM invoices WHERE ID = @id", new DbParam ("id", documentId));
		}
	}

	/// <summary>A line of an invoice or note: a receipt line with its item and VAT.</summary>
	public class InvoiceDetail : ReceiptDetail
	{
		public InvoiceDetail ()
		{
		}

		public InvoiceDetail (OperationDetail detail, bool usePriceIn, long currencyId, string localization, long locationId)
			: base (detail, usePriceIn, currencyId, localization, locationId)
		{
			ItemId = detail.ItemId;
			Vat = Currency.Round (detail.Quantity * (usePriceIn ? detail.VATIn : detail.VATOut), usePriceIn ? PriceType.PurchaseTotal : PriceType.SaleTotal);
		}

		public long ItemId { get; set; }

		public Item Item => Item.Cache.GetById (ItemId);

		[FormMemberMapping ("detailVat")]
		public double Vat { get; set; }

		/// <summary>The rate of the item's VAT group.</summary>
		public double VatPercent => Item?.GetVATGroup ()?.VatValue ?? 0;

		public double TotalPlusVAT => Total + Vat;
	}
}
