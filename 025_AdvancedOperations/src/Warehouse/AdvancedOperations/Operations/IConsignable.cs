/*
 * Exposes a settable remaining consigned quantity, stored as a double.
 */
namespace Warehouse.AdvancedOperations.Operations
{
    public interface IConsignable
	{
		double RemainingConsignedQuantity { get; set; }
	}
}
