namespace Warehouse.Sync.Common
{
	/// <summary>The values the sync's log rows write for a condition on an id.</summary>
	public static class BooleanExpression
	{
		/// <summary>The id written when there is none (ids here start at 1; 0 means none).</summary>
		public const string NullIdValueString = "0";
	}
}
