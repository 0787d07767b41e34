using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// One line of an operation: a quantity of an item at a price, with its VAT and discount.
	/// </summary>
	public partial class OperationDetail
	{
		// The columns of the waste and write-off reports with the reason of each line.
		public static Warehouse.Data.DbField WasteReasonNameField { get; } = new Warehouse.Data.DbField (Warehouse.Data.DataField.NotSet, "WasteReasonName");
		public static Warehouse.Data.DbField WriteOffReasonNameField { get; } = new Warehouse.Data.DbField (Warehouse.Data.DataField.NotSet, "WriteOffReasonName");

		public long Id { get; set; } = -1;
		public long ItemId { get; set; } = -1;
		protected double quantity;
		public double Quantity { get => quantity; set => quantity = value; }

		/// <summary>Whether the line's quantity is one its kind takes: more than zero; the kinds that take others override this.</summary>
		protected virtual bool ValidateQuantityValue ()
		{
			return quantity > 0;
		}

		/// <summary>Whether the line's quantity is one its kind takes.</summary>
		public bool ValidateQuantity () => ValidateQuantityValue ();
		public double PriceIn { get; set; }
		public double PriceOut { get; set; }
		/// <summary>The VAT of one unit at the purchase price.</summary>
		public double VATIn { get; set; }
		/// <summary>The VAT of one unit at the sale price.</summary>
		public double VATOut { get; set; }
		/// <summary>The discount in percent.</summary>
		public double Discount { get; set; }
		public string Lot { get; set; } = "NA";
		protected long lotId = Entities.Lot.DefaultId;
		public long LotId { get => lotId; set => lotId = value; }
		public string Note { get; set; }
		public OperationOption Options { get; set; }

		private Item item;
		private string itemName;
		private VATGroup vatGroup;
		protected bool? usePriceIn;

		public Item Item
		{
			get { return item ?? Item.Cache.GetById (ItemId); }
			set { item = value; }
		}

		public string ItemName
		{
			get { return itemName ?? Item?.Name; }
			set { itemName = value; }
		}

		public VATGroup VatGroup
		{
			get { return vatGroup ?? Item?.GetVATGroup (); }
			set { vatGroup = value; }
		}

		public long ItemGroupId { get; set; } = 1;
		/// <summary>The purchase price the line was first given.</summary>
		public double OriginalPriceIn { get; set; }
		/// <summary>The prices the line had before it was edited.</summary>
		public double OldPriceIn { get; set; }
		public double OldPriceOut { get; set; }

		/// <summary>
		/// The price the operation is valued at: the sale price, or the purchase price in a purchase
		/// and in a line set to use it.
		/// </summary>
		public virtual double Price => GetUsePriceIn () ? PriceIn : PriceOut;

		public virtual double VAT => GetUsePriceIn () ? VATIn : VATOut;

		/// <summary>Whether the line is valued at its purchase price.</summary>
		public virtual bool GetUsePriceIn ()
		{
			return usePriceIn ?? false;
		}

		/// <summary>Whether the line takes its lot from those in stock (LotsEvaluate) rather than bringing a new one.</summary>
		public virtual bool UsesSavedLots => false;

		/// <summary>When the line was saved.</summary>
		public DateTime CreatedAt => TimeStamp;

		/// <summary>Values the line at its purchase price, as goods that leave without a sale are.</summary>
		public void SetUsePriceIn (bool value)
		{
			usePriceIn = value;
		}

		/// <summary>Puts the lot on the line, with its dates and where it is kept.</summary>
		public void LotEvaluate (Lot lot)
		{
			LotId = lot.ID;
			Lot = lot.Name;
			ExpirationDate = lot.ExpirationDate;
			ProductionDate = lot.ProductionDate;
			LotLocation = lot.Location;
		}

		/// <summary>The dates of the line's lot and where it is kept, when the lot gives them.</summary>
		public DateTime? ExpirationDate { get; set; }
		public DateTime? ProductionDate { get; set; }
		public string LotLocation { get; set; }

		/// <summary>The price the line takes the item in at: its cost.</summary>
		public double GetItemPriceIn (Item item)
		{
			return item.Cost;
		}

		/// <summary>The VAT of one unit at the sale price, by the line's VAT group.</summary>
		public void VATEvaluate ()
		{
			VATOut = Currency.Round (PriceOut * (VatGroup?.VatValue ?? 0) / 100, PriceType.Sale);
		}

		/// <summary>
		/// Gives the line the purchase price it starts from, and its VAT. The purchase prices keep no
		/// price rules here, so <paramref name="checkForChange"/> changes nothing.
		/// </summary>
		public virtual void OriginalPriceInEvaluate (double value, Operation operation = null, bool checkForChange = false)
		{
			OriginalPriceIn = value;
			PriceIn = value;
			PriceInEvaluate ();
		}

		/// <summary>The VAT of one unit at the purchase price, by the line's VAT group.</summary>
		public void PriceInEvaluate ()
		{
			VATIn = Currency.Round (PriceIn * (VatGroup?.VatValue ?? 0) / 100, PriceType.Purchase);
		}

		public virtual PriceType TotalsPriceType => PriceType.SaleTotal;

		public double Total => Currency.Round (Quantity * Price, TotalsPriceType);

		public double TotalVAT => Currency.Round (Quantity * VAT, TotalsPriceType);

		public double TotalPlusVAT => Total + TotalVAT;
		public double TotalWithoutVAT => Total;

		/// <summary>
		/// Takes the item's prices and the VAT of its group for this line.
		/// </summary>
		public void ItemEvaluate (Item item)
		{
			ItemId = item.Id;
			PriceIn = item.Cost;
			PriceOut = item.RetailPrice;
			double rate = (item.GetVATGroup ()?.VatValue ?? 0) / 100;
			VATIn = Currency.Round (PriceIn * rate, PriceType.Purchase);
			VATOut = Currency.Round (PriceOut * rate, PriceType.Sale);
		}

		/// <summary>
		/// Takes the item the arguments give for this line, priced in their price group, with its
		/// purchase price (ResetPriceIn); false when there is no item.
		/// </summary>
		public virtual bool ItemEvaluate (ItemEvaluateArgs args)
		{
			var before = new BeforeItemEvaluateArgs (args.Item);
			BeforeItemEvaluate?.Invoke (this, before);
			if (before.Cancelled)
				return false;
			args.Item = before.Item;
			if (!ItemEvaluate (args.Item, args.PriceGroup))
				return false;

			var after = new AfterItemEvaluateArgs (args.Item, args);
			AfterItemPopulate?.Invoke (this, after);
			ResetPriceIn (args.Item, args);
			AfterItemEvaluate?.Invoke (this, after);
			args.EvaluatedQuantity = after.EvaluatedQuantity ?? args.EvaluatedQuantity;
			return true;
		}

		// The item types' rules (015's ItemTypeManagerBase) hook these for every line: BeforeItemEvaluate,
		// AfterItemPopulate and AfterItemEvaluate as a line takes an item, AfterPriceInEvaluate as its
		// purchase price changes.
		public static event EventHandler<BeforeItemEvaluateArgs> BeforeItemEvaluate;
		public static event EventHandler<AfterItemEvaluateArgs> AfterItemPopulate, AfterItemEvaluate;
		public static event EventHandler<AfterPriceInEvaluateArgs> AfterPriceInEvaluate;
		public static event EventHandler<OperationDetailArgs> OnQuickSaleChangePriceRequest, OnAutoProduceRequest, OnCheckPricesRequest, OnValidateQuantity, BeforeRemoved;
		public static event EventHandler OnSignReset;

		/// <summary>The type of the line's item.</summary>
		public ItemType ItemType => Item.Cache.GetById (ItemId)?.Type ?? ItemType.None;

		/// <summary>Whether a scale is connected to weigh the line's item on.</summary>
		public bool CheckMeasuringWeightIsAvailable () => BusinessDomain.DeviceManager?.ElectronicScaleConnected == true;

		/// <summary>How many of the item's units one unit of the line is, and the rate of the currency its prices are in.</summary>
		protected double measureRatio = 1;
		protected double currencyRate = 1;
		public double MeasureRatio => measureRatio;
		public double CurrencyRate => currencyRate;

		/// <summary>Gives the line the item's purchase price, in the line's unit and currency.</summary>
		protected virtual void ResetPriceIn (Item newItem, ItemEvaluateArgs args)
		{
			OriginalPriceInEvaluate (GetItemPriceIn (newItem) * measureRatio / currencyRate, args.Operation, args.CheckForPriceInChange);
		}

		/// <summary>The purchase price becomes the original one less the discount, with its VAT.</summary>
		protected virtual void OnAfterPriceInEvaluate (Operation operation, double oldOriginalPriceIn)
		{
			PriceIn = Currency.Round (OriginalPriceIn * (100 - Discount) / 100, PriceType.Purchase);
			PriceInEvaluate ();
			AfterPriceInEvaluate?.Invoke (this, new AfterPriceInEvaluateArgs (operation, oldOriginalPriceIn));
		}

		/// <summary>The purchase prices keep no check of their own here: a changed purchase price stays on the line only.</summary>
		protected virtual void CheckForPurchasePriceChange (Operation operation)
		{
		}

		/// <summary>Gives the line the discount: a line valued at its purchase price takes it off that price, another off its sale price.</summary>
		public void SetDiscount (double value)
		{
			Discount = value;
			if (GetUsePriceIn ())
				OnAfterPriceInEvaluate (null, OriginalPriceIn);
			else
				TotalEvaluate ();
		}

		/// <summary>The promotion that prices the line now, or null.</summary>
		public Promotion CurrentPromotion { get; private set; }

		/// <summary>
		/// Finds the promotion running at the location on the date (today when none is given) with
		/// a line of the item: the line takes that line's sale price, whatever its price group, with no discount of its own on it.
		/// </summary>
		public void CheckForActivePromotion (PriceGroup priceGroup, long locationId, DateTime? date)
		{
			Promotion promotion = Promotion.GetActive (ItemId, locationId, date ?? BusinessDomain.Today);
			PromotionDetail line = promotion?.Details.First (d => d.ItemId == ItemId);
			CurrentPromotion = promotion;
			PromotionForDetailHashCode = promotion == null ? 0 : promotion.Id.GetHashCode ();
			if (line == null)
				return;

			PriceOut = line.PriceOut;
			PriceOutEvaluate ();
		}

		private string mUnitName;
		private string itemCode;

		/// <summary>The unit the line is measured in: the one typed on it, else the item's.</summary>
		public string MUnitName
		{
			get { return mUnitName ?? Item?.MUnit; }
			set { mUnitName = value; }
		}

		/// <summary>The source document's item code and barcode of a line imported from an outside service; null for a line typed.</summary>
		public OperationDetailImportInfo ImportInfo { get; set; }

		/// <summary>The barcode and the catalog number of the line's item.</summary>
		public string ItemBarcode => Item?.BarCode;

		public string ItemCatalog => Item?.Catalog;

		public string ItemCode
		{
			get { return itemCode ?? Item?.Code; }
			set { itemCode = value; }
		}

		/// <summary>
		/// Takes the item for this line at its price in the price group, with its cost and the VAT
		/// of its group; false when there is no item.
		/// </summary>
		public bool ItemEvaluate (Item item, PriceGroup priceGroup, bool forWorksheet = false)
		{
			if (item == null)
				return false;

			ItemEvaluate (item);
			PriceOut = item.GetPriceGroupPrice (priceGroup);
			VATEvaluate ();
			return true;
		}

		/// <summary>
		/// Prices the line at the price group of the partner, or else of the location, then applies
		/// the rules whose conditions hold for the operation, the highest priority first.
		/// </summary>
		public void ApplyPriceRules (IEnumerable<PriceRule> rules, Operation operation, PriceGroup partnerPriceGroup, PriceGroup locationPriceGroup)
		{
			Item item = Item;
			if (item != null) {
				PriceOut = item.GetPriceGroupPrice (Operation.GetPriceGroup (partnerPriceGroup, locationPriceGroup));
				Discount = 0;
				VATEvaluate ();
			}

			foreach (PriceRule rule in rules.Where (r => r.Enabled).OrderByDescending (r => r.Priority))
				if (rule.CheckConditions (operation, this))
					foreach (PriceRuleAction action in rule.Actions)
						action.Apply (this);
		}

		private bool vatExempt;

		/// <summary>The row of the saved line; negative while it is not saved.</summary>
		public long DetailId
		{
			get { return Id; }
			set { Id = value; }
		}

		/// <summary>Names the line while it is not saved, so that its combo children can point at it.</summary>
		public Guid OperationDetailIdent { get; set; } = Guid.NewGuid ();

		/// <summary>For a combo child, the ident of its parent line; else empty.</summary>
		public Guid ParentIdent { get; set; }

		/// <summary>For a combo child, the saved row of its parent line; else 0.</summary>
		public long ParentDetailId { get; set; }

		/// <summary>For a combo child, its parent line while both are in memory.</summary>
		public OperationDetail ParentDetail { get; set; }

		/// <summary>For a combo child, the option of the combo it was chosen as.</summary>
		public long ComboOptionId { get; set; }

		public bool IsComboChild => ParentIdent != Guid.Empty || ParentDetailId > 0;

		public long LocationId { get; set; }

		public DateTime TimeStamp { get; set; }

		/// <summary>Whether the sale price was typed in rather than taken from the item.</summary>
		public bool ManualSalePrice { get; set; }

		/// <summary>Whether the line's purchase price was typed in by the user.</summary>
		public bool ManualPurchasePrice { get; set; }

		/// <summary>Whether the line's modifiers (such as its combo's choices) changed since it was sent.</summary>
		public bool IsDirtyModifier { get; set; }

		/// <summary>Whether the line was changed since it was read.</summary>
		public bool IsDirty { get; set; }

		/// <summary>The number of the document the line was taken from, such as the consignment it sells.</summary>
		public long ReferenceDocumentId { get; set; }

		/// <summary>The most and the first quantity the line was given, where a document it comes from sets them.</summary>
		public double MaxQuantity { get; set; }
		public double OriginalQuantity { get; set; }

		/// <summary>Whether the other line is of the same item and lot at the same price.</summary>
		public bool IsSimilar (OperationDetail other)
		{
			return other.ItemId == ItemId && other.LotId == LotId && other.PriceOut.IsEqualTo (PriceOut);
		}

		/// <summary>Whether the other line is of the same item and, where asked, has the same lot, purchase price, discount, sale price, note and VAT.</summary>
		public bool IsSimilar (OperationDetail other, bool checkLot, bool checkPriceIn, bool checkDiscount, bool checkPriceOut, bool checkNote, bool checkVAT)
		{
			return other.ItemId == ItemId && (!checkLot || other.LotId == LotId) && (!checkPriceIn || other.PriceIn.IsEqualTo (PriceIn)) &&
				(!checkDiscount || other.Discount.IsEqualTo (Discount)) && (!checkPriceOut || other.PriceOut.IsEqualTo (PriceOut)) &&
				(!checkNote || other.Note == Note) && (!checkVAT || other.VATOut.IsEqualTo (VATOut));
		}

		private double? originalPriceOut;

		/// <summary>The sale price before the line's discount; the sale price until it is given.</summary>
		public double OriginalPriceOut
		{
			get { return originalPriceOut ?? PriceOut; }
			set { originalPriceOut = value; }
		}

		/// <summary>
		/// The amount the line's discount takes off its price before the discount; set, it gives the
		/// line the discount in percent that takes this amount off the quantity at that price.
		/// </summary>
		public double DiscountValue
		{
			get { return Currency.Round (Quantity * OriginalPriceOut * Discount / 100, TotalsPriceType); }
			set {
				double total = Quantity * (GetUsePriceIn () ? OriginalPriceIn : OriginalPriceOut);
				SetDiscount (total.IsZero () ? 0 : value * 100 / total);
			}
		}

		private readonly double [] cumulativeDiscounts = new double [5];

		/// <summary>
		/// Five discounts in percent taken one after the other (each off what the ones before leave);
		/// setting one makes <see cref="Discount"/> what they take off together.
		/// </summary>
		public double CumulativeDiscount1 { get => cumulativeDiscounts [0]; set => SetCumulativeDiscount (0, value); }
		public double CumulativeDiscount2 { get => cumulativeDiscounts [1]; set => SetCumulativeDiscount (1, value); }
		public double CumulativeDiscount3 { get => cumulativeDiscounts [2]; set => SetCumulativeDiscount (2, value); }
		public double CumulativeDiscount4 { get => cumulativeDiscounts [3]; set => SetCumulativeDiscount (3, value); }
		public double CumulativeDiscount5 { get => cumulativeDiscounts [4]; set => SetCumulativeDiscount (4, value); }

		private void SetCumulativeDiscount (int index, double value)
		{
			cumulativeDiscounts [index] = value;
			Discount = 100 - cumulativeDiscounts.Aggregate (100d, (left, discount) => left * (100 - discount) / 100);
		}

		/// <summary>Whether the line's discount was typed in by the user.</summary>
		public bool ManualDiscount { get; set; }

		/// <summary>The value kept for the line under the key (an operation property with no operation type, by the line's id), or null.</summary>
		public double? GetDoublePropertyValue (string key)
		{
			string text = GetStringPropertyValue (key);
			return double.TryParse (text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) ? value : (double?) null;
		}

		/// <summary>The values given to the line, saved with it under its row.</summary>
		public List<OperationProperty> Properties { get => properties; set => properties = value; }
		protected List<OperationProperty> properties = new List<OperationProperty> ();

		/// <summary>Whether the line holds values given to it (Properties is not empty).</summary>
		public bool HasLoadedProperties => Properties.Count > 0;

		/// <summary>The value kept for the line under the key: the one given to it, else the stored one.</summary>
		public string GetStringPropertyValue (string key)
		{
			OperationProperty property = Properties.FirstOrDefault (p => p.Key == key) ??
				(Id < 0 ? null : OperationProperty.GetAll (null, Id, key: key).FirstOrDefault (p => p.OperationType == null));
			return property?.StringValue;
		}

		public DateTime? GetDateTimePropertyValue (string key)
		{
			return new OperationProperty { StringValue = GetStringPropertyValue (key) }.DateValue;
		}

		/// <summary>Keeps the value for the line under the key, saved with the line; true when it changed.</summary>
		public bool SetPropertyValue (string key, object value)
		{
			string text = OperationProperty.ToStringValue (value);
			OperationProperty property = Properties.FirstOrDefault (p => p.Key == key);
			if (property == null) {
				// a stored value is changed where it is, not stored a second time under its key
				property = Id < 0 ? null : OperationProperty.GetAll (null, Id, key: key).FirstOrDefault (p => p.OperationType == null);
				if (property?.StringValue == text)
					return false;
				Properties.Add (property ??= new OperationProperty { Key = key });
			} else if (property.StringValue == text)
				return false;
			property.StringValue = text;
			IsDirty = true;
			return true;
		}

		/// <summary>Moves the values kept for the line from its former row to its new one and saves those given to it.</summary>
		internal void CommitProperties (long formerId)
		{
			if (formerId >= 0)
				BusinessDomain.DataAccessProvider.ExecuteNonQuery ("UPDATE operationproperties SET OperationNumber = @id WHERE OperType IS NULL AND OperationNumber = @former",
					new DbParam ("id", Id), new DbParam ("former", formerId));
			foreach (OperationProperty property in Properties) {
				property.OperationType = null;
				property.OperationNumber = Id;
				property.CommitChanges ();
			}
		}

		/// <summary>The item the line is counted in, such as a package of the line's item; else the item itself.</summary>
		public long UnitItemId { get; set; } = -1;

		/// <summary>How many of the line's item one unit of the line holds.</summary>
		public double UnitRatio { get; set; } = 1;

		public bool UsesPresentation => UnitItemId > 0 && UnitItemId != ItemId;

		public string UnitItemName => UsesPresentation ? Item.Cache.GetById (UnitItemId)?.Name ?? ItemName : ItemName;

		public string ItemName2 => Item?.Name2 is { Length: > 0 } name2 ? name2 : ItemName;

		/// <summary>The quantity in the line's unit; the quantity of the item is that many times the unit's ratio.</summary>
		public double UnitQuantity
		{
			get { return Quantity / UnitRatio; }
			set { Quantity = value * UnitRatio; }
		}

		/// <summary>The VAT rate of the line in percent: its group's, or 0 when it is exempt.</summary>
		public double VatRate => vatExempt ? 0 : (VatGroup?.VatValue ?? 0);

		/// <summary>The sale price with VAT of one unit of the line.</summary>
		public double UnitPriceOutPlusVAT => Currency.Round ((PriceOut + VATOut) * UnitRatio, PriceType.Sale);

		/// <summary>The total with VAT at the price before the discount.</summary>
		public double OriginalTotalPlusVAT => Currency.Round (Quantity * OriginalPriceOut * (1 + VatRate / 100), TotalsPriceType);

		/// <summary>A line exempt of VAT carries none.</summary>
		public void SetVATExempt (bool value)
		{
			vatExempt = value;
			VATIn = vatExempt ? 0 : Currency.Round (PriceIn * VatRate / 100, PriceType.Purchase);
			VATOut = vatExempt ? 0 : Currency.Round (PriceOut * VatRate / 100, PriceType.Sale);
		}

		/// <summary>Puts the item on the line and returns it.</summary>
		public Item AssignItem (Item item)
		{
			Item = item;
			ItemId = item.Id;
			ItemName = item.Name;
			VatGroup = item.GetVATGroup ();
			ItemGroupId = item.GroupId;
			return item;
		}

		/// <summary>The purchase price becomes the line's price before discount, with its VAT.</summary>
		public void OriginalPriceInEvaluate (double value, Operation operation)
		{
			OriginalPriceIn = PriceIn = value;
			VATIn = Currency.Round (PriceIn * VatRate / 100, PriceType.Purchase);
		}

		/// <summary>The sale price becomes the line's price before discount, with its VAT.</summary>
		public void PriceOutEvaluate ()
		{
			OriginalPriceOut = PriceOut;
			VATOut = Currency.Round (PriceOut * VatRate / 100, PriceType.Sale);
		}

		/// <summary>Brings the sale price, and so the line's totals, down by its discount.</summary>
		public void TotalEvaluate ()
		{
			OriginalPriceOut = OriginalPriceOut;
			PriceOut = Currency.Round (OriginalPriceOut * (100 - Discount) / 100, PriceType.Sale);
			VATOut = Currency.Round (PriceOut * VatRate / 100, PriceType.Sale);
		}

		/// <summary>Takes the sale price as the price before discount and applies the discount.</summary>
		public void PriceEvaluate ()
		{
			PriceOutEvaluate ();
			TotalEvaluate ();
		}

		public double PriceOutPlusVAT => PriceOut + VATOut;

		/// <summary>The sale price with VAT before the line's discount.</summary>
		public double OriginalPriceOutPlusVAT => Currency.Round (OriginalPriceOut * (1 + VatRate / 100), PriceType.Sale);

		/// <summary>An amount of the line with the line's VAT added, rounded as the line's totals where <paramref name="round"/>.</summary>
		public double GetWithVAT (double value, bool round)
		{
			double withVAT = value * (1 + VatRate / 100);
			return round ? Currency.Round (withVAT, TotalsPriceType) : withVAT;
		}

		// The prices are kept without VAT: the names under which the accounting exports read them.
		public double PriceOutWithoutVAT => PriceOut;
		public double PriceInWithoutVAT => PriceIn;
		public double OriginalPriceOutWithoutVAT => OriginalPriceOut;
		public double PriceInPlusVAT => PriceIn + VATIn;
		public double VatPercent => VatRate;
		public bool IsVATExempt => vatExempt;

		/// <summary>The currency the line is priced in; 0 for the default one.</summary>
		public long CurrencyId { get; set; }

		/// <summary>The promotion that priced the line, or 0.</summary>
		public int PromotionForDetailHashCode { get; set; }

		/// <summary>A copy of the line that is not saved yet.</summary>
		/// <summary>The serial number of the piece the line sells, where the item has one.</summary>
		public string SerialNumber { get; set; }

		/// <summary>The stock the line moves as the kind of line sets it (MovementType); null where its operation's sign applies.</summary>
		protected int? sign;
		public int? DetailSign => sign;

		/// <summary>The stock the line moves, set for the line itself (DetailSign).</summary>
		public int? Sign
		{
			get => sign;
			set => sign = value;
		}

		/// <summary>The way the line counts when the availability of its item is checked.</summary>
		public virtual int SignForAvailabilityWarning => sign ?? 0;

		/// <summary>Takes the item, quantity, prices, lot and note of another line; a full copy takes its id too.</summary>
		internal void PopulateFrom (OperationDetail detail, bool fullCopy) => Populate (detail, fullCopy);

		protected virtual void Populate (OperationDetail detail, bool fullCopy)
		{
			if (fullCopy)
				Id = detail.Id;
			ItemId = detail.ItemId;
			ItemName = detail.ItemName;
			Quantity = detail.Quantity;
			PriceIn = detail.PriceIn;
			PriceOut = detail.PriceOut;
			VATIn = detail.VATIn;
			VATOut = detail.VATOut;
			Discount = detail.Discount;
			Lot = detail.Lot;
			LotId = detail.LotId;
			Note = detail.Note;
		}

		public OperationDetail Clone ()
		{
			var copy = (OperationDetail) MemberwiseClone ();
			copy.Id = -1;
			copy.OperationDetailIdent = Guid.NewGuid ();
			return copy;
		}

		/// <summary>A line still at its item's price in the old price group takes the item's price in the new one.</summary>
		public void UpdatePrices (PriceGroup oldGroup, PriceGroup newGroup)
		{
			Item item = Item;
			if (item == null || !OriginalPriceOut.IsEqualTo (item.GetPriceGroupPrice (oldGroup)))
				return;

			PriceOut = item.GetPriceGroupPrice (newGroup);
			PriceEvaluate ();
		}

		/// <summary>The fields that report queries on operation lines filter and show.</summary>
		public static class Fields
		{
			/// <summary>The line's discount, all discounts taken together.</summary>
			public static readonly DbField CumulativeDiscount5 = DataField.OperationDetailDiscount;
		}
	}
}
