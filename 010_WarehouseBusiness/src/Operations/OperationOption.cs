namespace Warehouse.Business.Operations
{
	/// <summary>Marks on an operation's line.</summary>
	[Flags]
	public enum OperationOption
	{
		None = 0,
		/// <summary>The line draws the availability down at its location.</summary>
		SubstractAvailability = 1
	}
}
