using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>The kinds of operation that changed outside this program (written by the sync), for the pages that show them.</summary>
	public class OperationExternalChangeEventArgs : EventArgs
	{
		public OperationExternalChangeEventArgs (HashSet<OperationType> changedOperationTypes)
		{
			ChangedOperationTypes = changedOperationTypes;
		}

		public HashSet<OperationType> ChangedOperationTypes { get; }
	}
}
