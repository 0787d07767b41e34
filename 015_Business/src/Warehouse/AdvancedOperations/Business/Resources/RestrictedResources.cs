namespace Warehouse.AdvancedOperations.Business.Resources
{
	/// <summary>
	/// The names of the add-in's restricted resources that its printers and menu actions check with
	/// RestrictionTree.HasAccess: previewing and reprinting operations, and the booking documents.
	/// </summary>
	public static class RestrictedResources
	{
		public const string OperationPreview = "OperationPreview";
		public const string BookingDocuments = "BookingDocuments";
	}
}
