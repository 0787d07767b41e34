namespace Warehouse.Business.Entities
{
	/// <summary>
	/// What kind of item a good is; stored as its number in the goods' Type.
	/// </summary>
	[Flags]
	public enum ItemType
	{
		None = 0,
		/// <summary>A service: it is sold but never kept in stock.</summary>
		Service = 8,
		/// <summary>An electronic service (a voucher, a top-up): sold, never kept in stock.</summary>
		ElectronicServices = 16,
		/// <summary>A combo: sold with parts chosen from its combo sets (the touch screen's order lines).</summary>
		Combo = 0x1000,
		/// <summary>Its lines on an order are never combined into one.</summary>
		NonCombinable = 0x8000,
		/// <summary>A discount given as a line of its own.</summary>
		Discount = 32
	}
}
