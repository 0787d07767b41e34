using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Restaurant.Guest;

namespace Warehouse.Business.Capture
{
	/// <summary>
	/// Reads and saves the item card (the kitchen staff's half of Goods/Products). Barcodes, names,
	/// prices and the catalogue. Not stock: that has its own screen
	/// (<see cref="StockCountService"/>) and its own path through the programme.
	///
	/// The existing-item checks (same name, same code, same barcode) live in
	/// <c>goods.cs SaveItemData</c>, and the web repeats them here, reporting the first one that fails.
	///
	/// The cost never leaves this class for a user who may not have it: <c>HideItemsPurchasePrice</c>
	/// turns it off with the rest of the routine, and a request that names one anyway is ignored
	/// rather than refused — the web page hides the boxes, and a page that only LOOKS as if it hides
	/// them must not be the thing keeping the figure secret.
	/// </summary>
	public static class ItemsService
	{
		/// <summary>The same three rights the goods card reads.</summary>
		public const string ViewRestriction = "mnuEditGoods";
		public const string CreateRestriction = "mnuEditGoodsbtnNew";
		public const string EditRestriction = "mnuEditGoodsbtnEdit";

		static DataProvider Db { get { return BusinessDomain.DataAccessProvider; } }

			/// <summary>The page's boxes — the groups with their chain written out in full, the VAT groups, the price lists, and the units the kitchen staff may type into the unit box.</summary>
		public static ItemCatalog Catalog(long userId, Func<string, bool> allowed)
		{
			User user = User.Cache.GetById(userId);
			ConfigurationHolder configuration = BusinessDomain.AppConfiguration;

			var catalog = new ItemCatalog
			{
				DefaultGroupId = 1L,
				DefaultVatGroupId = VATGroup.DefaultVATGroupId,
				VatIncluded = configuration.VATIncluded,
				HideCost = user != null && user.HideItemsPurchasePrice,
				AutoCodes = configuration.AutoGenerateItemCodes,

				CanView = allowed(ItemsService.ViewRestriction),
				CanCreate = allowed(ItemsService.CreateRestriction),
				CanEdit = allowed(ItemsService.EditRestriction),
			};

			// Every group with its path written out, one line each, in alphabetical order
			List<GuestMenuGroup> loaded = GuestCatalog.LoadGroups();
			// Grouped by id so a group loaded twice does not throw on the duplicate key; the first
			// copy is the one the path reads.
			var byId = loaded.GroupBy(g => g.Id).ToDictionary(g => g.Key, g => g.First());
			foreach (GuestMenuGroup group in loaded)
				catalog.Groups.Add(new ItemGroupOption { Id = group.Id, Name = GroupPath(group, byId) });

			catalog.Groups = catalog.Groups.OrderBy(g => g.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

			// The VAT rates are what the prices are multiplied by — the web's sale price box shows the
			// gross figure the stored net price plus the help could turn into.
			foreach (VATGroup vat in VATGroup.GetAll())
				catalog.VatGroups.Add(new ItemVatOption { Id = vat.Id, Name = vat.Name, Rate = vat.VatValue });

			foreach (MesUnit unit in MesUnit.GetAll())
				if (!string.IsNullOrWhiteSpace(unit.Name)) catalog.Units.Add(unit.Name);

			catalog.PriceFields.Add(new ItemPriceField { Key = "Retail", Label = Label(configuration.RetailPriceGroupName, Translator.GetString("Retail price")) });
			catalog.PriceFields.Add(new ItemPriceField { Key = "Wholesale", Label = Label(configuration.WholesalePriceGroupName, Translator.GetString("Wholesale price")) });

			string[] groups =
			{
				configuration.PriceGroup1Name, configuration.PriceGroup2Name, configuration.PriceGroup3Name, configuration.PriceGroup4Name,
				configuration.PriceGroup5Name, configuration.PriceGroup6Name, configuration.PriceGroup7Name, configuration.PriceGroup8Name,
			};
			for (int i = 0; i < groups.Length; i++)
				if (!string.IsNullOrWhiteSpace(groups[i]))
					catalog.PriceFields.Add(new ItemPriceField { Key = "Group" + (i + 1), Label = groups[i] });

			return catalog;
		}

		static string Label(string configured, string fallback)
		{
			return string.IsNullOrWhiteSpace(configured) ? fallback : configured;
		}

		// The full path — 'Food / Soups / Spirits', at most 16 parents deep.
		static string GroupPath(GuestMenuGroup group, Dictionary<long, GuestMenuGroup> byId)
		{
			var names = new List<string> { group.Name };
			GuestMenuGroup current = group;
			// Climbs at most 16 parents, so a loop in the parent links ends instead of spinning; a
			// parent id that is 0 or not in the map ends the chain there.
			for (int safety = 0; safety < 16 && current.ParentId != 0 && byId.TryGetValue(current.ParentId, out current); safety++)
				names.Insert(0, current.Name);
			return string.Join(" / ", names);
		}

		// Maps the price field keys to the programme's price groups.
		static PriceGroup PriceGroupOf(string key)
		{
			switch (key)
			{
				case "Wholesale": return PriceGroup.WholesalePrice;
				case "Retail": return PriceGroup.RetailPrice;
				case "Group1": return PriceGroup.PriceGroup1;
				case "Group2": return PriceGroup.PriceGroup2;
				case "Group3": return PriceGroup.PriceGroup3;
				case "Group4": return PriceGroup.PriceGroup4;
				case "Group5": return PriceGroup.PriceGroup5;
				case "Group6": return PriceGroup.PriceGroup6;
				case "Group7": return PriceGroup.PriceGroup7;
				case "Group8": return PriceGroup.PriceGroup8;
				default: throw new CaptureException(Translator.GetString("This price list does not exist."));
			}
		}

		/// <summary>One item — everything the card boxes read. Null when the id does not exist or the item has been deleted.</summary>
		public static ItemDetail Detail(long itemId, long userId)
		{
			Item item = Db.GetItemById<Item>(itemId);
			if (item == null || item.Deleted) return null;

			User user = User.Cache.GetById(userId);
			bool hideCost = user != null && user.HideItemsPurchasePrice;
			long lockedLocation = user?.LockedLocationId ?? 0;

			VATGroup vat = item.GetVATGroup();
			double vatRate = vat == null ? 0.0 : vat.VatValue;
			bool vatIncluded = BusinessDomain.AppConfiguration.VATIncluded;

			var detail = new ItemDetail
			{
				Id = item.Id,
				Code = item.Code ?? string.Empty,
				Name = item.Name ?? string.Empty,
				Name2 = item.Name2 ?? string.Empty,
				Description = item.Description ?? string.Empty,

				Barcode1 = item.BarCode ?? string.Empty,
				Barcode2 = item.BarCode2 ?? string.Empty,
				Barcode3 = item.BarCode3 ?? string.Empty,
				Catalog1 = item.Catalog ?? string.Empty,
				Catalog2 = item.Catalog2 ?? string.Empty,
				Catalog3 = item.Catalog3 ?? string.Empty,

				MUnit = item.MUnit ?? string.Empty,
				MUnit2 = item.MUnit2 ?? string.Empty,
				Ratio = item.MUnitRatio,
				MinQuantity = item.MinimalQuantity,
				NominalQuantity = item.NominalQuantity,

				GroupId = Math.Abs(item.GroupId),
				VatGroupId = item.VatGroupId,
				VatRate = vatRate,
				Inventory = (item.Type & ItemType.Service) == 0,
				HasImage = ItemImage.Get(item.Id, 0, true) != null,
			};
			detail.GroupName = GroupPathOf(detail.GroupId);

			// Every price list, NOT just the two button columns, each shown as a gross price
			foreach (ItemPriceField field in Catalog(userId, _ => false).PriceFields)
				detail.Prices[field.Key] = GuestCatalog.GrossPrice(item.GetPriceGroupPrice(PriceGroupOf(field.Key)), vatRate, vatIncluded);

			// The cost is the purchase routine's concern — and even when the screen would have it,
			// the margin is what the cost is worth, not a second way to leak the figure
			if (!hideCost)
			{
				detail.Cost = Math.Round(item.Cost, 4);
				// Markup and margin are taken on the net retail price. With a gross of 120 at 20%
				// VAT the net is 100; a cost of 80 then gives a markup of 25% and a margin of 20%.
				double salePrice = PriceWithoutVat(detail.Prices.TryGetValue("Retail", out double retail) ? retail : 0.0, vatRate);
				// Zero or negative cost skips both figures, so there is no division by zero and
				// they stay unset.
				if (item.Cost > 0.0)
				{
					detail.MarkupPercent = Math.Round((salePrice - item.Cost) / item.Cost * 100.0, 2);
					// Margin is left null when the net sale price is not positive, since it would
					// divide by it.
					detail.MarginPercent = salePrice > 0.0 ? Math.Round((salePrice - item.Cost) / salePrice * 100.0, 2) : (double?)null;
				}
			}

			if (detail.Inventory) LoadStock(detail, lockedLocation);
			LoadHistory(detail, hideCost, lockedLocation);

			return detail;
		}

		/// <summary>The group's path the moment the detail is read — the same chain <see cref="GroupPath"/> writes, looked up again because the card's detail has to carry it.</summary>
		static string GroupPathOf(long groupId)
		{
			var byId = GuestCatalog.LoadGroups().GroupBy(g => g.Id).ToDictionary(g => g.Key, g => g.First());
			GuestMenuGroup group;
			// A group id missing from the loaded list gives an empty path instead of an error.
			return byId.TryGetValue(groupId, out group) ? GroupPath(group, byId) : string.Empty;
		}

		// The sale price without VAT, whatever the box's own convention is
		static double PriceWithoutVat(double gross, double vatRate)
		{
			return gross / (1.0 + vatRate / 100.0);
		}

		static void LoadStock(ItemDetail detail, long lockedLocation)
		{
			using (var reader = Db.ExecuteReader(
				"SELECT o.ID AS LocationId, COALESCE(o.Name, '') AS Name, SUM(s.Qtty) AS Qtty " +
				"FROM store s INNER JOIN objects o ON o.ID = s.ObjectID " +
				"WHERE s.GoodID = @item GROUP BY o.ID, o.Name ORDER BY o.Name",
				new DbParam("item", detail.Id)))
			{
				while (reader.Read())
				{
				// A user locked to a store is given THAT store's figure only
				if (lockedLocation > 0 && GuestDb.Long(reader, "LocationId") != lockedLocation) continue;
				double quantity = Math.Round(GuestDb.Double(reader, "Qtty"), 4);
				// Rows that round to zero are dropped, so a store whose stock has been used up
				// does not show as an empty line.
				if (Math.Abs(quantity) < 0.000000001) continue;
				detail.Stock.Add(new ItemStockRow { Location = GuestDb.Text(reader, "Name"), Quantity = quantity });
				}
			}
			// The total is the sum of the rows that stayed after both filters, so a locked user
			// sees only their own store's total.
			detail.TotalStock = Math.Round(detail.Stock.Sum(s => s.Quantity), 4);
		}

		static void LoadHistory(ItemDetail detail, bool hideCost, long lockedLocation)
		{
			// A user who may not see cost gets no purchase rows at all, because their prices are
			// the cost.
			detail.Purchases = hideCost ? new List<ItemHistoryRow>() : History(detail.Id, (int)OperationType.Buying, cost: true, lockedLocation: lockedLocation);
			detail.Sales = History(detail.Id, (int)OperationType.Selling, cost: false, lockedLocation);
		}

		// The last five rows of the item's own chain: `operations` carries the good, the document,
		// the partner of the store it came from or went to
		static List<ItemHistoryRow> History(long itemId, int operationType, bool cost, long lockedLocation)
		{
			var rows = new List<ItemHistoryRow>();
			using (var reader = Db.ExecuteReader(
				"SELECT op.Date AS OpDate, op.Acct AS Acct, COALESCE(p.Company, '') AS Partner, COALESCE(o.Name, '') AS Location, " +
				"op.ObjectID AS LocationId, op.Qtty AS Qtty, op.PriceIn AS PriceIn, op.PriceOut AS PriceOut, op.VATOut AS VatOut " +
				"FROM operations op LEFT JOIN partners p ON p.ID = op.PartnerID LEFT JOIN objects o ON o.ID = op.ObjectID " +
				"WHERE op.OperType = @type AND op.GoodID = @item AND op.Acct > 0 AND op.Qtty <> 0 " +
				"ORDER BY op.Date DESC, op.ID DESC",
				new DbParam("type", operationType), new DbParam("item", itemId)))
			{
				// Rows come newest first, ordered by date and then id. Reading stops once five are
				// kept; rows skipped for another store do not count toward the five.
				while (reader.Read() && rows.Count < 5)
				{
					// A user locked to a store is shown the documents OF that store only
					if (lockedLocation > 0 && GuestDb.Long(reader, "LocationId") != lockedLocation) continue;
					// the price the row actually moved at — the purchase's own at the cost, the sale's on the till
					double price = cost
						? GuestDb.Double(reader, "PriceIn")
						: GuestDb.Double(reader, "PriceOut") + (BusinessDomain.AppConfiguration.VATIncluded ? 0.0 : GuestDb.Double(reader, "VatOut"));
					rows.Add(new ItemHistoryRow
					{
						Date = Convert.ToDateTime(reader.GetValue(reader.GetOrdinal("OpDate"))),
						Number = Operation.GetFormattedOperationNumber(GuestDb.Long(reader, "Acct")),
						Partner = GuestDb.Text(reader, "Partner"),
						Location = GuestDb.Text(reader, "Location"),
						Quantity = Math.Round(GuestDb.Double(reader, "Qtty"), 4),
						Price = Math.Round(price, 4),
					});
				}
			}
			return rows;
		}

		/// <summary>Saves the card — an existing item, or a new one the caller's right says it may create.</summary>
		public static ItemDetail Save(long userId, ItemSaveRequest request)
		{
			if (request == null) throw new CaptureException(Translator.GetString("There is nothing to save."));

			User user = User.Cache.GetById(userId);
			if (user == null) throw new CaptureException(Translator.GetString("The user does not exist."));
			bool hideCost = user.HideItemsPurchasePrice;

			// One process-wide lock around the duplicate checks and the commit, so two saves in
			// this process cannot both pass the name, code or barcode check and then both write
			// the same value.
			lock (ItemsService.saving)
			{
				// Any id of zero or below means a new item; it starts in group 1 with the default
				// VAT group, the same as the catalogue's defaults.
				bool isNew = request.Id <= 0;
				Item item;
				if (isNew)
				{
					item = new Item { GroupId = 1, VatGroupId = VATGroup.DefaultVATGroupId };
				}
				else
				{
					item = Db.GetItemById<Item>(request.Id);
					if (item == null || item.Deleted) throw new CaptureException(Translator.GetString("The item does not exist any more."));
				}

				// — the checks the Windows path makes (goods.cs SaveItemData) —
				string name = Clean(request.Name, 255);
				if (name.Length == 0) throw new CaptureException(Translator.GetString("Item name cannot be empty!"));

				string code = Clean(request.Code, 255);
				string barcode1 = Clean(request.Barcode1, 255);
				string barcode2 = Clean(request.Barcode2, 255);
				string barcode3 = Clean(request.Barcode3, 255);

				// These checks compare against item.Id, so a new item clashes with any match,
				// while an existing item may keep its own name, code and barcodes.
				Item byName = Item.GetByName(name);
				if (byName != null && byName.Id != item.Id)
					throw new CaptureException(string.Format(Translator.GetString("Item with the name \"{0}\" already exists!"), name));

				// An empty code is not checked, so many items can have no code.
				if (code.Length > 0)
				{
					Item byCode = Item.GetByCode(code, false);
					if (byCode != null && byCode.Id != item.Id)
						throw new CaptureException(string.Format(Translator.GetString("Item with the code \"{0}\" already exists."), code));
				}

				var barcodes = new[] { barcode1, barcode2, barcode3 }.Where(c => c.Length > 0).ToList();
				// Empty barcode boxes are removed first, so two blanks do not count as a repeat;
				// the comparison is ordinal, so letter case matters.
				if (barcodes.Count != barcodes.Distinct(StringComparer.Ordinal).Count())
					throw new CaptureException(Translator.GetString("The barcodes of an item cannot repeat."));

				foreach (string barcode in barcodes)
				{
					Item byBarcode = Item.GetByBarCode(barcode);
					if (byBarcode != null && byBarcode.Id != item.Id)
						throw new CaptureException(string.Format(Translator.GetString("The barcode \"{0}\" already exists."), barcode));
				}

				// A VAT group id of zero or below keeps the item's current group, but that group
				// is still checked to exist.
				if (VATGroup.Cache.GetById(request.VatGroupId > 0 ? request.VatGroupId : item.VatGroupId) == null)
					throw new CaptureException(Translator.GetString("The VAT group does not exist."));

				if (request.GroupId > 0 && !GuestCatalog.LoadGroups().Any(g => g.Id == request.GroupId))
					throw new CaptureException(Translator.GetString("The group does not exist."));

				string unit = Clean(request.MUnit, 64);
				// A blank unit keeps the item's current unit, or the translated "pcs." when it has
				// none, so an item is never saved without a unit.
				if (unit.Length == 0) unit = string.IsNullOrWhiteSpace(item.MUnit) ? Translator.GetString("pcs.") : item.MUnit;

				item.Name = name;
				item.Name2 = Clean(request.Name2, 255);
				item.Code = code;
				item.BarCode = barcode1;
				item.BarCode2 = barcode2;
				item.BarCode3 = barcode3;
				item.Catalog = Clean(request.Catalog1, 255);
				item.Catalog2 = Clean(request.Catalog2, 255);
				item.Catalog3 = Clean(request.Catalog3, 255);
				item.Description = Clean(request.Description, 1000);
				item.MUnit = unit;
				item.MUnit2 = Clean(request.MUnit2, 64);

				// A request that omits the ratio keeps the one the item has, or 1 when it has none
				item.MUnitRatio = request.Ratio.HasValue && request.Ratio.Value > 0.0 ? request.Ratio.Value : (item.MUnitRatio > 0.0 ? item.MUnitRatio : 1.0);

				// The limits are amounts — a negative one is taken as zero
				if (request.MinQuantity.HasValue) item.MinimalQuantity = Math.Max(0.0, request.MinQuantity.Value);
				if (request.NominalQuantity.HasValue) item.NominalQuantity = Math.Max(0.0, request.NominalQuantity.Value);

				if (request.GroupId > 0) item.GroupId = request.GroupId;
				if (request.VatGroupId > 0) item.VatGroupId = request.VatGroupId;

				// the rate the prices are multiplied by — the one the item now carries, whether it was
				// changed just now or not; a missing group reads as 0%
				double vatRate = item.GetVATGroup()?.VatValue ?? 0.0;

				// A cost from a user without the right, or a negative cost, is ignored without any
				// error, so the save still goes through.
				if (!hideCost && request.Cost.HasValue && request.Cost.Value >= 0.0)
					item.Cost = request.Cost.Value;

				if (request.Prices != null)
					foreach (var price in request.Prices)
					{
						// NaN, negative values and anything over 10^12 are refused. The whole save
						// stops before commit, so no price from this request is stored.
						if (double.IsNaN(price.Value) || price.Value < 0.0 || price.Value > 1000000000000.0)
							throw new CaptureException(Translator.GetString("A price is not valid."));
						// An unknown price key throws here, partway through the loop, and still
						// before anything is committed.
						item.SetPriceGroupPrice(PriceGroupOf(price.Key), ToStored(price.Value, vatRate));
					}

				item.CommitChanges();

				ApplicationLogEntry.AddNew(string.Format(isNew ? Translator.GetString("Item {0} was created from the web by {1}.") : Translator.GetString("Item {0} was changed from the web by {1}."), item.Name, user.Name));

				// The item is read again after commit, so the caller gets what was stored,
				// rounding included.
				return Detail(item.Id, userId);
			}
		}

		// The box's own reading — the net price is what is stored
		static double ToStored(double gross, double vatRate)
		{
			// With VAT excluded, a gross of 121 at 21% is stored as 100 net. With VAT included,
			// the gross figure is stored as it is. Both go through sale-price rounding.
			return Currency.Round(BusinessDomain.AppConfiguration.VATIncluded ? gross : gross / (1.0 + vatRate / 100.0), PriceType.Sale);
		}

		static string Clean(string text, int max)
		{
			text = (text ?? string.Empty).Trim();
			// Trimmed first and then cut to max characters, so null becomes empty and overlong
			// text is cut rather than refused.
			return text.Length <= max ? text : text.Substring(0, max);
		}

		// The three reads and the three writes of one item are one click each — two connections
		// saving the same barcode through two different gates at once would both pass the check
		static readonly object saving = new object();
	}
}
