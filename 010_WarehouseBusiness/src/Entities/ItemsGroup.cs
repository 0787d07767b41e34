namespace Warehouse.Business.Entities
{
	public partial class ItemsGroup
	{
		/// <summary>The revision the group was last changed in; the POS terminals load the groups newer than theirs.</summary>
		public int Nomrev { get; set; }
	}
}
