using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Presentation;

/// <summary>
/// The write-off page: the goods a location writes off to a partner at their purchase prices,
/// new or opened by the number of a saved write-off (WriteOffChooser, its editor, a
/// transformation).
/// </summary>
internal sealed class BlankDocumentPage : WbpSale<WriteOff, WriteOffDetail>
{
	public BlankDocumentPage () : this (null)
	{
	}

	public BlankDocumentPage (long? id) : base (id)
	{
	}

	public override string PageTitle => GetOperationTitle (Translator.GetString ("Write-off"));

	protected override void InitializeForm (long? id)
	{
		ReInitializeForm (id);
	}

	protected override WriteOff GetById (long id) => WriteOff.GetById (id);
}
