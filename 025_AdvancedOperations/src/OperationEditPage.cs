using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Presentation;

/// <summary>
/// The waste page: the goods of a location that were wasted, new or opened by the number of a
/// saved waste (WasteChoiceDialog, its editor, a transformation).
/// </summary>
internal sealed class OperationEditPage : WbpSale<Waste, WasteDetail>
{
	public OperationEditPage () : this (null)
	{
	}

	public OperationEditPage (long? id) : base (id)
	{
	}

	public override string PageTitle => GetOperationTitle (Translator.GetString ("Waste"));

	protected override void InitializeForm (long? id)
	{
		PartnerVisible = false;
		ReInitializeForm (id);
	}

	protected override Waste GetById (long id) => Waste.GetById (id);
}
