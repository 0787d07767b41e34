using Warehouse.Business;
using Warehouse.Business.Documents;

/// <summary>Prints the protocols of several stock takings at once.</summary>
sealed class PrintMultipleStockTakingProtocols : PrintMultipleProductionProtocols
{
	public PrintMultipleStockTakingProtocols (params Document [] documents)
		: base (documents)
	{
	}

	protected override void SetDialogTitle ()
	{
		DialogControl.Title = Translator.GetString ("Print Stock-taking Protocols");
	}

	protected override string GetErrorWhileGeneratingMessage () => Translator.GetString ("An error occurred while generating the stock-taking protocols:");
}
