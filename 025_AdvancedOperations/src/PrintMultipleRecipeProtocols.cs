using Warehouse.Business;
using Warehouse.Business.Documents;

/// <summary>Prints the protocols of several recipes at once.</summary>
sealed class PrintMultipleRecipeProtocols : PrintMultipleProductionProtocols
{
	public PrintMultipleRecipeProtocols (params Document [] documents)
		: base (documents)
	{
	}

	protected override void SetDialogTitle ()
	{
		DialogControl.Title = Translator.GetString ("Print Recipe Protocols");
	}

	protected override string GetErrorWhileGeneratingMessage () => Translator.GetString ("An error occurred while generating the recipe protocols:");
}
