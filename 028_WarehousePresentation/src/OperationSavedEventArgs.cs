using System;
using Warehouse.Business.Operations;

namespace Warehouse.Presentation
{
	/// <summary>The operation an operation page has just saved.</summary>
	public class OperationSavedEventArgs : EventArgs
	{
		public Operation Operation { get; }

		/// <summary>The location the operation was saved at.</summary>
		public long LocationId => Operation.LocationId;

		public OperationSavedEventArgs (Operation operation)
		{
			Operation = operation;
		}
	}
}
