namespace Warehouse.Business.Entities
{
	public partial class User
	{
		/// <summary>The name as documents print it.</summary>
		public string Name2 { get; set; } = string.Empty;
	}
}
