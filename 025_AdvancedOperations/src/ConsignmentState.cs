using Warehouse.Business.Operations;

/// <summary>The states of a consignment as its pages name them.</summary>
static class ConsignmentState
{
	/// <summary>A consignment that may not be changed any more: its pages only show it.</summary>
	public const OperationState Closed = OperationState.Blocked;
}
