namespace Warehouse.Business.Entities
{
	/// <summary>The keys the operation property editors keep an operation's properties under.</summary>
	public static class OperationPropertyKey
	{
		/// <summary>The earliest time of day a promotion's transaction may be made.</summary>
		public const string MinimumTransactionTime = "MinimumTransactionTime";
	}
}
