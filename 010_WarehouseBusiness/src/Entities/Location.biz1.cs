namespace Warehouse.Business.Entities
{
	public partial class Location
	{
		/// <summary>The currency the location's cash register keeps.</summary>
		public long CurrencyId { get; set; } = 1;
	}
}
