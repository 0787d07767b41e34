namespace Warehouse.Business.Entities
{
	/// <summary>
	/// The code and the price the item has with a partner, such as its supplier (the partner in
	/// IntValue, the code in StringValue, the price in NumberValue).
	/// </summary>
	public class ItemPartnerCodeProperty : ItemProperty
	{
		public static readonly Guid StaticTypeId = new Guid ("{9B3E5C21-7D4A-4F60-8E12-3C5A7B9D1E04}");
		private string partnerName;

		public ItemPartnerCodeProperty ()
		{
			TypeId = StaticTypeId;
		}

		/// <summary>Whether a value was changed since the property was read or made.</summary>
		public bool IsDirty { get; private set; }

		public long? PartnerId
		{
			get { return IntValue; }
			set { IsDirty |= IntValue != value; IntValue = value; }
		}

		public string Code
		{
			get { return StringValue; }
			set { IsDirty |= StringValue != value; StringValue = value; }
		}

		public double? Price
		{
			get { return NumberValue; }
			set { IsDirty |= NumberValue != value; NumberValue = value; }
		}

		public Partner Partner
		{
			get { return PartnerId.HasValue ? Partner.Cache.GetById (PartnerId.Value) : null; }
			set { PartnerId = value?.Id; partnerName = value?.Name; }
		}

		/// <summary>The partner's name as typed, else the name of the partner set.</summary>
		public string PartnerName
		{
			get { return partnerName ?? Partner?.Name; }
			set { partnerName = value; }
		}
	}
}
