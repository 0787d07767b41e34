using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A batch or a serial of an item, with its dates, and what of it a location holds.
	/// </summary>
	public class Lot
	{
		/// <summary>The lot a line takes when it names none.</summary>
		public const long DefaultId = 1;
		/// <summary>The lot of a line whose lot is not chosen yet, where lots are kept; LotsEvaluate chooses it.</summary>
		public const long NoLotId = -1;
		/// <summary>The lot name of a line that names no lot.</summary>
		public const string UnspecifiedItemPropertyValue = "NA";
		/// <summary>The lot a line takes when it names none, under its name.</summary>
		public static Lot NullLot => new Lot { ID = DefaultId, Name = UnspecifiedItemPropertyValue };

		/// <summary>Whether the lot name is the default lot's: none, or the unspecified value.</summary>
		public static bool IsDefaultLot (string name) => string.IsNullOrEmpty (name) || name == UnspecifiedItemPropertyValue;

		/// <summary>Whether two lot names name one lot; every default name is the default lot.</summary>
		public static bool CompareLots (string first, string second) => IsDefaultLot (first) ? IsDefaultLot (second) : first == second;

		public long ID { get; set; } = -1;
		public string Name { get; set; } = string.Empty;
		public string SerialNumber { get; set; }
		public DateTime? ExpirationDate { get; set; }
		public DateTime? ProductionDate { get; set; }
		/// <summary>Where in the location the lot is kept.</summary>
		public string Location { get; set; }
		/// <summary>The price the lot came in at.</summary>
		public double PriceIn { get; set; }
		/// <summary>What the location holds of the lot, as it was read.</summary>
		public double AvailableQuantity { get; set; }
		/// <summary>The location that holds <see cref="AvailableQuantity"/>, as it was read.</summary>
		public long LocationId { get; set; }

		/// <summary>
		/// The lots of the item that the location holds some of: what the operations brought in
		/// less what they took out, the oldest lot first.
		/// </summary>
		public static List<Lot> GetAvailable (long itemId, long locationId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<Lot> (
				@"SELECT l.ID AS ID, l.Name AS Name, l.SerialNumber AS SerialNumber, l.ExpirationDate AS ExpirationDate,
  l.ProductionDate AS ProductionDate, l.Location AS Location, l.PriceIn AS PriceIn, SUM(o.Qtty * o.Sign) AS AvailableQuantity
FROM operations o JOIN lots l ON l.ID = o.LotID
WHERE o.GoodID = @item AND o.ObjectID = @location
GROUP BY l.ID, l.Name, l.SerialNumber, l.ExpirationDate, l.ProductionDate, l.Location, l.PriceIn
HAVING SUM(o.Qtty * o.Sign) > 0
ORDER BY l.ID",
				new DbParam ("item", itemId), new DbParam ("location", locationId));
		}

		/// <summary>The lots of the item that each location holds some of, a lot once for each location.</summary>
		public static List<Lot> GetAvailablePerLocation (long itemId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<Lot> (
				@"SELECT l.ID AS ID, l.Name AS Name, l.SerialNumber AS SerialNumber, l.ExpirationDate AS ExpirationDate,
  l.ProductionDate AS ProductionDate, l.Location AS Location, l.PriceIn AS PriceIn, SUM(o.Qtty * o.Sign) AS AvailableQuantity, o.ObjectID AS LocationId
FROM operations o JOIN lots l ON l.ID = o.LotID
WHERE o.GoodID = @item
GROUP BY l.ID, l.Name, l.SerialNumber, l.ExpirationDate, l.ProductionDate, l.Location, l.PriceIn, o.ObjectID
HAVING SUM(o.Qtty * o.Sign) > 0
ORDER BY o.ObjectID, l.ID",
				new DbParam ("item", itemId));
		}

		/// <summary>
		/// Saves the lot's name, serial number, dates and place. The default lot, which every item
		/// shares, is not changed: the item's lines at the lot's location move to a new lot that
		/// takes what was entered.
		/// </summary>
		public void CommitChanges (long itemId)
		{
			DbParam [] values = { new DbParam ("name", Name ?? string.Empty), new DbParam ("serial", SerialNumber), new DbParam ("expiration", ExpirationDate),
				new DbParam ("production", ProductionDate), new DbParam ("location", Location), new DbParam ("price", PriceIn), new DbParam ("id", ID) };
			if (ID != DefaultId) {
				BusinessDomain.DataAccessProvider.ExecuteNonQuery ("UPDATE lots SET Name = @name, SerialNumber = @serial, ExpirationDate = @expiration, ProductionDate = @production, Location = @location WHERE ID = @id", values);
				return;
			}
			BusinessDomain.DataAccessProvider.ExecuteNonQuery ("INSERT INTO lots (Name, SerialNumber, ExpirationDate, ProductionDate, Location, PriceIn) VALUES (@name, @serial, @expiration, @production, @location, @price)", values);
			long newId = BusinessDomain.DataAccessProvider.GetLastAutoId ();
			foreach (string table in new [] { "operations", "store" })
				BusinessDomain.DataAccessProvider.ExecuteNonQuery ("UPDATE " + table + " SET LotID = @new WHERE GoodID = @item AND ObjectID = @locationId AND LotID = @id",
					new DbParam ("new", newId), new DbParam ("item", itemId), new DbParam ("locationId", LocationId), new DbParam ("id", ID));
			ID = newId;
		}
	}
}
