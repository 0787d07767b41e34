/*
 * Registers an operation page creator that maps a fixed operation type value to a new SalePage and
 * reports that pages created this way cannot be saved.
 */
using Mono.Addins;
using Warehouse.AdvancedOperations;
using Warehouse.Presentation;

[Extension("/Warehouse/AdvancedOperations/OperationPageCreator")]
class GeneralOperationPageCreator : IOperationPageCreator
{
	#region IOperationPageCreator Members

	public Warehouse.Data.OperationType OperationType
	{
		get { return unchecked((Warehouse.Data.OperationType)(-4)); }
	}

	public WbpOperationBase GetWorkPage()
	{
		return new SalePage();
	}

	public bool CanSave => false;

	#endregion
}
