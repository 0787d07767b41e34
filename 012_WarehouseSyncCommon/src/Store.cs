namespace Warehouse.Sync.Common
{
	/// <summary>
	/// The columns of a store row that the sync reads: the location the goods were sent to and the
	/// state of their transfer. The store table here keeps neither, so its rows are no transfers.
	/// </summary>
	public static class Store
	{
		public const string SecondaryLocationIdField = "SecondaryObjectID";
		public const string TransferStatusField = "TransferStatus";
	}
}
