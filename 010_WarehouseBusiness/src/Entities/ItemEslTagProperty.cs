namespace Warehouse.Business.Entities
{
	/// <summary>The electronic shelf label an item is shown on: the tag's address in StringValue.</summary>
	public class ItemEslTagProperty : ItemProperty
	{
		public static readonly Guid StaticTypeId = new Guid ("{0E8A4F73-2B6C-4D19-A5E0-93C7D1F6B2A8}");

		public ItemEslTagProperty ()
		{
			TypeId = StaticTypeId;
		}
	}
}
