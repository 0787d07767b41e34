using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>No free document number could be reserved for operations of the type at the location.</summary>
	public class OperationNumberReservationException : Exception
	{
		public long Number { get; }
		public OperationType OperationType { get; }
		public long LocationId { get; }
		public OperationState State { get; }

		public OperationNumberReservationException (long number, OperationType operationType, long locationId, OperationState state)
			: base ($"No document number from {number} could be reserved for {operationType} at location {locationId}.")
		{
			Number = number;
			OperationType = operationType;
			LocationId = locationId;
			State = state;
		}
	}
}
