using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Presentation;

/// <summary>
/// The consignment page: the goods a location hands to a partner to sell on its behalf, new or
/// opened by the number of a saved consignment (ConsignmentChooser, its editor), read-only once
/// it is invoiced.
/// </summary>
internal sealed class ConsignmentPage : WbpSale<Consignment, ConsignmentDetail>
{
	public ConsignmentPage () : this (null)
	{
	}

	public ConsignmentPage (long? id) : base (id)
	{
	}

	public override string PageTitle => GetOperationTitle (Translator.GetString ("Consignment"));

	protected override void InitializeForm (long? id)
	{
		ReInitializeForm (id);
	}

	protected override Consignment GetById (long id) => Consignment.GetById (id);
}
