namespace Warehouse.Business.Entities
{
	public partial class ItemImage
	{
		/// <summary>The picture format of Data ("png", "jpeg" ...), as Gdk names it.</summary>
		public string Format { get; set; }
	}
}
