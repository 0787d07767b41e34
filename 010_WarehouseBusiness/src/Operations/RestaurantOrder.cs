using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Operations
{
	public class RestaurantOrderDetail : OperationDetail
	{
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

		public static RestaurantOrder GetById (long id)
		{
			return GetById<RestaurantOrder> (OperationType.RestaurantOrder, id);
		}

		private bool vatExempt;

		/// <summary>The root location of the order's table, whose stock its lines take.</summary>
		public long ChildLocationId { get; set; }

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
