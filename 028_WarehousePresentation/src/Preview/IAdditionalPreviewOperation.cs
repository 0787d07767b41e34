using Warehouse.Data;

namespace Warehouse.Presentation.Preview
{
	/// <summary>A preview of the operations of one type, which the add-in names.</summary>
	public interface IAdditionalPreviewOperation
	{
		OperationType OperationType { get; }
	}
}
