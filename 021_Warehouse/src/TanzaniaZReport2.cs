using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Hardware.Obrarix.Receipts;
using Warehouse.Hardware.Obrarix.Tanzania;
using System.Collections.Generic;


/// <summary>
/// Represents a daily fiscal report of a Tanzania mandated fiscal printer.
/// </summary>
internal sealed class TanzaniaZReport2 : TanzaniaReportBase
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TanzaniaZReport2" /> class.
	/// </summary>
	public TanzaniaZReport2()
		: this(null)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="TanzaniaZReport2" /> class.
	/// </summary>
	/// <param name="response">The response.</param>
	public TanzaniaZReport2(RegistrationResponse response)
		: base(response)
	{
	}

	/// <summary>
	/// Gets or sets the timestamp for the first fiscal document in the daily report.
	/// </summary>
	[FormMemberMapping("FromDate", FormMemberType.Text)]
	public string FromDate
	{
		// The value is kept as received text; nothing here parses or validates it, so the template
		// shows exactly what was stored.
		get { return fromDate; }
		set { fromDate = value; }
	}

	private string fromDate;

	/// <summary>
	/// Gets or sets the timestamp for the last fiscal document in the daily report.
	/// </summary>
	[FormMemberMapping("ToDate", FormMemberType.Text)]
	public string ToDate
	{
		get { return toDate; }
		set { toDate = value; }
	}

	private string toDate;

	/// <summary>
	/// Gets or sets the total amount of the sold goods including tax.
	/// </summary>
	[FormMemberMapping("DailyTotalAmount", FormMemberType.Text)]
	public string DailyTotalAmount
	{
		get { return dailyTotalAmount; }
		set { dailyTotalAmount = value; }
	}

	private string dailyTotalAmount;

	/// <summary>
	/// Gets or sets the total discounts.
	/// </summary>
	[FormMemberMapping("Discounts", FormMemberType.Text)]
	public string Discounts
	{
		get { return discounts; }
		set { discounts = value; }
	}

	private string discounts;

	/// <summary>
	/// Gets or sets the sequential number of fiscal ticket.
	/// </summary>
	[FormMemberMapping("TicketsFiscal", FormMemberType.Text)]
	public string TicketsFiscal
	{
		get { return ticketsFiscal; }
		set { ticketsFiscal = value; }
	}

	private string ticketsFiscal;

	/// <summary>
	/// Gets or sets the tax details.
	/// </summary>
	[FormMemberMapping("TaxDetails", FormMemberType.Text)]
	public List<TanzaniaZReportTaxDetail> TaxDetails
	{
		get { return taxDetails; }
		set { taxDetails = value; }
	}

	/// <summary>
	/// Starts as an empty list so the template can enumerate tax details even when the response
	/// sets none.
	/// </summary>
	private List<TanzaniaZReportTaxDetail> taxDetails = new List<TanzaniaZReportTaxDetail>();

	/// <summary>
	/// Gets or sets the tax total turnover.
	/// </summary>
	[FormMemberMapping("TaxTotalTurnover", FormMemberType.Text)]
	public string TaxTotalTurnover
	{
		get { return taxTotalTurnover; }
		set { taxTotalTurnover = value; }
	}

	private string taxTotalTurnover;

	/// <summary>
	/// Gets or sets the total amount of the sales without tax.
	/// </summary>
	[FormMemberMapping("TaxTotalNet", FormMemberType.Text)]
	public string TaxTotalNet
	{
		get { return taxTotalNet; }
		set { taxTotalNet = value; }
	}

	private string taxTotalNet;

	/// <summary>
	/// Gets or sets the total tax amount.
	/// </summary>
	[FormMemberMapping("TaxTotalVat", FormMemberType.Text)]
	public string TaxTotalVat
	{
		get { return taxTotalVat; }
		set { taxTotalVat = value; }
	}

	private string taxTotalVat;

	/// <summary>
	/// Gets or sets the total amount of exempted tax.
	/// </summary>
	[FormMemberMapping("TaxTotalExemptTurnover", FormMemberType.Text)]
	public string TaxTotalExemptTurnover
	{
		get { return taxTotalExemptTurnover; }
		set { taxTotalExemptTurnover = value; }
	}

	private string taxTotalExemptTurnover;

	/// <summary>
	/// Gets or sets the payment details.
	/// </summary>
	[FormMemberMapping("PaymentDetails", FormMemberType.Text)]
	public List<TanzaniaReportPaymentDetail> PaymentDetails
	{
		get { return paymentDetails; }
		set { paymentDetails = value; }
	}

	/// <summary>
	/// Starts as an empty list for the same reason as the tax details, so an empty payment section
	/// still renders.
	/// </summary>
	private List<TanzaniaReportPaymentDetail> paymentDetails = new List<TanzaniaReportPaymentDetail>();

	/// <summary>
	/// Gets or sets date and time of the first receipt.
	/// </summary>
	[FormMemberMapping("FirstReceiptDateTime", FormMemberType.Text)]
	public string FirstReceiptDateTime
	{
		get { return firstReceiptDateTime; }
		set { firstReceiptDateTime = value; }
	}

	private string firstReceiptDateTime;

	/// <summary>
	/// Gets or sets date and time of the last receipt.
	/// </summary>
	[FormMemberMapping("LastReceiptDateTime", FormMemberType.Text)]
	public string LastReceiptDateTime
	{
		get { return lastReceiptDateTime; }
		set { lastReceiptDateTime = value; }
	}

	private string lastReceiptDateTime;

	/// <summary>
	/// Name of the report.
	/// </summary>
	public override string Name
	{
		// The displayed name is translated on every read, so it follows the current UI language.
		get { return Translator.GetString("Window of closing day"); }
	}

	/// <summary>
	/// Name of the default report file.
	/// </summary>
	public override string DefaultFileFormat
	{
		// The default file name is derived from the translated name, e.g. the report name followed
		// by ".html".
		get { return Name + ".html"; }
	}

	/// <summary>
	/// Name of the form in the template.
	/// </summary>
	public override string FormName
	{
		// Must match the form name used in the report template, or the mapped members are not
		// bound.
		get { return "ClosingDayForm"; }
	}

	/// <summary>
	/// Clones this instance.
	/// </summary>
	/// <returns></returns>
	public override object Clone()
	{
		// The clone is shallow: both copies share the same TaxDetails and PaymentDetails list
		// instances.
		return MemberwiseClone();
	}
}
