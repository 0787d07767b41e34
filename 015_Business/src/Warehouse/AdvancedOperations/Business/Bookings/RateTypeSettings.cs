/*
 * Describes a rate type in BookingProfile.RateTypesSettings: a name, the id of the item it bills
 * through, and a BaseRate held only in memory.
 */
namespace Warehouse.AdvancedOperations.Business.Bookings
{
	using System;

	public class RateTypeSettings : ICloneable
	{
		string name;
		long itemId;
		double baseRate;

		public RateTypeSettings()
		{
		}

		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		public long ItemId
		{
			get { return this.itemId; }
			set { this.itemId = value; }
		}

		/// <summary>
		/// Excluded from JSON, so BaseRate is 0 after loading until code sets it.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public double BaseRate
		{
			get { return this.baseRate; }
			set { this.baseRate = value; }
		}

		public object Clone()
		{
			var ret = (RateTypeSettings)this.MemberwiseClone();
			
			return ret;
		}
	}
}
