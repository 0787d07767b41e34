using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	public partial class Item
	{
		public string Description { get; set; } = string.Empty;
		public string Catalog { get; set; } = string.Empty;
		public string Catalog2 { get; set; } = string.Empty;
		public string Catalog3 { get; set; } = string.Empty;
		/// <summary>The second measuring unit; one of it holds MUnitRatio of the first.</summary>
		public string MUnit2 { get; set; } = string.Empty;
		/// <summary>The quantity below which the item should be ordered again.</summary>
		public double MinimalQuantity { get; set; }
		/// <summary>The quantity the item is normally kept at.</summary>
		public double NominalQuantity { get; set; }
		/// <summary>For a presentation (a package of another item), the item it packs; else 0.</summary>
		public long ParentId { get; set; }
		/// <summary>For a presentation, how many units of its item it holds.</summary>
		public double PresentationRatio { get; set; }

		public static Item GetByCode (string code, bool includeDeleted)
		{
			return includeDeleted ? table.GetFirst ("Code = @code", new DbParam ("code", code)) : GetByCode (code);
		}

		/// <summary>
		/// The item a code read from a scanner or typed names: by barcode, then by code. A
		/// presentation's code gives its item, with the quantity the package holds, its unit and its Id.
		/// </summary>
		/// <param name="isParent">Whether the code was a presentation's and its item is returned.</param>
		/// <param name="quantity">The quantity of the item the code stands for.</param>
		public static Item GetByAny (string code, out bool isParent, out double quantity, out string unit, out long packageId, OperationType? operationType = null)
		{
			isParent = false;
			quantity = 0;
			unit = null;
			packageId = 0;
			Item item = table.GetFirst ("(BarCode1 = @code OR BarCode2 = @code OR BarCode3 = @code) AND Deleted = 0", new DbParam ("code", code)) ??
				GetByCode (code);
			if (item == null)
				return null;

			quantity = 1;
			unit = item.MUnit;
			if (item.ParentId <= 0)
				return item;

			Item parent = GetById (item.ParentId);
			if (parent == null || parent.Deleted)
				return item;

			isParent = true;
			quantity = item.PresentationRatio > 0 ? item.PresentationRatio : 1;
			packageId = item.Id;
			return parent;
		}

		/// <summary>The packages the item is also sold in.</summary>
		public List<Item> GetPresentations ()
		{
			return table.GetAll ("ParentID = @id AND Deleted = 0", new DbParam ("id", Id));
		}

		/// <summary>The quantity in the location at the end of the date (or at the moment, with a time of day).</summary>
		public static double GetAvailabilityAtDate (long itemId, long locationId, DateTime date)
		{
			DateTime until = date.TimeOfDay == TimeSpan.Zero ? date.AddDays (1) : date.AddTicks (1);
			return BusinessDomain.DataAccessProvider.ExecuteScalar<double> (
				"SELECT COALESCE(SUM(Qtty * Sign), 0) FROM operations WHERE GoodID = @item AND ObjectID = @location AND Date < @until",
				new DbParam ("item", itemId), new DbParam ("location", locationId), new DbParam ("until", until));
		}

		public void SetPriceGroupPrice (PriceGroup priceGroup, double price)
		{
			switch (priceGroup) {
			case PriceGroup.WholesalePrice: WholesalePrice = price; break;
			case PriceGroup.PriceGroup1: PriceGroup1 = price; break;
			case PriceGroup.PriceGroup2: PriceGroup2 = price; break;
			case PriceGroup.PriceGroup3: PriceGroup3 = price; break;
			case PriceGroup.PriceGroup4: PriceGroup4 = price; break;
			case PriceGroup.PriceGroup5: PriceGroup5 = price; break;
			case PriceGroup.PriceGroup6: PriceGroup6 = price; break;
			case PriceGroup.PriceGroup7: PriceGroup7 = price; break;
			case PriceGroup.PriceGroup8: PriceGroup8 = price; break;
			default: RetailPrice = price; break;
			}
		}
	}
}
