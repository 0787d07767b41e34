/*
 * Location info with empty names and a status that always reads 4. Any value set is ignored.
 */
using Warehouse.Business.Entities;

internal class NullLocationInfo : OperationPageBase
{

	public NullLocationInfo()
	{ }

	public override string LocationName => string.Empty;

	public override string LocationTypeName => string.Empty;

	public override int LocationStatus
	{
		get => 4;
		set
		{ }
	}

}
