/// <summary>The id of the exporter that shares documents by e-mail through the cloud (the half of
/// DocumentExportExchange that holds it was not in the first commit).</summary>
sealed partial class DocumentExportExchange
{
	private const string postingExchangeId = "Cloud sharing";
}
