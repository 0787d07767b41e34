/// <summary>The id of the exporter that sends an issued invoice to RS.GE as a waybill (the half of
/// InvoiceExportExchange that holds it was not in the first commit).</summary>
sealed partial class InvoiceExportExchange
{
	private const string invoiceExchangeId = "RS.GE waybill";
}
