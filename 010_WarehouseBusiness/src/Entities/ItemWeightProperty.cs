namespace Warehouse.Business.Entities
{
	/// <summary>The weight one unit of the item is expected to have on a scale, and the tolerance in percent.</summary>
	public class ItemWeightProperty : ItemProperty
	{
		public static readonly Guid StaticTypeId = new Guid ("{6C1D2B0E-4F5A-4C8B-9E3D-7A1F0B2C4D51}");

		public ItemWeightProperty ()
		{
			TypeId = StaticTypeId;
		}

		public double Weight
		{
			get { return NumberValue ?? 0; }
			set { NumberValue = value; }
		}

		public int Tolerance
		{
			get { return (int) (IntValue ?? 0); }
			set { IntValue = value; }
		}
	}
}
