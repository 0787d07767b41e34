namespace Warehouse.Business
{
	/// <summary>The quantity a label row starts with: the operation's own, none, or one.</summary>
	public enum DefaultQuantityValue
	{
		OriginalInOperation,
		Empty,
		One
	}
}
