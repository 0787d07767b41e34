using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// An operation related to another by a transformation, as a list of related documents shows it:
	/// its kind, number and date and whether it is a source or a child of the other one.
	/// </summary>
	public class OperationWrapper
	{
		private Operation operation;
		private bool operationLoaded;

		public long Id { get; set; }
		public OperationType OperationType { get; set; }
		public DateTime Date { get; set; }
		public TransformationDirection TransformationDirection { get; set; }

		/// <summary>The direction under the name the related documents chooser's column reads.</summary>
		public TransformationDirection RelationDirection => TransformationDirection;

		/// <summary>The operation itself, read once; null when it is no longer there.</summary>
		public Operation GetOperation ()
		{
			if (!operationLoaded) {
				operation = Operation.GetById (OperationType, Id);
				operationLoaded = true;
			}
			return operation;
		}

		/// <summary>The operation as the entity actions know it: its type and number.</summary>
		public SourceItemId GetSourceItemId ()
		{
			return new SourceItemId (DbTable.Operation) {
				{ DataField.OperationType, OperationType },
				{ DataField.OperationNumber, Id }
			};
		}
	}
}
