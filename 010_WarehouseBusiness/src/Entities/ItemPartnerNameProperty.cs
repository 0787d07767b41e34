namespace Warehouse.Business.Entities
{
	/// <summary>The name a partner gives the item (the partner in IntValue, the name in StringValue).</summary>
	public class ItemPartnerNameProperty : ItemProperty
	{
		public static readonly Guid StaticTypeId = new Guid ("{9B3E5C21-7D4A-4F60-8E12-3C5A7B9D1E05}");

		public ItemPartnerNameProperty ()
		{
			TypeId = StaticTypeId;
		}

		public long? PartnerId
		{
			get { return IntValue; }
			set { IntValue = value; }
		}

		public string Name
		{
			get { return StringValue; }
			set { StringValue = value; }
		}
	}
}
