namespace Warehouse.AdvancedOperations.Business.Operations
{
	/// <summary>The keys a sale made for a booking keeps its link under, as the sale's properties.</summary>
	public static class SaleProperties
	{
		/// <summary>The stay (BookingDetail) the sale was made for (Booking reads its sales by it).</summary>
		public const string BookingIdPropertyName = "BookingDetailId";
	}
}
