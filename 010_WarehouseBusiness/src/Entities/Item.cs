using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A good or a service that is bought, kept and sold.
	/// </summary>
	public partial class Item : ICacheableEntity<Item>, IPersistableEntity<Item>, ICloneable
	{
		/// <summary>A copy of the item's values, to compare them with later ones.</summary>
		public object Clone ()
		{
			return MemberwiseClone ();
		}

		private static readonly EntityTable<Item> table = new EntityTable<Item> ("goods",
			"Code", "BarCode1=BarCode", "BarCode2", "BarCode3", "Name", "Name2", "Measure1=MUnit", "Ratio=MUnitRatio", "PriceIn=Cost",
			"PriceOut1=WholesalePrice", "PriceOut2=RetailPrice", "PriceOut3=PriceGroup1", "PriceOut4=PriceGroup2",
			"PriceOut5=PriceGroup3", "PriceOut6=PriceGroup4", "PriceOut7=PriceGroup5", "PriceOut8=PriceGroup6", "PriceOut9=PriceGroup7",
			"PriceOut10=PriceGroup8", "Weight", "Volume", "TaxGroup=VatGroupId", "Type", "GroupID=GroupId", "Deleted", "Guid",
			"Description", "Catalog1=Catalog", "Catalog2", "Catalog3", "CommodityCode", "Measure2=MUnit2", "MinQtty=MinimalQuantity", "NomQtty=NominalQuantity",
			"ParentID=ParentId", "PresentationRatio", "Measure3=MUnit3", "Ratio2=MUnitRatio2", "CodVes", "Delim", "ProektID=ProektId", "ChangeTime=TimeStamp", "QuantityIncrement");

		public long Id { get; set; } = -1;
		[ExchangeProperty ("Code", false, Warehouse.Data.DataField.ItemCode)] public string Code { get; set; } = string.Empty;
		[ExchangeProperty ("Barcode", false, Warehouse.Data.DataField.ItemBarcode1)] public string BarCode { get; set; } = string.Empty;
		public string BarCode2 { get; set; } = string.Empty;
		public string BarCode3 { get; set; } = string.Empty;
		[ExchangeProperty ("Name", true, Warehouse.Data.DataField.ItemName)] public string Name { get; set; } = string.Empty;
		public string Name2 { get; set; } = string.Empty;
		[ExchangeProperty ("Measure", false, Warehouse.Data.DataField.ItemMeasUnit)] public string MUnit { get; set; } = string.Empty;
		public double MUnitRatio { get; set; } = 1;
		/// <summary>The purchase price.</summary>
		[ExchangeProperty ("Purchase price", false, Warehouse.Data.DataField.ItemPurchasePrice)] public double Cost { get; set; }
		[ExchangeProperty ("Retail price", false, Warehouse.Data.DataField.ItemPriceRetail)] public double RetailPrice { get; set; }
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
		public bool IsDiscount
		{
			get => Type.HasFlag (ItemType.Discount);
			set => SetType (ItemType.Discount, value);
		}
		public bool IsVariablePrice { get => Type.HasFlag (ItemType.VariablePrice); set => SetType (ItemType.VariablePrice, value); }
		public bool IsDistributedCharge { get => Type.HasFlag (ItemType.DistributedCharge); set => SetType (ItemType.DistributedCharge, value); }
		public bool IsSubscription { get => Type.HasFlag (ItemType.Subscription); set => SetType (ItemType.Subscription, value); }
		public bool IsAutoWeighing { get => Type.HasFlag (ItemType.AutoWeighing); set => SetType (ItemType.AutoWeighing, value); }
		public bool IsAddonUnitItem { get => Type.HasFlag (ItemType.AddonUnitItem); set => SetType (ItemType.AddonUnitItem, value); }
		/// <summary>Whether the item has properties (ItemProperty) of its own.</summary>
		public bool HasAddonProperties => ItemProperty.Cache.Get (Id).Count > 0;

		private void SetType (ItemType flag, bool value)
		{
			Type = value ? Type | flag : Type & ~flag;
		}

		/// <summary>Asks the handlers whether the item may be used in operations of a type; with none, it may.</summary>
		public static event EventHandler<ItemMatchesOperationTypeArgs> MatchesOperationTypeRequest;
		/// <summary>Whether the item is sold as a combo of other items.</summary>
		public bool IsComboItem => Type.HasFlag (ItemType.Combo);

		public bool IsNonInventory
		{
			get => Type.HasFlag (ItemType.NonInventory);
			set => SetType (ItemType.NonInventory, value);
		}
		public long GroupId { get; set; } = 1;
		public bool Deleted { get; set; }
		/// <summary>A quantity of the item that a list of items was read with, such as what a location holds; not kept with the item.</summary>
		public double Quantity { get; set; }
		/// <summary>Names the item to other databases, so that an import finds it again.</summary>
		public string Guid { get; set; } = System.Guid.NewGuid ().ToString ();

		public static CacheEntityCollection<Item> Cache { get; } = new CacheEntityCollection<Item> ();

		/// <summary>The item's properties, read once from <see cref="ItemProperty.Cache"/>.</summary>
		public List<ItemProperty> Properties => properties ??= ItemProperty.Cache.Get (Id).ToList ();
		private List<ItemProperty> properties;

		/// <summary>The ids of stored properties that the next save deletes.</summary>
		public List<long> PropertyIdsToRemove { get; } = new List<long> ();

		// The fields the reports filter and order the goods by.
		public static DbField CodeField { get; } = DataField.ItemCode;
		public static DbField NameField { get; } = DataField.ItemName;

		/// <summary>The groups as an import last left them.</summary>
		public static List<ItemsGroup> GroupsCache { get; set; }

		/// <summary>When the item was last saved.</summary>
		public DateTime TimeStamp { get; set; }

		public Item CommitChanges ()
		{
			TimeStamp = BusinessDomain.Now;
			table.Save (this);
			// The properties read or added (by the editor's pages) are stored with the item.
			if (properties != null)
				foreach (ItemProperty property in properties) {
					property.ItemId = Id;
					property.CommitChanges ();
				}
			PropertyIdsToRemove.ForEach (ItemProperty.Delete);
			PropertyIdsToRemove.Clear ();
			Cache.Set (this);
			return this;
		}

		/// <summary>Whether the item may be removed: not while an operation names it (then it can only be marked deleted).</summary>
		public static DeletePermission RequestDelete (long id)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations WHERE GoodID = @id", new DbParam ("id", id)) > 0
				? DeletePermission.Restricted : DeletePermission.Permitted;
		}

		/// <summary>Removes the item; RequestDelete says first whether it may be.</summary>
		public void Delete ()
		{
			table.Delete (Id);
			Cache.Remove (Id);
		}

		public VATGroup GetVATGroup ()
		{
			return VATGroup.Cache.GetById (VatGroupId);
		}

		/// <summary>
		/// The quantity of the item in the location: what the operations brought in less what
		/// they took out; with a lot, only that lot's.
		/// </summary>
		/// <summary>The step the item is sold in: a tap on the touch screen adds it, and an order may put each on a line of its own.</summary>
		public double QuantityIncrement { get; set; } = 1;

		/// <summary>Whether what the stock lacks of the item is never produced when it is sold: automatic production is off, or no recipe makes it.</summary>
		public bool IsManualProductionOnly
		{
			get => Type.HasFlag (ItemType.ManualProduction) || !BusinessDomain.AppConfiguration.AutoProduction || !ComplexRecipe.GetAllByProductId (Id).Any ();
			set => SetType (ItemType.ManualProduction, value);
		}

		public static double GetAvailability (long itemId, long locationId, long lotId = -1)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<double> (
				"SELECT COALESCE(SUM(Qtty * Sign), 0) FROM operations WHERE GoodID = @item AND ObjectID = @location AND (@lot < 0 OR LotID = @lot)",
				new DbParam ("item", itemId), new DbParam ("location", locationId), new DbParam ("lot", lotId));
		}

		/// <summary>
		/// What the location held of the item (of one lot where <paramref name="lotId"/> is given) after
		/// the operations saved up to <paramref name="date"/> (all of them at DateTime.MaxValue),
		/// leaving out the operation <paramref name="operationId"/> and the line <paramref name="detailId"/>.
		/// </summary>
		public static double GetAvailabilityAtDateTime (long itemId, long locationId, DateTime date, long? lotId, long? operationId, long? detailId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<double> (
				"SELECT COALESCE(SUM(Qtty * Sign), 0) FROM operations WHERE GoodID = @item AND ObjectID = @location AND (@lot IS NULL OR LotID = @lot)" +
				" AND (@date IS NULL OR COALESCE(UserRealTime, Date) <= @date) AND (@operation IS NULL OR Acct <> @operation) AND (@detail IS NULL OR ID <> @detail)",
				new DbParam ("item", itemId), new DbParam ("location", locationId), new DbParam ("lot", lotId),
				new DbParam ("date", date == DateTime.MaxValue ? (object) null : date), new DbParam ("operation", operationId), new DbParam ("detail", detailId));
		}

		/// <summary>What the location held of each lot of the item up to <paramref name="date"/>: quantity, the lot's purchase price, lot id and lot name.</summary>
		public static List<ObjectsContainer<double, double, long, string>> GetLotsAvailabilityAtDate (long itemId, long locationId, DateTime date)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<double, double, long, string>> (
				"SELECT COALESCE(SUM(o.Qtty * o.Sign), 0), COALESCE(MAX(l.PriceIn), 0), o.LotID, o.Lot FROM operations o LEFT JOIN lots l ON l.ID = o.LotID" +
				" WHERE o.GoodID = @item AND o.ObjectID = @location AND o.Sign <> 0 AND (@date IS NULL OR COALESCE(o.UserRealTime, o.Date) <= @date) GROUP BY o.LotID, o.Lot",
				new DbParam ("item", itemId), new DbParam ("location", locationId), new DbParam ("date", date == DateTime.MaxValue ? (object) null : date));
		}

		/// <summary>The purchase price the location's stock of the item is kept at (its last store row), where each store keeps its own price; the item's cost where it has no stock there.</summary>
		public double GetStorePriceIn (long locationId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<double?> (
				"SELECT Price FROM store WHERE GoodID = @item AND ObjectID = @location ORDER BY ID DESC LIMIT 1",
				new DbParam ("item", Id), new DbParam ("location", locationId)) ?? Cost;
		}

		/// <summary>The price and discount of the item's last purchase at the location, and its date; DateTime.MinValue when it was never bought there.</summary>
		public static ObjectsContainer<double, double, DateTime> GetLastPurchasePriceDiscountDate (long itemId, long locationId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteObject<ObjectsContainer<double, double, DateTime>> (
				"SELECT PriceIn, Discount, Date FROM operations WHERE OperType = @type AND GoodID = @item AND ObjectID = @location ORDER BY Date DESC, ID DESC LIMIT 1",
				new DbParam ("type", OperationType.Purchase), new DbParam ("item", itemId), new DbParam ("location", locationId))
				?? new ObjectsContainer<double, double, DateTime> (0, 0, DateTime.MinValue);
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
		/// The price the item sells at in the price group; with the price rules applied, the price
		/// of the promotion that runs today at the location with a line of the item, which is then
		/// named in <paramref name="promotionDescription"/>.
		/// </summary>
		public double GetPriceGroupPrice (PriceGroup priceGroup, bool applyPriceRules = false, long partnerId = 0, long locationId = 0)
		{
			PromotionDescription promotionDescription = null;
			return GetPriceGroupPrice (priceGroup, applyPriceRules, partnerId, locationId, ref promotionDescription);
		}

		public double GetPriceGroupPrice (PriceGroup priceGroup, bool applyPriceRules, long partnerId, long locationId, ref PromotionDescription promotionDescription)
		{
			PromotionDetail line = applyPriceRules ? Promotion.GetActive (Id, locationId, BusinessDomain.Today)?.Details.FirstOrDefault (d => d.ItemId == Id) : null;
			if (line != null) {
				promotionDescription = new PromotionDescription ();
				return line.PriceOut;
			}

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

		/// <summary>The item of the barcode; none for an empty one.</summary>
		public static Item GetByBarCode (string barCode)
		{
			if (string.IsNullOrEmpty (barCode))
				return null;
			return table.GetFirst ("BarCode1 = @barCode AND Deleted = 0", new DbParam ("barCode", barCode));
		}

		public static Item GetByName (string name)
		{
			return table.GetFirst ("Name = @name AND Deleted = 0", new DbParam ("name", name));
		}

		public static Item GetByCatalog (string catalog)
		{
			if (string.IsNullOrEmpty (catalog))
				return null;
			return table.GetFirst ("Catalog1 = @catalog AND Deleted = 0", new DbParam ("catalog", catalog));
		}

		public static Item GetByGuid (string guid)
		{
			return table.GetFirst ("Guid = @guid", new DbParam ("guid", guid));
		}

		public override string ToString ()
		{
			return Name;
		}

		/// <summary>
		/// The items of the group, or of all groups with null; with <paramref name="includeDeleted"/>
		/// the deleted ones too. Every list is read at once and no item is kept from any user, so
		/// <paramref name="autoStart"/> and <paramref name="getRestricted"/> change nothing here.
		/// </summary>
		public static List<Item> GetAll (long? groupId, bool onlyAvailable, bool autoStart, bool getRestricted, bool includeDeleted)
		{
			IEnumerable<Item> items = table.GetAll (includeDeleted ? null : "Deleted = 0");
			if (groupId.HasValue)
				items = items.Where (item => item.GroupId == groupId.Value);
			if (onlyAvailable) {
				var available = new HashSet<long> (BusinessDomain.DataAccessProvider.GetItemAvailability ().Where (a => a.Value2 > 0).Select (a => a.Value1));
				items = items.Where (item => available.Contains (item.Id));
			}
			return items.ToList ();
		}

		/// <summary>
		/// The items of the group (all groups with null) that are tied to one of the tags (with no tags:
		/// all), none of the types in <paramref name="excludedTypes"/>.
		/// </summary>
		public static List<Item> GetAll (long? groupId, long [] tagIds, bool onlyAvailable, bool autoStart, bool getRestricted, params ItemType [] excludedTypes)
		{
			var tagged = new HashSet<long> ((tagIds ?? new long [0]).SelectMany (tag => BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<long, long>> (
				"SELECT ItemID, TagID FROM itemstags_items WHERE TagID = @tag", new DbParam ("tag", tag)).Select (c => c.Value1)));
			return GetAll (groupId, onlyAvailable, autoStart, getRestricted, false)
				.Where (item => (tagIds == null || tagged.Contains (item.Id)) && !excludedTypes.Any (type => type != ItemType.None && item.Type.HasFlag (type))).ToList ();
		}

		/// <summary>The items a text box suggests as the user types; the available ones only with <paramref name="onlyAvailable"/>.</summary>
		public static IManageableListModel<Item> GetForAutoComplete (bool onlyAvailable = false)
		{
			return new BindingListModel<Item> (GetAll (null, onlyAvailable, false, false, false));
		}

		private string groupName;

		/// <summary>The name of the item's group; an import sets the name of the group it read.</summary>
		public string GroupName
		{
			get { return groupName ?? ItemsGroup.Cache.GetById (GroupId)?.Name; }
			set { groupName = value; }
		}

		/// <summary>The names of the tags an import read for the item, separated by ';'.</summary>
		public string TagNames { get; set; }

		/// <summary>The items, each with the quantity the location holds of it in Quantity.</summary>
		public static List<Item> GetAllByLocation (long locationId)
		{
			Dictionary<long, double> quantities = BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<long, double>> (
				"SELECT GoodID, SUM(Qtty * Sign) FROM operations WHERE ObjectID = @location AND Sign <> 0 GROUP BY GoodID",
				new DbParam ("location", locationId)).ToDictionary (q => q.Value1, q => q.Value2);
			List<Item> items = GetAll ();
			foreach (Item item in items)
				item.Quantity = quantities.TryGetValue (item.Id, out double quantity) ? quantity : 0;
			return items;
		}

		public string Description { get; set; } = string.Empty;
		public string Catalog { get; set; } = string.Empty;
		public string Catalog2 { get; set; } = string.Empty;
		public string Catalog3 { get; set; } = string.Empty;
		/// <summary>The item's code in the customs' commodity list; a fiscal service reads its department from it (DEP:code).</summary>
		public string CommodityCode { get; set; } = string.Empty;
		/// <summary>The second measuring unit; one of it holds MUnitRatio of the first.</summary>
		public string MUnit2 { get; set; } = string.Empty;
		/// <summary>The quantity below which the item should be ordered again.</summary>
		public double MinimalQuantity { get; set; }
		/// <summary>The quantity the item is normally kept at.</summary>
		public double NominalQuantity { get; set; }

		/// <summary>The minimal quantity the location keeps of the item, else the item's own.</summary>
		public double GetMinimalQuantity (long locationId)
		{
			return ItemLocationMinimalQuantityProperty.GetLocationLookup (Properties).TryGetValue (locationId, out var property) ? property.NumberValue ?? 0 : MinimalQuantity;
		}

		/// <summary>The nominal quantity the location keeps of the item, else the item's own.</summary>
		public double GetNominalQuantity (long locationId)
		{
			return ItemLocationNominalQuantityProperty.GetLocationLookup (Properties).TryGetValue (locationId, out var property) ? property.NumberValue ?? 0 : NominalQuantity;
		}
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

		/// <summary>
		/// The item as the lines of an operation of the type take it (its unit and prices); the
		/// database keeps no variant of an item per operation type, so it is the item itself.
		/// </summary>
		/// <summary>The item itself when it is measured in the unit, else its presentation in that unit; null when there is none.</summary>
		public Item GetForMeasurementUnit (string unit)
		{
			return MUnit == unit ? this : GetPresentations ().FirstOrDefault (presentation => presentation.MUnit == unit);
		}

		public Item GetForOperationType (OperationType operationType)
		{
			return this;
		}

		/// <summary>Whether the item is also sold in packages (presentations) of its own.</summary>
		public bool HasAddonUnitItems => GetPresentations ().Count > 0;

		/// <summary>
		/// The quantity typed before a "*" in a search text ("3*cola"): the text keeps what follows
		/// it; 0 when the text has no such quantity.
		/// </summary>
		public static double GetSearchQuantity (ref string search)
		{
			int star = search?.IndexOf ('*') ?? -1;
			if (star <= 0 || !double.TryParse (search.Substring (0, star), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out double quantity))
				return 0;
			search = search.Substring (star + 1);
			return quantity;
		}

		/// <summary>The packages the item is also sold in.</summary>
		public List<Item> GetPresentations ()
		{
			return GetAllByParentId (Id);
		}

		/// <summary>The items that are not deleted whose parent is the item given: its presentations and add-on unit items.</summary>
		public static List<Item> GetAllByParentId (long parentId)
		{
			return table.GetAll ("ParentID = @id AND Deleted = 0", new DbParam ("id", parentId));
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

		/// <summary>The third measure, <see cref="MUnitRatio2"/> of the first.</summary>
		public string MUnit3 { get; set; } = string.Empty;
		public double MUnitRatio2 { get; set; } = 1;
		/// <summary>The code that scales label the item by when it is sold by weight.</summary>
		public int CodVes { get; set; }
		/// <summary>1 when the item may be sold in parts of its measure.</summary>
		public byte Delim { get; set; }
		/// <summary>The project (Proekt) the item belongs to.</summary>
		public int ProektId { get; set; } = Proekt.DefaultProektId;

		/// <summary>The planned wholesale and retail prices and the date they take effect (cenagoods), as GetAllByCena reads them.</summary>
		public double TradeCena { get; set; }
		public double RegularCena { get; set; }
		public DateTime PlanDate { get; set; }

		/// <summary>
		/// The items of the group (all groups when null), with their planned prices, by code.
		/// </summary>
		public static BindingListModel<Item> GetAllByCena (int? groupId, bool includeDeleted)
		{
			return new BindingListModel<Item> (BusinessDomain.DataAccessProvider.ExecuteList<Item> (
				"SELECT g.ID AS Id, g.Code, g.Name, g.Measure1 AS MUnit, g.PriceIn AS Cost, g.PriceOut1 AS WholesalePrice, g.PriceOut2 AS RetailPrice, " +
				"g.GroupID AS GroupId, g.Deleted, COALESCE(c.TradePrice, 0) AS TradeCena, COALESCE(c.RegularPrice, 0) AS RegularCena, c.PlanDate " +
				"FROM goods g LEFT JOIN cenagoods c ON c.ID = g.ID WHERE (@group IS NULL OR g.GroupID = @group) AND (@deleted = 1 OR g.Deleted = 0) ORDER BY g.Code, g.ID",
				new DbParam ("group", groupId), new DbParam ("deleted", includeDeleted ? 1 : 0)));
		}

		public enum ErrorCodes
		{
			NameIsEmpty,
			NameAlreadyExists,
			IdIsEmpty,
			BarcodeDuplication,
			BarcodeLength,
			MeasureIsEmpty
		}

		/// <summary>Told of each rule an item breaks; false stops the checks.</summary>
		public delegate bool ValidateCallback (string message, ErrorSeverity severity, ErrorCodes code, object state);

		/// <summary>The most characters the barcodes of one barcode field take, commas included.</summary>
		public const int MaxBarcodesLength = 254;

		/// <summary>
		/// Gives the item the first code of the item code pattern (its '#' standing for a number)
		/// that no item has yet.
		/// </summary>
		public void AutoGenerateCode ()
		{
			string pattern = BusinessDomain.AppConfiguration.ItemCodePattern;
			if (string.IsNullOrEmpty (pattern) || !pattern.Contains ('#'))
				pattern += "#";
			long number = BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM goods") + 1;
			string code;
			while (table.GetFirst ("Code = @code AND ID <> @id", new DbParam ("code", code = pattern.Replace ("#", number.ToString ())), new DbParam ("id", Id)) != null)
				number++;
			Code = code;
		}

		/// <summary>
		/// The barcodes of a barcode field with their patterns resolved for this item: as in the
		/// item code pattern, each run of '#' stands for a number, here the item's id with leading
		/// zeros to the run's length (for example "200####" gives "2000042" for item 42). A barcode
		/// with no '#' is returned as it is.
		/// </summary>
		public string GetRealBarCodeFromPattern (string barCode)
		{
			if (string.IsNullOrEmpty (barCode) || !barCode.Contains ('#'))
				return barCode;
			return System.Text.RegularExpressions.Regex.Replace (barCode, "#+", run => Id.ToString ().PadLeft (run.Length, '0'));
		}

		/// <summary>Gives the item the weight code after the highest one the items have.</summary>
		public void AutoGetCodVes ()
		{
			CodVes = BusinessDomain.DataAccessProvider.ExecuteScalar<int> ("SELECT COALESCE(MAX(CodVes), 0) + 1 FROM goods WHERE ID <> @id", new DbParam ("id", Id));
		}

		/// <summary>The kinds of item the item editor offers, by their <see cref="Type"/>.</summary>
		public static List<KeyValuePair<ItemType, string>> GetAllTypes ()
		{
			return new List<KeyValuePair<ItemType, string>> {
				new KeyValuePair<ItemType, string> (ItemType.None, Translator.GetString ("Goods")),
				new KeyValuePair<ItemType, string> (ItemType.Service, Translator.GetString ("Service"))
			};
		}

		/// <summary>The kinds of item by their numbers, for a report's filter.</summary>
		public static KeyValuePair<int, string> [] GetAllTypeFilters ()
		{
			return GetAllTypes ().Select (type => new KeyValuePair<int, string> ((int) type.Key, type.Value)).ToArray ();
		}

		/// <summary>
		/// Checks the item before it is saved: a name no other item has, a code, a first measure,
		/// barcodes no other item has and that fit their fields. Each broken rule is told to
		/// <paramref name="callback"/>; false when one of them stops the save.
		/// </summary>
		public bool Validate (ValidateCallback callback, object state = null)
		{
			if (callback == null)
				throw new ArgumentNullException (nameof (callback));

			// An add-on unit item carries its parent's name and code, which the parent's editor copies into it on save.
			bool ownName = !IsAddonUnitItem;
			if (ownName && Str.IsEmpty (Name)) {
				if (!callback (Translator.GetString ("Item name cannot be empty!"), ErrorSeverity.Error, ErrorCodes.NameIsEmpty, state))
					return false;
			} else if (ownName && table.GetFirst ("Name = @name AND ID <> @id AND Deleted = 0", new DbParam ("name", Name), new DbParam ("id", Id)) != null) {
				if (!callback (string.Format (Translator.GetString ("Item with the name \"{0}\" already exists!"), Name),
					ErrorSeverity.Warning, ErrorCodes.NameAlreadyExists, state))
					return false;
			}

			if (ownName && Str.IsEmpty (Code) && !callback (Translator.GetString ("Item code cannot be empty!"), ErrorSeverity.Error, ErrorCodes.IdIsEmpty, state))
				return false;

			if (Str.IsEmpty (MUnit) && !callback (Translator.GetString ("Measure cannot be empty!"), ErrorSeverity.Error, ErrorCodes.MeasureIsEmpty, state))
				return false;

			foreach (string barcodes in new [] { BarCode, BarCode2, BarCode3 }) {
				if ((barcodes ?? string.Empty).Length > MaxBarcodesLength &&
					!callback (string.Format (Translator.GetString ("The barcodes of one field cannot be longer than {0} characters!"), MaxBarcodesLength),
						ErrorSeverity.Error, ErrorCodes.BarcodeLength, state))
					return false;

				foreach (string barcode in (barcodes ?? string.Empty).Split (new [] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
					Item other = table.GetFirst ("ID <> @id AND Deleted = 0 AND (BarCode1 = @code OR BarCode2 = @code OR BarCode3 = @code OR BarCode1 LIKE @first OR BarCode1 LIKE @middle OR BarCode1 LIKE @last OR BarCode2 LIKE @first OR BarCode2 LIKE @middle OR BarCode2 LIKE @last OR BarCode3 LIKE @first OR BarCode3 LIKE @middle OR BarCode3 LIKE @last)",
						new DbParam ("id", Id), new DbParam ("code", barcode), new DbParam ("first", barcode + ",%"), new DbParam ("middle", "%," + barcode + ",%"), new DbParam ("last", "%," + barcode));
					if (other != null && !callback (string.Format (Translator.GetString ("Barcode \"{0}\" is already used by item \"{1}\"!"), barcode, other.Name),
						ErrorSeverity.Error, ErrorCodes.BarcodeDuplication, state))
						return false;
				}
			}

			return true;
		}
	}

	public static class ItemCache
	{
		/// <summary>
		/// The item with this code, as the operation type takes it, cached once read; null when no
		/// item has it.
		/// </summary>
		public static Item GetByCode (this CacheEntityCollection<Item> cache, string code, OperationType operationType)
		{
			Item item = Item.GetByCode (code)?.GetForOperationType (operationType);
			cache.Set (item);
			return item;
		}

		/// <summary>The item with this catalog number, as the operation type takes it, cached once read; null when none has it.</summary>
		public static Item GetByCatalog (this CacheEntityCollection<Item> cache, string catalog, OperationType operationType)
		{
			Item item = Item.GetByCatalog (catalog)?.GetForOperationType (operationType);
			cache.Set (item);
			return item;
		}

		/// <summary>The item of this name, as the operation type takes it, cached once read; null when none has it.</summary>
		public static Item GetByName (this CacheEntityCollection<Item> cache, string name, OperationType operationType)
		{
			Item item = Item.GetByName (name)?.GetForOperationType (operationType);
			cache.Set (item);
			return item;
		}
	}
}
