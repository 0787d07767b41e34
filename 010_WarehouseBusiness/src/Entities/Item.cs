using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A good or a service that is bought, kept and sold.
	/// </summary>
	public partial class Item : ICacheableEntity<Item>
	{
		private static readonly EntityTable<Item> table = new EntityTable<Item> ("goods",
			"Code", "BarCode1=BarCode", "BarCode2", "BarCode3", "Name", "Name2", "Measure1=MUnit", "Ratio=MUnitRatio", "PriceIn=Cost",
			"PriceOut1=WholesalePrice", "PriceOut2=RetailPrice", "PriceOut3=PriceGroup1", "PriceOut4=PriceGroup2",
			"PriceOut5=PriceGroup3", "PriceOut6=PriceGroup4", "PriceOut7=PriceGroup5", "PriceOut8=PriceGroup6", "PriceOut9=PriceGroup7",
			"PriceOut10=PriceGroup8", "Weight", "Volume", "TaxGroup=VatGroupId", "Type", "GroupID=GroupId", "Deleted", "Guid",
			"Description", "Catalog1=Catalog", "Catalog2", "Catalog3", "Measure2=MUnit2", "MinQtty=MinimalQuantity", "NomQtty=NominalQuantity",
			"ParentID=ParentId", "PresentationRatio", "Measure3=MUnit3", "Ratio2=MUnitRatio2", "CodVes", "Delim", "ProektID=ProektId");

		public long Id { get; set; } = -1;
		public string Code { get; set; } = string.Empty;
		public string BarCode { get; set; } = string.Empty;
		public string BarCode2 { get; set; } = string.Empty;
		public string BarCode3 { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public string Name2 { get; set; } = string.Empty;
		public string MUnit { get; set; } = string.Empty;
		public double MUnitRatio { get; set; } = 1;
		/// <summary>The purchase price.</summary>
		public double Cost { get; set; }
		public double RetailPrice { get; set; }
		public double WholesalePrice { get; set; }
		public double PriceGroup1 { get; set; }
		public double PriceGroup2 { get; set; }
		public double PriceGroup3 { get; set; }
		public double PriceGroup4 { get; set; }
		public double PriceGroup5 { get; set; }
		public double PriceGroup6 { get; set; }
		public double PriceGroup7 { get; set; }
		public double PriceGroup8 { get; set; }
		/// <summary>The weight of one unit.</summary>
		public double Weight { get; set; }
		/// <summary>The volume of one unit.</summary>
		public double Volume { get; set; }
		public long VatGroupId { get; set; } = VATGroup.DefaultVATGroupId;
		public ItemType Type { get; set; }

		/// <summary>A service, which is never kept in stock.</summary>
		public bool IsNonInventory => Type == ItemType.Service;
		public long GroupId { get; set; } = 1;
		public bool Deleted { get; set; }
		/// <summary>A quantity of the item that a list of items was read with, such as what a location holds; not kept with the item.</summary>
		public double Quantity { get; set; }
		/// <summary>Names the item to other databases, so that an import finds it again.</summary>
		public string Guid { get; set; } = System.Guid.NewGuid ().ToString ();

		public static CacheEntityCollection<Item> Cache { get; } = new CacheEntityCollection<Item> ();

		/// <summary>The groups as an import last left them.</summary>
		public static List<ItemsGroup> GroupsCache { get; set; }

		public Item CommitChanges ()
		{
			table.Save (this);
			Cache.Set (this);
			return this;
		}

		public VATGroup GetVATGroup ()
		{
			return VATGroup.Cache.GetById (VatGroupId);
		}

		/// <summary>
		/// The quantity of the item in the location: what the operations brought in less what
		/// they took out; with a lot, only that lot's.
		/// </summary>
		public static double GetAvailability (long itemId, long locationId, long lotId = -1)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<double> (
				"SELECT COALESCE(SUM(Qtty * Sign), 0) FROM operations WHERE GoodID = @item AND ObjectID = @location AND (@lot < 0 OR LotID = @lot)",
				new DbParam ("item", itemId), new DbParam ("location", locationId), new DbParam ("lot", lotId));
		}

		/// <summary>
		/// The price with the VAT of the item's group on top, rounded as the kind of price is;
		/// where prices are kept with VAT included, the price as it is.
		/// </summary>
		public double GetPriceWithVAT (double price, PriceType priceType)
		{
			if (BusinessDomain.AppConfiguration.VATIncluded)
				return price;

			return Currency.Round (price * (1 + (GetVATGroup ()?.VatValue ?? 0) / 100), priceType);
		}

		/// <summary>
		/// The price the item sells at in the price group. No price rules are held here, so the
		/// price with them applied is the group's price and the promotion stays unnamed.
		/// </summary>
		public double GetPriceGroupPrice (PriceGroup priceGroup, bool applyPriceRules = false, long partnerId = 0, long locationId = 0)
		{
			string promotionDescription = null;
			return GetPriceGroupPrice (priceGroup, applyPriceRules, partnerId, locationId, ref promotionDescription);
		}

		public double GetPriceGroupPrice (PriceGroup priceGroup, bool applyPriceRules, long partnerId, long locationId, ref string promotionDescription)
		{
			switch (priceGroup) {
			case PriceGroup.WholesalePrice: return WholesalePrice;
			case PriceGroup.PriceGroup1: return PriceGroup1;
			case PriceGroup.PriceGroup2: return PriceGroup2;
			case PriceGroup.PriceGroup3: return PriceGroup3;
			case PriceGroup.PriceGroup4: return PriceGroup4;
			case PriceGroup.PriceGroup5: return PriceGroup5;
			case PriceGroup.PriceGroup6: return PriceGroup6;
			case PriceGroup.PriceGroup7: return PriceGroup7;
			case PriceGroup.PriceGroup8: return PriceGroup8;
			default: return RetailPrice;
			}
		}

		public static List<Item> GetAll ()
		{
			return table.GetAll ("Deleted = 0");
		}

		public static Item GetById (long id)
		{
			return table.GetById (id);
		}

		public static Item GetByCode (string code)
		{
			return table.GetFirst ("Code = @code AND Deleted = 0", new DbParam ("code", code));
		}

		public static Item GetByBarCode (string barCode)
		{
			return table.GetFirst ("BarCode1 = @barCode AND Deleted = 0", new DbParam ("barCode", barCode));
		}

		public static Item GetByName (string name)
		{
			return table.GetFirst ("Name = @name AND Deleted = 0", new DbParam ("name", name));
		}

		public static Item GetByGuid (string guid)
		{
			return table.GetFirst ("Guid = @guid", new DbParam ("guid", guid));
		}

		public override string ToString ()
		{
			return Name;
		}
	}
}
