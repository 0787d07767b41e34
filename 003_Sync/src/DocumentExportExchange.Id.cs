/// <summary>The id of the exporter that shares documents by e-mail through the cloud.</summary>
sealed partial class DocumentExportExchange
{
	private const string postingExchangeId = "Cloud sharing";
}
