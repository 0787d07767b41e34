namespace Warehouse.Business.Operations
{
	/// <summary>Asks the handlers of a line's event (OperationDetail's static events) whether to go on: they cancel it, or give the answer asked for.</summary>
	public class OperationDetailArgs : EventArgs
	{
		public OperationDetailArgs (Operation operation = null)
		{
			Operation = operation;
		}

		/// <summary>The operation the line is in, or null.</summary>
		public Operation Operation { get; }
		public bool Cancelled { get; set; }
		/// <summary>The answer of a handler; null when none gave one.</summary>
		public bool? Result { get; set; }
	}
}
