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
		Discount = 32,
		/// <summary>Never kept in stock: its lines move no stock (a service is one).</summary>
		NonInventory = Service,
		/// <summary>Its price may be changed on a quick sale.</summary>
		VariablePrice = 0x10000,
		/// <summary>Never produced automatically when sold.</summary>
		ManualProduction = 0x20000,
		/// <summary>A charge on a purchase spread over the lines above it.</summary>
		DistributedCharge = 0x40000,
		/// <summary>Sold as a subscription, with a due date.</summary>
		Subscription = 0x80000,
		/// <summary>Weighed on the scale when it is put on a line.</summary>
		AutoWeighing = 0x100000,
		/// <summary>An add-on unit item (a variant in another measuring unit) that may be sold.</summary>
		SalesAllowed = 0x200000,
		/// <summary>An add-on unit item that may be purchased.</summary>
		PurchaseAllowed = 0x400000,
		/// <summary>A variant of its parent item in another measuring unit.</summary>
		AddonUnitItem = 0x800000,
		/// <summary>A room's calendar: what a booking of the room sells (kept out of the cost recalculation).</summary>
		RoomCalendar = 0x1000000,
		Undefined = None
	}
}
