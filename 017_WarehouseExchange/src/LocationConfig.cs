/*
 * Holds the export settings for one location, namely its id and name together with a settlement
 * and a store name. These are plain read-write properties, and KolkostruvaExportConfig keeps a
 * list of them in Locations.
 */
namespace Warehouse.Exchange
{
	public class LocationConfig
	{
		private long locationId;
		private string locationName;
		private string settlement;
		private string storeName;

		public LocationConfig() {}

		public long LocationId
		{
			get { return locationId; }
			set { locationId = value; }
		}

		public string LocationName
		{
			get { return locationName; }
			set { locationName = value; }
		}

		public string Settlement
		{
			get { return settlement; }
			set { settlement = value; }
		}

		public string StoreName
		{
			get { return storeName; }
			set { storeName = value; }
		}
	}
}
