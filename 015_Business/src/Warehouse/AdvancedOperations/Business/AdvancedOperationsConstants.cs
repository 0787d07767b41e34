namespace Warehouse.AdvancedOperations.Business
{
	/// <summary>Names the add-in's operation property keys are known by.</summary>
	public static class AdvancedOperationsConstants
	{
		/// <summary>What the key of a warranty property of an operation type holds (WarrantyPeriod, WarrantySerialNumber ...).</summary>
		public const string WarrantyProperty = "Warranty";
	}
}
