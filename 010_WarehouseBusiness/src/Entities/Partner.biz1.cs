namespace Warehouse.Business.Entities
{
	public partial class Partner
	{
		/// <summary>The days the supplier takes to deliver what is ordered from it.</summary>
		public int LeadTimeDays { get; set; }
	}
}
