using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;

/// <summary>
/// The status of the operation in the row (new, ordered, partial), read from the operation's saved
/// lines when the row is drawn.
/// </summary>
internal sealed class CellTextLazyOperationStatus : CellText
{
	public CellTextLazyOperationStatus () : base (string.Empty)
	{
	}

	public override string ObjectToString (CellPosition position, object value)
	{
		if (!(value is Operation operation))
			return base.ObjectToString (position, value);

		int status = BusinessDomain.DataAccessProvider.ExecuteScalar<int> ("SELECT COALESCE(MIN(Status), 0) FROM operations WHERE Acct = @id AND OperType = @type",
			new DbParam ("id", operation.Id), new DbParam ("type", (int) operation.OperationType));
		return Translator.GetAllOperationStatuses ().FirstOrDefault (s => s.Key == status).Value;
	}
}
