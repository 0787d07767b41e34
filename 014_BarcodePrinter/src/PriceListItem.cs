/*
 * Turns an operation line into a flat row for label templates. The constructor copies the item's
 * value and string fields by reflection. It then overlays the active promotions per price group,
 * optionally replacing one group's promotion with the operation's own price and dates. Last, it
 * adds lot, serial and date details from the operation. The read-only properties format those
 * prices with currency, without currency, as whole units through GetBankNotes and as fractional
 * digits through GetCoins. GetDynamicBindableFields reads each public non-indexed property into a
 * name-to-value map, so each property here becomes a template field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Business;
using Data = Warehouse.Data;

internal sealed class PriceListItem : Warehouse.Business.Entities.Item, Warehouse.Business.Documents.IDynamicBindableFieldsProvider
{
	/// <summary>
	/// Each price group has a value, text and no-currency triple, filled only by the constructor's
	/// promotion loop; a group with no active promotion keeps 0 and null, and so does every group
	/// when the parameterless constructor is used.
	/// </summary>
	private readonly double WholesalePricePromoValue = 0;
	private readonly string WholesalePricePromoText;
	private readonly string WholesalePricePromoNoCurrencyString;
	private readonly double RetailPricePromoValue = 0;
	private readonly string RetailPricePromoText;
	private readonly string RetailPricePromoNoCurrencyString;
	private readonly double PriceGroup1PromoValue = 0;
	private readonly string PriceGroup1PromoText;
	private readonly string PriceGroup1PromoNoCurrencyString;
	private readonly double PriceGroup2PromoValue = 0;
	private readonly string PriceGroup2PromoText;
	private readonly string PriceGroup2PromoNoCurrencyString;
	private readonly double PriceGroup3PromoValue = 0;
	private readonly string PriceGroup3PromoText;
	private readonly string PriceGroup3PromoNoCurrencyString;
	private readonly double PriceGroup4PromoValue = 0;
	private readonly string PriceGroup4PromoText;
	private readonly string PriceGroup4PromoNoCurrencyString;
	private readonly double PriceGroup5PromoValue = 0;
	private readonly string PriceGroup5PromoText;
	private readonly string PriceGroup5PromoNoCurrencyString;
	private readonly double PriceGroup6PromoValue = 0;
	private readonly string PriceGroup6PromoText;
	private readonly string PriceGroup6PromoNoCurrencyString;
	private readonly double PriceGroup7PromoValue = 0;
	private readonly string PriceGroup7PromoText;
	private readonly string PriceGroup7PromoNoCurrencyString;
	private readonly double PriceGroup8PromoValue = 0;
	private readonly string PriceGroup8PromoText;
	private readonly string PriceGroup8PromoNoCurrencyString;
	/// <summary>
	/// Shared by all groups: they hold the dates of the last promotion the loop visits, whatever
	/// its group.
	/// </summary>
	private readonly string PromoStartDateString;
	private readonly string PromoEndDateString;

	/// <summary>
	/// Copies no item fields; the promotion fields and the lot and date properties stay at 0 or
	/// null.
	/// </summary>
	public PriceListItem()
	{

	}

	private readonly Currency curr = new Currency();

	/// <summary>
	/// When priceGroup is given and o carries both promotion dates, o's PriceOut becomes the
	/// promotion for that group over those dates.
	/// </summary>
	public PriceListItem(Warehouse.Business.Operations.OperationDetail o, Warehouse.Business.Entities.PriceGroup? priceGroup)
	{
		string priceString;
		string noCurrencyString;
		Warehouse.Business.Entities.Item go;
		DateTime? start = o.GetDateTimePropertyValue(PromotionDescription.PROMOTION_START_PROP);
		DateTime? end = o.GetDateTimePropertyValue(PromotionDescription.PROMOTION_END_PROP);
		// Without a full override the operation's own Item is the source; with one, the item is
		// fetched from Item.Cache by o.ItemId instead.
		go = priceGroup is null || start is null || end is null ? o.Item : Warehouse.Business.Entities.Item.Cache.GetById(o.ItemId);

		// Only the non-public instance fields that reflection on Item returns are read, and only
		// value-type and string ones are copied; other reference fields of this instance are left
		// as they are, so no object is shared with go through them.
		foreach(FieldInfo field in typeof(Warehouse.Business.Entities.Item).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
		{
			if(field.FieldType.IsValueType || field.FieldType == typeof(string))
			{
				object val = field.GetValue(go);
				field.SetValue(this, val);
			}
		}
		long? itemId = go.Id;
		DateTime? start_ = null;
		DateTime? end_ = null;
		// The cast needs go.Id to have a value; a null Id throws InvalidOperationException here.
		List<PromotionDescription> promos = PromotionDescription.Cache.GetAllActiveByItemId((long) itemId).ToList();
		if(priceGroup != null && start != null && end != null)
		{
			// RemoveAll drops any active promotion for the same group before the override is
			// added, so exactly one promotion for that group reaches the loop, and it is the last
			// entry.
			promos.RemoveAll(p => p.PriceGroup == priceGroup);
			promos.Add(new PromotionDescription() { PriceGroup = (Warehouse.Business.Entities.PriceGroup)priceGroup, PromoPrice = o.PriceOut, Start = (DateTime)start, End = (DateTime)end });
		}

		// List order decides conflicts: a later promotion for a group overwrites that group's
		// triple, and every promotion overwrites both date strings. Example: active promotions for
		// RetailPrice and PriceGroup1, followed by an added override for PriceGroup2, leave the
		// override's dates in PromoStartDate and PromoEndDate.
		foreach(PromotionDescription promo in promos)
		{
			PromoStartDateString = BusinessDomain.GetFormattedDate(promo.Start);
			PromoEndDateString = BusinessDomain.GetFormattedDate(promo.End);
			priceString = Currency.ToString(promo.PromoPrice, PriceType.SaleVAT);
			noCurrencyString = Currency.ToString(promo.PromoPrice, Currency.GetPrecision(PriceType.SaleVAT));

			// A group without a case here is skipped, though its dates were already written above.
			switch(promo.PriceGroup)
			{
				case Warehouse.Business.Entities.PriceGroup.WholesalePrice:
					WholesalePricePromoValue = promo.PromoPrice;
					WholesalePricePromoText = priceString;
					WholesalePricePromoNoCurrencyString = noCurrencyString;
					break;

				case Warehouse.Business.Entities.PriceGroup.RetailPrice:
					RetailPricePromoValue = promo.PromoPrice;
					RetailPricePromoText = priceString;
					RetailPricePromoNoCurrencyString = noCurrencyString;
					break;

				case Warehouse.Business.Entities.PriceGroup.PriceGroup1:
					PriceGroup1PromoValue = promo.PromoPrice;
					PriceGroup1PromoText = priceString;
					PriceGroup1PromoNoCurrencyString = noCurrencyString;
					break;

				case Warehouse.Business.Entities.PriceGroup.PriceGroup2:
					PriceGroup2PromoValue = promo.PromoPrice;
					PriceGroup2PromoText = priceString;
					PriceGroup2PromoNoCurrencyString = noCurrencyString;
					break;

				case Warehouse.Business.Entities.PriceGroup.PriceGroup3:
					PriceGroup3PromoValue = promo.PromoPrice;
					PriceGroup3PromoText = priceString;
					PriceGroup3PromoNoCurrencyString = noCurrencyString;
					break;

				case Warehouse.Business.Entities.PriceGroup.PriceGroup4:
					PriceGroup4PromoValue = promo.PromoPrice;
					PriceGroup4PromoText = priceString;
					PriceGroup4PromoNoCurrencyString = noCurrencyString;
					break;

				case Warehouse.Business.Entities.PriceGroup.PriceGroup5:
					PriceGroup5PromoValue = promo.PromoPrice;
					PriceGroup5PromoText = priceString;
					PriceGroup5PromoNoCurrencyString = noCurrencyString;
					break;

				case Warehouse.Business.Entities.PriceGroup.PriceGroup6:
					PriceGroup6PromoValue = promo.PromoPrice;
					PriceGroup6PromoText = priceString;
					PriceGroup6PromoNoCurrencyString = noCurrencyString;
					break;

				case Warehouse.Business.Entities.PriceGroup.PriceGroup7:
					PriceGroup7PromoValue = promo.PromoPrice;
					PriceGroup7PromoText = priceString;
					PriceGroup7PromoNoCurrencyString = noCurrencyString;
					break;

				case Warehouse.Business.Entities.PriceGroup.PriceGroup8:
					PriceGroup8PromoValue = promo.PromoPrice;
					PriceGroup8PromoText = priceString;
					PriceGroup8PromoNoCurrencyString = noCurrencyString;
					break;
			}
		}

		// These come straight from o; null dates become empty strings rather than being formatted.
		LotNumber = o.Lot;
		SerialNumber = o.SerialNumber;
		ExpirationDate = o.ExpirationDate is null ? string.Empty : BusinessDomain.GetFormattedDate((DateTime)o.ExpirationDate);
		ProductionDate = o.ProductionDate is null ? string.Empty : BusinessDomain.GetFormattedDate((DateTime)o.ProductionDate);
		LotLocation = o.LotLocation;
		// Captured once at construction, not recomputed on each read.
		Today = BusinessDomain.GetFormattedDate(BusinessDomain.Today);
	}

	/// <summary>
	/// Cost is formatted as a purchase price, while every sale price below uses SaleVAT formatting
	/// and precision.
	/// </summary>
	public string CostString => Currency.ToString(Cost, PriceType.Purchase);

	public string CostNoCurrency => Currency.ToString(Cost, Currency.GetPrecision(PriceType.Purchase));

	/// <summary>
	/// Coins and BankNotes split the same rounded amount into fractional digits and whole units;
	/// see GetCoins and GetBankNotes.
	/// </summary>
	public string CostCoins => GetCoins(Cost, PriceType.Purchase);

	public string CostBankNotes => GetBankNotes(Cost, PriceType.Purchase);

	public string WholesalePriceString => Currency.ToString(WholesalePrice, PriceType.SaleVAT);

	public string WholesalePriceNoCurrency => Currency.ToString(WholesalePrice, Currency.GetPrecision
		(PriceType.SaleVAT));

	public string WholesalePriceCoins => GetCoins(WholesalePrice, PriceType.SaleVAT);

	public string WholesalePriceBankNotes => GetBankNotes(WholesalePrice, PriceType.SaleVAT);

	/// <summary>
	/// Promotion properties return what the constructor stored, so they do not follow later changes
	/// to the item's prices.
	/// </summary>
	public double WholesalePricePromo => WholesalePricePromoValue;

	public string WholesalePricePromoString => WholesalePricePromoText;
	
	public string WholesalePricePromoNoCurrency => WholesalePricePromoNoCurrencyString;

	public string RetailPriceString => Currency.ToString(RetailPrice, PriceType.SaleVAT);

	public string RetailPriceNoCurrency => Currency.ToString(RetailPrice, Currency.GetPrecision(PriceType.SaleVAT));

	public string RetailPriceCoins => GetCoins(RetailPrice, PriceType.SaleVAT);

	public string RetailPriceBankNotes => GetBankNotes(RetailPrice, PriceType.SaleVAT);

	public double RetailPricePromo => RetailPricePromoValue;

	public string RetailPricePromoString => RetailPricePromoText;

	public string RetailPricePromoNoCurrency => RetailPricePromoNoCurrencyString;

	public string PriceGroup1String => Currency.ToString(PriceGroup1, PriceType.SaleVAT);

	public string PriceGroup1NoCurrency => Currency.ToString(PriceGroup1,
		Currency.GetPrecision(PriceType.SaleVAT));

	public string PriceGroup1Coins => GetCoins(PriceGroup1, PriceType.SaleVAT);

	public string PriceGroup1BankNotes => GetBankNotes(PriceGroup1, PriceType.SaleVAT);

	public double PriceGroup1Promo => PriceGroup1PromoValue;

	public string PriceGroup1PromoString => PriceGroup1PromoText;

	public string PriceGroup1PromoNoCurrency => PriceGroup1PromoNoCurrencyString;

	public string PriceGroup2String => Currency.ToString(PriceGroup2, PriceType.SaleVAT);

	public string PriceGroup2NoCurrency => Currency.ToString(PriceGroup2,
		Currency.GetPrecision(PriceType.SaleVAT));

	public string PriceGroup2Coins => GetCoins(PriceGroup2, PriceType.SaleVAT);

	public string PriceGroup2BankNotes => GetBankNotes(PriceGroup2, PriceType.SaleVAT);

	public double PriceGroup2Promo => PriceGroup2PromoValue;

	public string PriceGroup2PromoString => PriceGroup2PromoText;

	public string PriceGroup2PromoNoCurrency => PriceGroup2PromoNoCurrencyString;

	public string PriceGroup3String => Currency.ToString(PriceGroup3, PriceType.SaleVAT);

	public string PriceGroup3NoCurrency => Currency.ToString(PriceGroup3,
		Currency.GetPrecision(PriceType.SaleVAT));

	public string PriceGroup3Coins => GetCoins(PriceGroup3, PriceType.SaleVAT);

	public string PriceGroup3BankNotes { get { return GetBankNotes(PriceGroup3, PriceType.SaleVAT); } }

	public double PriceGroup3Promo => PriceGroup3PromoValue;

	public string PriceGroup3PromoString => PriceGroup3PromoText;

	public string PriceGroup3PromoNoCurrency => PriceGroup3PromoNoCurrencyString;

	public string PriceGroup4String => Currency.ToString(PriceGroup4, PriceType.SaleVAT);

	public string PriceGroup4NoCurrency => Currency.ToString(PriceGroup4,
		Currency.GetPrecision(PriceType.SaleVAT));

	public string PriceGroup4Coins => GetCoins(PriceGroup4, PriceType.SaleVAT);

	public string PriceGroup4BankNotes => GetBankNotes(PriceGroup4, PriceType.SaleVAT);

	public double PriceGroup4Promo => PriceGroup4PromoValue;

	public string PriceGroup4PromoString => PriceGroup4PromoText;

	public string PriceGroup4PromoNoCurrency => PriceGroup4PromoNoCurrencyString;

	public string PriceGroup5String => Currency.ToString(PriceGroup5, PriceType.SaleVAT);

	public string PriceGroup5NoCurrency => Currency.ToString(PriceGroup5,
		Currency.GetPrecision(PriceType.SaleVAT));

	public string PriceGroup5Coins => GetCoins(PriceGroup5, PriceType.SaleVAT);

	public string PriceGroup5BankNotes => GetBankNotes(PriceGroup5, PriceType.SaleVAT);

	public double PriceGroup5Promo => PriceGroup5PromoValue;

	public string PriceGroup5PromoString => PriceGroup5PromoText;

	public string PriceGroup5PromoNoCurrency => PriceGroup5PromoNoCurrencyString;

	public string PriceGroup6String => Currency.ToString(PriceGroup6, PriceType.SaleVAT);

	public string PriceGroup6NoCurrency => Currency.ToString(PriceGroup6,
		Currency.GetPrecision(PriceType.SaleVAT));

	public string PriceGroup6Coins => GetCoins(PriceGroup6, PriceType.SaleVAT);

	public string PriceGroup6BankNotes => GetBankNotes(PriceGroup6, PriceType.SaleVAT);

	public double PriceGroup6Promo => PriceGroup6PromoValue;

	public string PriceGroup6PromoString => PriceGroup6PromoText;

	public string PriceGroup6PromoNoCurrency => PriceGroup6PromoNoCurrencyString;

	public string PriceGroup7String => Currency.ToString(PriceGroup7, PriceType.SaleVAT);

	public string PriceGroup7NoCurrency => Currency.ToString(PriceGroup7,
		Currency.GetPrecision(PriceType.SaleVAT));

	public string PriceGroup7Coins => GetCoins(PriceGroup7, PriceType.SaleVAT);

	public string PriceGroup7BankNotes => GetBankNotes(PriceGroup7, PriceType.SaleVAT);

	public double PriceGroup7Promo => PriceGroup7PromoValue;

	public string PriceGroup7PromoString => PriceGroup7PromoText;

	public string PriceGroup7PromoNoCurrency => PriceGroup7PromoNoCurrencyString;

	public string PriceGroup8String => Currency.ToString(PriceGroup8, PriceType.SaleVAT);

	public string PriceGroup8NoCurrency => Currency.ToString(PriceGroup8,
		Currency.GetPrecision(PriceType.SaleVAT));

	public string PriceGroup8Coins => GetCoins(PriceGroup8, PriceType.SaleVAT);

	public string PriceGroup8BankNotes => GetBankNotes(PriceGroup8, PriceType.SaleVAT);

	public double PriceGroup8Promo => PriceGroup8PromoValue;

	public string PriceGroup8PromoString => PriceGroup8PromoText;

	public string PriceGroup8PromoNoCurrency => PriceGroup8PromoNoCurrencyString;

	public string PromoStartDate => PromoStartDateString;

	public string PromoEndDate => PromoEndDateString;

	/// <summary>
	/// Price and unit come from the item GetForOperationType returns for a sale, not from this row;
	/// MUnitBasePriceFormatted below uses this row's own RetailPrice and MUnit. Both join price and
	/// unit with one space.
	/// </summary>
	public string MUnitPriceFormatted
	{
		get
		{
			Warehouse.Business.Entities.Item forSale = GetForOperationType(Data.OperationType.Sale);
			return Currency.ToString(forSale.RetailPrice, PriceType.SaleVAT) + " " + forSale.MUnit;
		}
	}

	public string MUnitBasePriceFormatted => Currency.ToString(RetailPrice, PriceType.SaleVAT) + " " + MUnit;

	public string CurrencySymbol => Currency.Default.LocalizedSymbol;

	/// <summary>
	/// Null when no secondary currency is set, because of the null-conditional access.
	/// </summary>
	public string SecondaryCurrencySymbol => Currency.Secondary?.LocalizedSymbol;

	/// <summary>
	/// These members report fixed values (0, false or default) for every row and are left out of
	/// Newtonsoft JSON output; through GetDynamicBindableFields they replace any same-named base
	/// property in the template fields.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public long GroupId => 0;

	[Newtonsoft.Json.JsonIgnore]
	public int Order => 0;

	[Newtonsoft.Json.JsonIgnore]
	public bool Deleted => false;

	[Newtonsoft.Json.JsonIgnore]
	public int DeletedDb => 0;

	[Newtonsoft.Json.JsonIgnore]
	public bool IsRecipe => false;

	[Newtonsoft.Json.JsonIgnore]
	public int IsRecipeDB => 0;

	[Newtonsoft.Json.JsonIgnore]
	public long VatGroupId => 0;

	[Newtonsoft.Json.JsonIgnore]
	public long? ParentId => default(long?);

	[Newtonsoft.Json.JsonIgnore]
	public Warehouse.Business.Entities.ItemType Type => default(Warehouse.Business.Entities.ItemType);

	[Newtonsoft.Json.JsonIgnore]
	public double Quantity => 0;

	[Newtonsoft.Json.JsonIgnore]
	public double QuantityIncrement => 0;

	/// <summary>
	/// Get-only, so these are set once in the constructor; ExpirationDate alone has a setter and
	/// can be changed afterwards.
	/// </summary>
	public string LotNumber { get; }

	public string SerialNumber { get; }

	public string ExpirationDate { get; set; }

	public string ProductionDate { get; }

	public string LotLocation { get; }

	public string Today { get; }

	/// <summary>
	/// A label template binds the row's public members by their names; a member this class
	/// hides is bound with its own value.
	/// </summary>
	public Dictionary<string, object> GetDynamicBindableFields()
	{
		Dictionary<string, object> fields = new Dictionary<string, object>();
		// GetProperties can return both this class's property and a hidden base property with the
		// same name. The first one seen is stored, and a later one replaces it only when this
		// class declares it, so the order reflection returns does not matter. Indexers are skipped
		// because they cannot be read without arguments.
		foreach (PropertyInfo property in GetType().GetProperties())
			if (property.GetIndexParameters().Length == 0 && (!fields.ContainsKey(property.Name) || property.DeclaringType == GetType()))
				fields[property.Name] = property.GetValue(this);
		return fields;
	}

	/// <summary>
	/// Returns the fractional part of the rounded amount as digits. Example with precision 2: Round
	/// gives 12.35, bankNotes is 12, and the remainder is about 0.3499999. Format "0.00" turns it
	/// into "0.35", and removing the point gives "035".
	/// </summary>
	private static string GetCoins(double value, PriceType type)
	{
		value = Currency.Round(value, type);
		// The int cast truncates toward zero, so for a negative amount the remainder is negative
		// too and the text keeps a minus sign.
		int bankNotes = (int)value;
		value -= bankNotes;
		int decimalDigits = Currency.GetPrecision(type);

		// Invariant culture makes "." the separator that Replace removes. With zero decimal digits
		// the remainder is formatted without a pattern; if rounding left no fraction it is 0 and
		// the result is "0".
		if(decimalDigits > 0)
			return value.ToString("0." + new string('0', decimalDigits), CultureInfo.InvariantCulture).Replace(".", string.Empty);
		else
			return value.ToString(CultureInfo.InvariantCulture).Replace(".", string.Empty);
	}

	/// <summary>
	/// Gives the whole units of the rounded amount, truncated toward zero: 12.35 gives "12" and
	/// -12.35 gives "-12".
	/// </summary>
	private static string GetBankNotes(double value, PriceType type)
	{
		value = Currency.Round(value, type);
		return ((int)value).ToString(CultureInfo.InvariantCulture);
	}
}
