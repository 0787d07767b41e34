/*
 * Produces the receipt for a currency exchange transaction in two forms. ReceiptXmlBuilder writes
 * one transaction as an indented XML document rooted at EFDI, holding header, customer and
 * per-currency fields. It also maps the party's free-text source or purpose to a short code.
 * TanzaniaReceiptReport is the printable form, in which each property marked with
 * FormMemberMapping supplies one named field to the form template, and most of these fields are
 * set by the caller. Its company-receipt flag picks between buying-statement and refund wording,
 * titles and report names, and its duplicate flag adds a mark.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Globalization;
using System.IO;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Hardware.Obrarix.Receipts;
using Warehouse.Hardware.Obrarix.Tanzania;
using Warehouse.Server;

static class ReceiptXmlBuilder
{
    /// <summary>
    /// Serializza la ricevuta fiscale di cambio valuta in XML.
    /// </summary>
	public static string WriteReceiptXml(DateTime now, long dailyReceiptId, ForexTransaction transaction, string tin, string certificateSerial, long receiptNumber, string documentNumber)
    {
        // The transaction and its party must not be null; only the string values read from them
        // fall back to empty text.
        StringBuilder sb = new StringBuilder();
        // The Encoding setting does not reach the output: with a TextWriter target, the
        // declaration takes its encoding from Utf8StringWriter.
        var settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8, OmitXmlDeclaration = false };

        using (XmlWriter writer = XmlWriter.Create(new Utf8StringWriter(sb), settings))
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("EFDI");

            // 1. Sezione Intestazione
            writer.WriteStartElement("Header");
            writer.WriteElementString("TIN", tin ?? string.Empty);
            writer.WriteElementString("CertificateSerial", certificateSerial ?? string.Empty);
            
            // Any transaction type other than Buying is written as a sell receipt.
            string invoiceType = (transaction.GetTransactionType() == Warehouse.Server.TZBureauDeChange.ForexTransactionType.Buying) 
                                 ? "ReceiptCustomerBuy" : "ReceiptCustomerSell";
            writer.WriteElementString("InvoiceType", invoiceType);

            writer.WriteElementString("DailyReceiptId", dailyReceiptId.ToString());
            writer.WriteElementString("ReceiptNumber", receiptNumber.ToString());
            writer.WriteElementString("DocumentNumber", documentNumber ?? string.Empty);

            // The date is eight digits with no separators; the time is 24-hour hours, minutes and
            // seconds.
            writer.WriteElementString("TransactionDate", now.ToString("yyyyMMdd"));
            writer.WriteElementString("Time", now.ToString("HH:mm:ss"));

            // Informazioni del Cliente
            writer.WriteElementString("CustomerName", transaction.GetParty().GetReference() ?? string.Empty);
            // The name comes from the party's reference and the id from its beneficiary field; the
            // id type label and description come from ForexFileParser, keyed on the document type.
            writer.WriteElementString("CustomerId", transaction.GetParty().GetBeneficiary() ?? string.Empty);
            writer.WriteElementString("CustomerIdType", ForexFileParser.GetDocumentTypeLabel(transaction.GetParty().GetDocumentType()));
            writer.WriteElementString(StringResolver.Lookup(-1335689724), ForexFileParser.GetDocumentDescription(transaction.GetParty().GetDocumentType(), transaction.GetParty().GetSwiftCode()));

            // Buying writes source-of-funds fields and selling writes purpose-of-sale fields; both
            // read the bank address text, once turned into a code and once as written.
            if (transaction.GetTransactionType() == Warehouse.Server.TZBureauDeChange.ForexTransactionType.Buying)
            {
                string sourceOfFundsCode = ConvertSourceOfFunds(transaction.GetParty().GetBankAddress());
                writer.WriteElementString("SourceOfFundsType", sourceOfFundsCode);
                writer.WriteElementString("SourceOfFundsDesc", transaction.GetParty().GetBankAddress() ?? string.Empty);
            }
            else
            {
                string purposeCode = ConvertPurposeOfSale(transaction.GetParty().GetBankAddress());
                writer.WriteElementString("PurposeOfSaleType", purposeCode);
                writer.WriteElementString("PurposeOfSaleDesc", transaction.GetParty().GetBankAddress() ?? string.Empty);
            }

            // Fallback al tipo di pagamento se il Paese non è specificato
            string customerCountry = !string.IsNullOrEmpty(transaction.GetParty().GetBankName()) && transaction.GetParty().GetBankName() != "-" 
                                     ? transaction.GetParty().GetBankName() 
                                     : ForexFileParser.GetPaymentTypeText(transaction.GetParty().GetPaymentType());
            // The bank name is the country unless it is empty or "-"; for example, "-" falls back
            // to the payment type text.
            writer.WriteElementString("CustomerCountry", customerCountry);

            // 2. Sezione Dettaglio per ogni Valuta
            writer.WriteStartElement("Items");
            
            // One Currency element is written per leg, in the order GetLegs returns them.
            foreach (CurrencyLeg leg in transaction.GetLegs())
            {
                writer.WriteStartElement("Currency");
                writer.WriteElementString("CurrencyCode", leg.GetCurrency());
                // F2 with the invariant culture always gives a dot, two decimals and no grouping:
                // 1234.5 becomes "1234.50". The rate is rounded the same way, so 2512.3456 becomes
                // "2512.35".
                writer.WriteElementString("AmountForeign", leg.GetAmount().ToString("F2", CultureInfo.InvariantCulture));
                writer.WriteElementString("ExchangeRate", leg.GetRate().ToString("F2", CultureInfo.InvariantCulture));
                writer.WriteElementString("AmountLocal", leg.GetBaseValue().ToString("F2", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            
            // These three calls close Items, Header and EFDI in that order, so Items sits inside
            // Header.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        // The using block has flushed and closed the writer, so the builder now holds the whole
        // document.
        return sb.ToString();
    }

    private static string ConvertSourceOfFunds(string source)
    {
        // Null or empty text maps to "Other".
        if (string.IsNullOrEmpty(source))
            return "Other";

        string upper = source.ToUpperInvariant();
        // Contains is an ordinal, case-sensitive test against the upper-cased text. The first
        // matching pair wins, and no match falls through to "Other".
        if (upper.Contains(StringResolver.Lookup(-1335689395)) || upper.Contains(StringResolver.Lookup(-1335689346)))
            return StringResolver.Lookup(-1335689346);
        if (upper.Contains(StringResolver.Lookup(-1335689372)) || upper.Contains(StringResolver.Lookup(-1335689366)))
            return StringResolver.Lookup(-1335689372);

        return "Other";
    }

    private static string ConvertPurposeOfSale(string purpose)
    {
        if (string.IsNullOrEmpty(purpose))
            return "Other";

        string upper = purpose.ToUpperInvariant();
        // This uses the same scheme with a single pair of keys; anything else is "Other".
        if (upper.Contains(StringResolver.Lookup(-1335689441)) || upper.Contains(StringResolver.Lookup(-1335689472)))
            return StringResolver.Lookup(-1335689472);

        return "Other";
    }

    /// <summary>
    /// String writer that reports UTF-8, so the XML declaration names UTF-8.
    /// </summary>
    private sealed class Utf8StringWriter : StringWriter
    {
        public Utf8StringWriter(StringBuilder sb)
            : base(sb, CultureInfo.InvariantCulture)
        {
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default, and XmlWriter would copy that into the
        /// declaration.
        /// </summary>
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}

sealed class TanzaniaReceiptReport : TanzaniaReportBase
{
	#region Fields
	/// <summary>
	/// True selects buying-statement wording and false selects refund wording. The flag drives
	/// Title, the customer labels, SourceOrPurposeLabel and Name.
	/// </summary>
	bool companyReceipt;
	/// <summary>
	/// When set, Duplicate returns a fixed mark instead of empty text.
	/// </summary>
	bool duplicate;
	string bureauLicenseNumber;
	string customerName;
	string customerId;
	string customerIdType;
	string customerCountry;
	long receiptNumber;
	long zReportId;
	long dailyReceiptId;
	string documentNumber;
	double total;
	string source;
	string instrument;
	string receiptVerificationCode;
	string receiptVerificationQRCode;
	/// <summary>
	/// Starts as an empty list; the Items setter accepts any list, null included.
	/// </summary>
	List<FormCurrencyLine> items = new List<FormCurrencyLine>();
	#endregion
	#region Constructors
	/// <summary>
	/// Passes no registration to the base report.
	/// </summary>
	public TanzaniaReceiptReport()
		: base(null)
	{
	}
	public TanzaniaReceiptReport(RegistrationResponse registration)
		: base(registration)
	{}
	#endregion
	#region Methods

	#region Public
	public bool IsCompanyReceipt()
	{
		return this.companyReceipt;
	}
	public void SetCompanyReceipt(bool value)
	{
		this.companyReceipt = value;
	}
	public bool IsDuplicateFlag()
	{
		return this.duplicate;
	}
	public void SetDuplicateFlag(bool value)
	{
		this.duplicate = value;
	}
	#endregion
	#endregion
	#region FormMembers

	#region Generic
	[FormMemberMapping("BureauLicenseNumber")]
	public string BureauLicenseNumber
	{
		get { return this.bureauLicenseNumber; }
		set { this.bureauLicenseNumber = value; }
	}
	[FormMemberMapping("Duplicate")]
	public string Duplicate
	{
		get
		{
			if(!this.IsDuplicateFlag())
				return string.Empty;

            return "DUPLIKETI";
		}
	}
	[FormMemberMapping("Title")]
	public string Title
	{
		get
		{
			if (!this.IsCompanyReceipt())
				return "S T A T E M E N T   O F   R E F U N D";

			return "B U Y I N G   F O R E X   S T A T E M E N T";
		}
	}
	/// <summary>
	/// Shared prefix for the three customer labels; for example, a company receipt gives "TAARIFA
	/// YA MTEJA NAME" for CustomerNameLabel.
	/// </summary>
	string GetCustomerStatementTitle()
	{
		if (!this.IsCompanyReceipt())
			return "TAARIFA YA MTEJA ALIYERUDISHIWA PESA";

		return "TAARIFA YA MTEJA";
	}
	[FormMemberMapping("CustomerNameLabel")]
	public string CustomerNameLabel
	{
		get { return this.GetCustomerStatementTitle() + " NAME"; }
	}
	[FormMemberMapping("CustomerIdLabel")]
	public string CustomerIdLabel
	{
		get { return this.GetCustomerStatementTitle() + " ID"; }
	}
	[FormMemberMapping("CustomerIdTypeLabel")]
	public string CustomerIdTypeLabel
	{
		get { return this.GetCustomerStatementTitle() + " ID TYPE"; }
	}
	[FormMemberMapping("CompanyName")]
	public string CompanyName
	{
		// CompanyName, CompanyAddress and SerialNumber pass through Company, Address and Serial
		// from the base report.
		get { return this.Company; }
	}
	[FormMemberMapping("CompanyAddress")]
	public string CompanyAddress
	{
		get { return this.Address; }
	}
	[FormMemberMapping("SerialNumber")]
	public string SerialNumber
	{
		get { return this.Serial; }
	}
	[FormMemberMapping("CustomerName")]
	public string CustomerName
	{
		get { return this.customerName; }
		set { this.customerName = value; }
	}
	[FormMemberMapping("CustomerId")]
	public string CustomerId
	{
		get { return this.customerId; }
		set { this.customerId = value; }
	}
	[FormMemberMapping("CustomerIdType")]
	public string CustomerIdType
	{
		get { return this.customerIdType; }
		set { this.customerIdType = value; }
	}
	[FormMemberMapping("CustomerCountry")]
	public string CustomerCountry
	{
		get { return this.customerCountry; }
		set { this.customerCountry = value; }
	}
	[FormMemberMapping("ReceiptNumber")]
	public long ReceiptNumber
	{
		get { return this.receiptNumber; }
		set { this.receiptNumber = value; }
	}
	[FormMemberMapping("ZReportId")]
	public long ZReportId
	{
		get { return this.zReportId; }
		set { this.zReportId = value; }
	}
	[FormMemberMapping("DailyReceiptId")]
	public long DailyReceiptId
	{
		get { return this.dailyReceiptId; }
		set { this.dailyReceiptId = value; }
	}
	[FormMemberMapping("DocumentNumber")]
	public string DocumentNumber
	{
		get { return this.documentNumber; }
		set { this.documentNumber = value; }
	}
	[FormMemberMapping("Items")]
	public List<FormCurrencyLine> Items
	{
		get { return this.items; }
		set { this.items = value; }
	}
	[FormMemberMapping("Total")]
	public double Total
	{
		get { return this.total; }
		set { this.total = value; }
	}
	[FormMemberMapping("TotalValue")]
	public string TotalValue
	{
		// Formats with the current culture, unlike the invariant amounts in the XML: 1500 gives
		// "1500.00" or "1500,00" depending on the culture.
		get { return this.Total.ToString("F2"); }
	}
	[FormMemberMapping("Source")]
	public string Source
	{
		get { return this.source; }
		set { this.source = value; }
	}
	[FormMemberMapping("SourceOrPurposeLabel")]
	public string SourceOrPurposeLabel
	{
		get
		{
			if (!this.IsCompanyReceipt())
				return "Sababu ya Kurudishiwa Pesa:";

			return "Chanzo cha Fedha:";
		}
	}
	[FormMemberMapping("Instrument")]
	public string Instrument
	{
		get { return this.instrument; }
		set { this.instrument = value; }
	}
	[FormMemberMapping("IsSigned")]
	public bool IsSigned
	{
		// A receipt counts as signed once a non-empty verification code is set; the QR code is not
		// checked.
		get { return !string.IsNullOrEmpty(this.ReceiptVerificationCode); }
	}
	[FormMemberMapping("ReceiptVerificationLabel")]
	public string ReceiptVerificationLabel
	{
		get
		{
			// Unsigned receipts get null, not empty text, for this label.
			if (!this.IsSigned)
				return null;

			return "RECEIPT VERIFICATION CODE";
		}
	}
	[FormMemberMapping("ReceiptVerificationCode")]
	public string ReceiptVerificationCode
	{
		get { return this.receiptVerificationCode; }
		set { this.receiptVerificationCode = value; }
	}
	[FormMemberMapping("ReceiptVerificationQRCode")]
	public string ReceiptVerificationQRCode
	{
		get { return this.receiptVerificationQRCode; }
		set { this.receiptVerificationQRCode = value; }
	}
	#endregion
	#endregion
	#region IReport
	public override string Name
	{
		get
		{
			if (!this.IsCompanyReceipt())
				return "TZBDCRefund";

			// The name also prefixes DefaultFileFormat.
			return "TZBDC";
		}
	}
	public override string DefaultFileFormat
	{
		// Keeps a literal {0} placeholder, giving for example "TZBDCRefund/{0}" for a refund
		// receipt.
		get { return this.Name + "/" + "{0}"; }
	}
	public override string FormName
	{
		// Both receipt kinds use the same form template; only the mapped values differ.
		get { return "Reports/Tanzania/TZBureauDeChange.xml"; }
	}
	#endregion
	#region ICloneable
	/// <inheritdoc />
	public override object Clone()
	{
		// Shallow copy: the clone shares the Items list with the original, so lines added through
		// one show in both until Items is replaced.
		return this.MemberwiseClone();
	}
	#endregion
}
