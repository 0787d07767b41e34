namespace Warehouse.Business.Entities
{
	public partial class Partner
	{
		/// <summary>The days the supplier takes to deliver what is ordered from it.</summary>
		public int LeadTimeDays { get; set; }

		/// <summary>The partners of the group, or of all groups with null.</summary>
		public static List<Partner> GetAll (long? groupId)
		{
			return groupId.HasValue ? table.GetAll ("Deleted = 0 AND GroupID = @group", new Warehouse.Data.DbParam ("group", groupId.Value)) : GetAll ();
		}
	}
}
