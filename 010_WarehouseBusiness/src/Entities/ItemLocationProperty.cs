namespace Warehouse.Business.Entities
{
	/// <summary>A value of an item kept for one location (the location in IntValue, the value in NumberValue).</summary>
	public abstract class ItemLocationProperty<T> : ItemProperty where T : ItemLocationProperty<T>
	{
		public long LocationId
		{
			get { return IntValue ?? 0; }
			set { IntValue = value; }
		}

		/// <summary>The properties of this type among the item's, by their location.</summary>
		public static Dictionary<long, T> GetLocationLookup (IEnumerable<ItemProperty> properties)
		{
			return properties.OfType<T> ().GroupBy (p => p.LocationId).ToDictionary (g => g.Key, g => g.First ());
		}
	}
}
