/// <summary>The id of the exporter that sends an issued invoice to RS.GE as a waybill.</summary>
sealed partial class InvoiceExportExchange
{
	private const string invoiceExchangeId = "RS.GE waybill";
}
