using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Documents
{
	/// <summary>
	/// A printed document of an operation: its number and date, who receives it and who issues it,
	/// its lines and totals. The kinds of document name their title and form and fill it from their
	/// operation; a localizable one can be printed again in another currency and language.
	/// </summary>
	public abstract class Receipt : Document
	{
		[FormMemberMapping ("receiptTitle")]
		public virtual string ReceiptTitle => Name;

		[FormMemberMapping ("receiptSubTitle")]
		public virtual string ReceiptSubTitle => string.Empty;

		/// <summary>The prices the document shows: sale prices, or the purchase prices of stock that leaves without a sale.</summary>
		public virtual PriceType TotalsPriceType => PriceType.SaleTotal;

		/// <summary>The short name of the kind of document, as a file name of it starts.</summary>
		protected virtual string ShortDocumentName => FormName;

		public virtual bool IsLocalizeable => false;

		[FormMemberMapping ("receiptNumber")]
		public string ReceiptNumber { get; set; }
		[FormMemberMapping ("receiptDate")]
		public string ReceiptDate { get; set; }
		[FormMemberMapping ("note")]
		public string Note { get; set; }
		[FormMemberMapping ("recipientName")]
		public string RecipientName { get; set; }
		/// <summary>The recipient's liable person, city and company number, as accounting exports write them.</summary>
		public string RecipientLiablePerson { get; set; }
		public string RecipientCity { get; set; }
		public string RecipientNumber { get; set; }
		[FormMemberMapping ("recipientAddress")]
		public string RecipientAddress { get; set; }
		[FormMemberMapping ("recipientTaxNumber")]
		public string RecipientTaxNumber { get; set; }
		[FormMemberMapping ("recipientBank")]
		public string RecipientBank { get; set; }
		[FormMemberMapping ("recipientBankAccount")]
		public string RecipientBankAccount { get; set; }
		[FormMemberMapping ("supplierName")]
		public string SupplierName { get; set; }
		[FormMemberMapping ("supplierAddress")]
		public string SupplierAddress { get; set; }
		[FormMemberMapping ("supplierTaxNumber")]
		public string SupplierTaxNumber { get; set; }
		/// <summary>The supplier's company number and city, as e-invoices write them; its bank is kept by no company record here, so nothing fills it.</summary>
		public string SupplierNumber { get; set; }
		public string SupplierCity { get; set; }
		public string SupplierBankName { get; set; }
		public string SupplierBankAccount { get; set; }
		[FormMemberMapping ("location")]
		public string Location { get; set; }
		[FormMemberMapping ("total")]
		public double Total { get; set; }
		[FormMemberMapping ("vat")]
		public double Vat { get; set; }
		[FormMemberMapping ("totalPlusVat")]
		public double TotalPlusVat { get; set; }
		[FormMemberMapping ("details")]
		public List<ReceiptDetail> ReceiptDetails { get; } = new List<ReceiptDetail> ();

		public override string FileName => FormName + ".xml";

		public override string DefaultFileFormat => ShortDocumentName + " {0}";

		/// <summary>Prints the document again in the currency at the rate, and in the language given (null: the operation's own).</summary>
		public void SetLocalization (long currencyId, double currencyRate, string localization = null)
		{
			Localization = localization;
			SetLocalizationInternal (currencyId, currencyRate, localization);
		}

		protected virtual void SetLocalizationInternal (long currencyId, double currencyRate, string localization)
		{
			CurrencyId = currencyId;
			CurrencyRate = currencyRate;
		}

		/// <summary>Takes the operation's number, date and note.</summary>
		protected void FillGeneralProperties (Operation operation)
		{
			ReceiptNumber = operation.GetFormattedOperationNumber ();
			ReceiptDate = BusinessDomain.GetFormattedDate (operation.Date);
			Note = operation.Note;
		}

		/// <summary>Takes the partner who receives the document; with <paramref name="withBankDetails"/> its bank and account too, for payment by transfer.</summary>
		protected void FillRecipient (long partnerId, bool withBankDetails = false)
		{
			Partner partner = Partner.Cache.GetById (partnerId);
			RecipientName = partner?.Name;
			RecipientAddress = partner?.Address;
			RecipientTaxNumber = partner?.TaxNumber;
			RecipientLiablePerson = partner?.LiablePerson;
			RecipientCity = partner?.City;
			RecipientNumber = partner?.Bulstat;
			if (withBankDetails) {
				RecipientBank = partner?.BankName;
				RecipientBankAccount = partner?.BankAccount;
			}
		}

		/// <summary>Takes the company that issues the document, and the location it is issued at.</summary>
		protected void FillSupplier (long locationId)
		{
			CompanyRecord company = CompanyRecord.Default;
			SupplierName = company?.Name;
			SupplierAddress = company?.Address;
			SupplierTaxNumber = company?.TaxNumber;
			SupplierNumber = company?.Bulstat;
			SupplierCity = company?.City;
			Location = Entities.Location.Cache.GetById (locationId)?.Name;
		}

		/// <summary>Takes the operation's totals: its total includes VAT when the prices do, else VAT is added to it.</summary>
		protected void FillTotals (Operation operation)
		{
			double vat = operation.VAT;
			Total = BusinessDomain.AppConfiguration.VATIncluded ? operation.Total - vat : operation.Total;
			Vat = vat;
			TotalPlusVat = Total + vat;
		}

		protected void LoadReceiptDetails (IEnumerable<ReceiptDetail> details)
		{
			ReceiptDetails.Clear ();
			ReceiptDetails.AddRange (details);
			for (int i = 0; i < ReceiptDetails.Count; i++)
				ReceiptDetails [i].Number = i + 1;
		}

		public override object Clone ()
		{
			return MemberwiseClone ();
		}
	}

	/// <summary>A printed document whose lines are of a kind of their own.</summary>
	public abstract class Receipt<TDetail> : Receipt where TDetail : ReceiptDetail
	{
	}
}
