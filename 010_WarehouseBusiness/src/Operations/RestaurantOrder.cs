using System.ComponentModel;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Operations
{
	/// <summary>Where a restaurant order's line was ordered from.</summary>
	public enum RestaurantOrderSource
	{
		/// <summary>Chosen from the items' menu on the order screen.</summary>
		MENU,
		/// <summary>Asked for from outside the order screen (a guest's request).</summary>
		REQUEST
	}

	public class RestaurantOrderDetail : OperationDetail, INotifyPropertyChanged
	{
		public RestaurantOrderDetail ()
		{
		}

		/// <summary>Whether a price rule added the line; this core's rules change lines and add none.</summary>
		public bool IsAddedByPriceRule => false;

		/// <summary>A line with the item, quantity and prices of another operation's line.</summary>
		public RestaurantOrderDetail (OperationDetail detail)
		{
			Populate (detail, true);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>The combo the line belongs to, numbered within its order (0: none); kept in ComboID.</summary>
		public long ComboId { get; set; }
		/// <summary>For a part of a combo, the combo set (an items tag) it was chosen from; 0 for the combo's head line. Kept in ComboSetID.</summary>
		public long ComboSetId { get; set; }

		/// <summary>The kind of operation the line was ordered in (a to-go order, a return ...).</summary>
		public OperationType OperationType { get; set; } = OperationType.RestaurantOrder;

		/// <summary>The quantity the line has in the database; 0 for a line not saved.</summary>
		public double QuantityDB { get; set; }

		public RestaurantOrderSource RestaurantOrderSource { get; set; } = RestaurantOrderSource.MENU;

		/// <summary>Whether the stock at the order's location was short of the line the last time it was checked.</summary>
		public bool InsufficientAvailability { get; set; }

		public ItemType ItemType => Item?.Type ?? ItemType.None;

		/// <summary>The items tags of the modifiers the line's item takes.</summary>
		public ItemsTag [] GetAllModifierClasses ()
		{
			return ItemsTag.GetAllForItem (ItemId).Where (t => t.Type == GroupType.Modifiers).ToArray ();
		}

		/// <summary>The modifiers of the class (items tag): the other items marked with it.</summary>
		public List<Item> GetModifiers (long modifierClassId)
		{
			return GetTagItems (modifierClassId);
		}

		/// <summary>The combo sets (items tags) the parts of the line's combo item are chosen from.</summary>
		public ItemsTag [] GetAllComboSets ()
		{
			return (ItemType & ItemType.Combo) == 0 ? new ItemsTag [0] :
				ItemsTag.GetAllForItem (ItemId).Where (t => t.Type != GroupType.Modifiers).ToArray ();
		}

		/// <summary>The items the combo set offers as parts of the line's combo.</summary>
		public List<Item> GetComboIngredients (long comboSetId)
		{
			return GetTagItems (comboSetId);
		}

		private List<Item> GetTagItems (long tagId)
		{
			return Item.GetAll (null, new [] { tagId }, false, false, true).Where (i => i.Id != ItemId).ToList ();
		}

		/// <summary>Whether what the stock lacks of the line's item may be produced from its recipe when it is sold.</summary>
		public bool CheckAutoProduceItemAllowed ()
		{
			return Item != null && !Item.IsManualProductionOnly;
		}

		/// <summary>Whether the line's item is weighed: it is sold by a weight unit.</summary>
		public bool CheckMeasuringWeightIsAvailable ()
		{
			string unit = MUnitName?.Trim ().ToLowerInvariant ();
			return unit == "kg" || unit == "g" || unit == "gr" || unit == "lb";
		}

		/// <summary>
		/// Marks the line short (InsufficientAvailability) when the stock at the location is less than what
		/// the order's lines of the item take. With <paramref name="onlyNewQuantity"/> a saved line counts
		/// only what it added since it was saved; <paramref name="allowNegative"/> ignores the shortage as
		/// negative availability does.
		/// </summary>
		public void CheckForInsufficiency (RestaurantOrder order, long locationId, bool disallowShortage, bool onlyNewQuantity = true, bool allowNegative = false)
		{
			if (ItemId < 0 || Item == null || Item.IsNonInventory || allowNegative ||
				BusinessDomain.AppConfiguration.AllowNegativeAvailability && !disallowShortage) {
				InsufficientAvailability = false;
				return;
			}

			double needed = order.Details.Where (d => d.ItemId == ItemId)
				.Sum (d => onlyNewQuantity ? d.Quantity - d.QuantityDB : d.Quantity);
			InsufficientAvailability = needed > 0 && Item.GetAvailability (ItemId, locationId) < needed;
		}

		/// <summary>Whether the price of the line may be typed in on the quick sale: it was typed in already, or its item has no price.</summary>
		public bool CanChangePriceFromQuickSale ()
		{
			return ManualSalePrice || OriginalPriceOut.IsZero ();
		}

		internal void OnPropertyChanged (string name)
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (name));
		}

		/// <summary>The quantity the line was given when it was added.</summary>
		public double MaxQuantity { get; set; }
		/// <summary>Whether the line's discount was set by hand.</summary>
		public bool ManualDiscount { get; set; }

		public double OriginalPriceOutPlusVAT => Currency.Round (OriginalPriceOut * (1 + VatRate / 100), PriceType.Sale);
		public double OriginalTotal => Currency.Round (Quantity * OriginalPriceOut, TotalsPriceType);

		/// <summary>The price without VAT of a price with VAT, by the line's VAT rate.</summary>
		public double SetWithVAT (double priceWithVAT)
		{
			return priceWithVAT / (1 + VatRate / 100);
		}

		/// <summary>The discount, in percent, that brings the line's price with VAT down to <paramref name="priceWithVAT"/>; 0 for a line of no price.</summary>
		public double CalculateDiscountPercent (double priceWithVAT)
		{
			double original = OriginalPriceOutPlusVAT;
			return original.IsZero () ? 0 : (1 - priceWithVAT / original) * 100;
		}

		public DateTime? GetDateTimePropertyValue (string key)
		{
			return new OperationProperty { StringValue = GetStringPropertyValue (key) }.DateValue;
		}
	}

	/// <summary>
	/// A table's order, open until it is paid: it is kept with its lines but moves no stock,
	/// which leaves with the sale the order becomes.
	/// </summary>
	public partial class RestaurantOrder : OperationWithPropertiesBase<RestaurantOrderDetail>
	{
		public RestaurantOrder ()
		{
			operationType = OperationType.RestaurantOrder;
		}

		protected override int Sign => 0;

		/// <summary>Raised when a value kept beside the order changes.</summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Whether discounts are shared out by the lines' totals with VAT: where prices include VAT.</summary>
		public bool BaseDiscountOnPricePlusVAT => BusinessDomain.AppConfiguration.VATIncluded;

		public override bool SetPropertyValue (string key, object value, bool logChange = true, bool save = false)
		{
			bool changed = base.SetPropertyValue (key, value, logChange, save);
			if (changed)
				PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (key));
			return changed;
		}

		/// <summary>Reads again the values kept beside the order, dropping those not saved.</summary>
		public void ReLoadAllProperties ()
		{
			Properties.Clear ();
			LoadAllProperties ();
		}

		/// <summary>The order the finishing steps save: this one.</summary>
		public RestaurantOrder GetRestaurantOrder ()
		{
			return this;
		}

		/// <summary>Whether the other order is this one with the same lines (items and quantities).</summary>
		public bool Compare (RestaurantOrder other)
		{
			return other.Id == Id && other.Details.Count == details.Count &&
				details.Zip (other.Details, (a, b) => a.ItemId == b.ItemId && a.Quantity.IsEqualTo (b.Quantity)).All (same => same);
		}

		/// <summary>
		/// The lines with a quantity: the new ones, or all with <paramref name="includeSaved"/>; with
		/// <paramref name="includeZeroQuantity"/> also those whose quantity was taken to zero.
		/// </summary>
		public List<RestaurantOrderDetail> FilterDetails (bool includeSaved, bool includeZeroQuantity)
		{
			return details.Where (d => (includeSaved || d.DetailId < 0) && (includeZeroQuantity || !Number.IsZero (d.Quantity))).ToList ();
		}

		/// <summary>Puts each increment of a line's item (Item.QuantityIncrement) on a line of its own, the combos' lines aside.</summary>
		public void SplitQuantityIncrements ()
		{
			foreach (RestaurantOrderDetail detail in details.ToList ()) {
				double increment = detail.Item?.QuantityIncrement ?? 0;
				if (detail.ComboId != 0 || increment <= 0)
					continue;

				int index = details.IndexOf (detail);
				while (detail.Quantity > increment && !detail.Quantity.IsEqualTo (increment)) {
					var part = (RestaurantOrderDetail) detail.Clone ();
					part.QuantityDB = 0;
					part.Quantity = increment;
					detail.Quantity -= increment;
					details.Insert (++index, part);
				}
			}
		}

		/// <summary>Takes out a line added since the order was read (one a price rule refused).</summary>
		public void RemoveNewDetail (RestaurantOrderDetail detail)
		{
			if (detail.DetailId < 0)
				details.Remove (detail);
		}

		/// <summary>Marks the lines the stock at the location is short of (RestaurantOrderDetail.InsufficientAvailability).</summary>
		public void CheckForInsufficiency (long locationId)
		{
			foreach (RestaurantOrderDetail detail in details)
				detail.CheckForInsufficiency (this, locationId, false);
		}

		/// <summary>Saves the order's values (the number of people) without its lines.</summary>
		public new void CommitProperties (bool operationExisted, bool completelyReturned)
		{
			base.CommitProperties (operationExisted, completelyReturned);
		}

		/// <summary>
		/// Whether the order was saved by someone else since it was read: its stored lines are not the
		/// ones read (by row and quantity). When it was not, <paramref name="commit"/> runs, in one
		/// transaction with the check when <paramref name="inTransaction"/>.
		/// </summary>
		public bool CheckForSavedModification (Action commit = null, bool inTransaction = false)
		{
			using (var transaction = inTransaction ? new DbTransaction (BusinessDomain.DataAccessProvider) : null) {
				if (id > 0) {
					var stored = BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<long, double>> (
						"SELECT ID, Qtty FROM operations WHERE OperType = @type AND Acct = @id ORDER BY ID",
						new DbParam ("type", operationType), new DbParam ("id", id));
					var read = details.Where (d => d.DetailId > 0).OrderBy (d => d.DetailId).ToList ();
					if (stored.Count != read.Count || stored.Zip (read, (s, d) => s.Value1 == d.DetailId && s.Value2.IsEqualTo (d.QuantityDB)).Any (same => !same))
						return true;
				}

				commit?.Invoke ();
				transaction?.Complete ();
				return false;
			}
		}

		/// <summary>
		/// Shares the discount (an amount) out over the lines by their totals before discount (with VAT
		/// where BaseDiscountOnPricePlusVAT): each line's discount in percent, at most 100. What could
		/// not be shared out is left in <paramref name="discount"/>.
		/// </summary>
		public double [] CalculateDistributedDiscount (ref double discount)
		{
			double [] bases = details.Select (d => BaseDiscountOnPricePlusVAT ? d.OriginalTotalPlusVAT : d.OriginalTotal).ToArray ();
			double sum = bases.Sum ();
			var percents = new double [bases.Length];
			double shared = 0;
			for (int i = 0; i < bases.Length; i++) {
				if (bases [i] <= 0 || sum <= 0)
					continue;
				percents [i] = Math.Min (100, Math.Round (discount / sum * 100, 2));
				shared += bases [i] * percents [i] / 100;
			}
			discount = Currency.Round (discount - shared, TotalsPriceType);
			return percents;
		}

		/// <summary>Gives each line the discount in percent that CalculateDistributedDiscount worked out for it.</summary>
		public void ApplyDistributedDiscount (double [] discounts)
		{
			for (int i = 0; i < discounts.Length && i < details.Count; i++) {
				details [i].ManualDiscount = true;
				details [i].SetDiscount (discounts [i]);
			}
		}

		/// <summary>Reads the lines with their combos, and the quantities they have in the database.</summary>
		protected override void LoadDetailsInternal (bool loadCorrections)
		{
			base.LoadDetailsInternal (loadCorrections);
			Dictionary<long, ObjectsContainer<long, long, long>> combos = BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<long, long, long>> (
					"SELECT ID, ComboID, ComboSetID FROM operations WHERE OperType = @type AND Acct = @id AND ComboID IS NOT NULL",
					new DbParam ("type", operationType), new DbParam ("id", id))
				.ToDictionary (c => c.Value1);
			foreach (RestaurantOrderDetail detail in details) {
				detail.QuantityDB = detail.Quantity;
				if (combos.TryGetValue (detail.DetailId, out var combo)) {
					detail.ComboId = combo.Value2;
					detail.ComboSetId = combo.Value3;
				}
			}
		}

		/// <summary>Saves the order with its lines, and the combo each line belongs to.</summary>
		public override void Commit ()
		{
			using (var transaction = new DbTransaction (BusinessDomain.DataAccessProvider)) {
				base.Commit ();
				foreach (RestaurantOrderDetail detail in details) {
					detail.QuantityDB = detail.Quantity;
					if (detail.ComboId != 0)
						BusinessDomain.DataAccessProvider.ExecuteNonQuery ("UPDATE operations SET ComboID = @combo, ComboSetID = @set WHERE ID = @id",
							new DbParam ("combo", detail.ComboId), new DbParam ("set", detail.ComboSetId), new DbParam ("id", detail.DetailId));
				}
				transaction.Complete ();
			}
		}

		public static RestaurantOrder GetById (long id)
		{
			return GetById<RestaurantOrder> (OperationType.RestaurantOrder, id);
		}

		private bool vatExempt;

		/// <summary>The fiscal receipt printed for the order, as a sale's.</summary>
		public ECRReceipt Receipt { get; set; }

		/// <summary>Whether the order's lines were read, so that it is not read again.</summary>
		public bool DetailsLoaded { get; set; }

		/// <summary>The open orders, of a table, a customer and a waiter where they are given.</summary>
		public static LazyListModel<RestaurantOrder> Get (long? locationId = null, long? partnerId = null, long? userId = null)
		{
			return new LazyListModel<RestaurantOrder> (() => BusinessDomain.DataAccessProvider.ExecuteList<long> (
					@"SELECT DISTINCT Acct FROM operations WHERE OperType = @type AND (@location IS NULL OR ObjectID = @location)
  AND (@partner IS NULL OR PartnerID = @partner) AND (@user IS NULL OR UserID = @user) ORDER BY Acct",
					new DbParam ("type", OperationType.RestaurantOrder), new DbParam ("location", locationId),
					new DbParam ("partner", partnerId), new DbParam ("user", userId))
				.Select (GetById).Where (o => o != null));
		}

		/// <summary>Takes the header of the other order: its table, customer, waiters, dates and note.</summary>
		public void Populate (RestaurantOrder other)
		{
			PartnerId = other.PartnerId;
			PartnerName = other.PartnerName;
			LocationId = other.LocationId;
			Location = other.Location;
			UserId = other.UserId;
			UserName = other.UserName;
			LoggedUserId = other.LoggedUserId;
			LoggedUserName = other.LoggedUserName;
			Date = other.Date;
			TimeStamp = other.TimeStamp;
			Note = other.Note;
			vatExempt = other.vatExempt;
		}

		/// <summary>Makes every line, and the lines added later, exempt of VAT or not.</summary>
		public void SetVATExempt (bool value)
		{
			vatExempt = value;
			foreach (RestaurantOrderDetail detail in details)
				detail.SetVATExempt (value);
		}

		public override RestaurantOrderDetail AddNewDetail ()
		{
			RestaurantOrderDetail detail = base.AddNewDetail ();
			detail.SetVATExempt (vatExempt);
			return detail;
		}

		/// <summary>
		/// Copies of the lines: without the ones of no quantity unless asked, with positive
		/// quantities when the sign is ignored, and with the lines of the same item, price, discount
		/// and note made one when combined (combo lines stay as they are).
		/// </summary>
		public List<RestaurantOrderDetail> GetCombinedDetails (bool combine, bool includeZeroQuantity, bool ignoreSign)
		{
			var result = new List<RestaurantOrderDetail> ();
			foreach (RestaurantOrderDetail detail in details) {
				if (!includeZeroQuantity && Number.IsZero (detail.Quantity))
					continue;

				var copy = (RestaurantOrderDetail) detail.Clone ();
				if (ignoreSign)
					copy.Quantity = Math.Abs (copy.Quantity);
				RestaurantOrderDetail same = combine && !ComboLine (detail) ? result.FirstOrDefault (d => !ComboLine (d) &&
					d.ItemId == copy.ItemId && d.PriceOut.IsEqualTo (copy.PriceOut) && d.Discount.IsEqualTo (copy.Discount) && d.Note == copy.Note) : null;
				if (same != null)
					same.Quantity += copy.Quantity;
				else
					result.Add (copy);
			}
			return result;
		}

		private bool ComboLine (OperationDetail detail)
		{
			return detail.IsComboChild || details.Any (d => d.ParentIdent == detail.OperationDetailIdent ||
				detail.DetailId > 0 && d.ParentDetailId == detail.DetailId);
		}

		/// <summary>The sale the order becomes: its header and its lines that have a quantity.</summary>
		/// <param name="preview">Whether the sale is only shown or printed; it is never saved here.</param>
		public Sale CreateSale (bool preview = false)
		{
			return ToSale (details.Where (d => !Number.IsZero (d.Quantity)));
		}

		/// <summary>The largest discount, in percent, a line of the order takes without a confirmation:
		/// the maximum allowed discount of the order's user (all of it when the user is not found).</summary>
		public double GetMaxDiscount (RestaurantOrderDetail detail)
		{
			User user = User.GetById (UserId);
			return user?.MaxAllowedDiscount ?? 100;
		}

		/// <summary>The sale of what was added to the order since it was saved, or of all of it for a printout.</summary>
		public Sale CreateDeltaSale (bool countAllForPrint)
		{
			return ToSale (details.Where (d => !Number.IsZero (d.Quantity) && (countAllForPrint || d.DetailId < 0)));
		}

		private Sale ToSale (IEnumerable<RestaurantOrderDetail> lines)
		{
			var sale = new Sale {
				PartnerId = PartnerId, LocationId = LocationId, UserId = UserId, LoggedUserId = LoggedUserId,
				Date = Date, TimeStamp = TimeStamp, Note = Note
			};
			foreach (RestaurantOrderDetail line in lines) {
				SaleDetail detail = sale.AddNewDetail ();
				detail.AssignItem (line.Item);
				detail.Quantity = line.Quantity;
				detail.PriceIn = line.PriceIn;
				detail.PriceOut = line.PriceOut;
				detail.VATIn = line.VATIn;
				detail.VATOut = line.VATOut;
				detail.OriginalPriceOut = line.OriginalPriceOut;
				detail.Discount = line.Discount;
				detail.Note = line.Note;
				detail.LotId = line.LotId;
				detail.Lot = line.Lot;
			}
			return sale;
		}
	}
}
