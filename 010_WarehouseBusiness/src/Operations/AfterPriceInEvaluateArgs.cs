namespace Warehouse.Business.Operations
{
	/// <summary>A line's purchase price was evaluated anew (OperationDetail.AfterPriceInEvaluate): its operation and the original purchase price before.</summary>
	public class AfterPriceInEvaluateArgs : EventArgs
	{
		public AfterPriceInEvaluateArgs (Operation operation, double oldValue)
		{
			Operation = operation;
			OldValue = oldValue;
		}

		public Operation Operation { get; }
		public double OldValue { get; }
	}
}
