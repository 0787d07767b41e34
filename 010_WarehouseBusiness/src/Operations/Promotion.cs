using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>A line of a promotion: the item and the sale price it is sold at while the promotion runs.</summary>
	public class PromotionDetail : OperationDetail
	{
		/// <summary>A promotion has no quantities: each line stands for one of its item.</summary>
		public PromotionDetail ()
		{
			quantity = 1;
		}
	}

	/// <summary>
	/// Sale prices of items at a location from its start to its end (open at either side when
	/// not given); the lines of sales there take them (OperationDetail.CheckForActivePromotion).
	/// </summary>
	public class Promotion : OperationWithPropertiesBase<PromotionDetail>
	{
		private const string StartKey = "PromotionStart";
		private const string EndKey = "PromotionEnd";
		private const string PriceGroupKey = "PromotionPriceGroup";

		public Promotion ()
		{
			operationType = OperationType.Promotion;
		}

		public DateTime? Start
		{
			get { return GetDateTimePropertyValue (StartKey); }
			set { SetPropertyValue (StartKey, value); }
		}

		public DateTime? End
		{
			get { return GetDateTimePropertyValue (EndKey); }
			set { SetPropertyValue (EndKey, value); }
		}

		/// <summary>The price group whose prices the promotion's prices stand beside on its page.</summary>
		public PriceGroup PriceGroup
		{
			get { return (PriceGroup) (GetIntPropertyValue (PriceGroupKey) ?? (long) PriceGroup.RetailPrice); }
			set { SetPropertyValue (PriceGroupKey, (int) value); }
		}

		public override void Commit ()
		{
			foreach (PromotionDetail detail in Details) {
				Promotion other = GetActive (detail.ItemId, locationId, Start ?? BusinessDomain.Today);
				if (other != null && other.Id != Id)
					throw new ItemAlreadyInPromotionException (detail.ItemId, other.Id);
			}
			CommitOperation ();
			CommitPropertiesAndFinalize (true);
		}

		public static Promotion GetById (long id)
		{
			Promotion promotion = GetById<Promotion> (OperationType.Promotion, id);
			promotion?.LoadAllProperties ();
			return promotion;
		}

		/// <summary>The promotions dated from <paramref name="start"/> to <paramref name="end"/> (open at a side not given), at most <paramref name="rowsLimit"/> of them.</summary>
		public static Warehouse.Data.Model.LazyListModel<Promotion> GetAll (DateTime? start, DateTime? end, int? rowsLimit = null)
		{
			var query = new DataQuery { RowsLimit = rowsLimit ?? 0 };
			if (start != null || end != null)
				query.Filters.Add (new DataFilter (DataFilterLogic.Between, DataField.OperationDate) { Values = new object [] { start ?? DateTime.MinValue, end ?? DateTime.MaxValue }, IsValid = true });
			return GetAll<Promotion> (OperationType.Promotion, query);
		}

		/// <summary>The promotion at the location that runs on the date and has a line of the item, the latest first; or null.</summary>
		public static Promotion GetActive (long itemId, long locationId, DateTime date)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<long> (
				"SELECT DISTINCT Acct FROM operations WHERE OperType = @type AND GoodID = @item AND ObjectID = @location AND Acct > 0 ORDER BY Acct DESC",
				new DbParam ("type", OperationType.Promotion), new DbParam ("item", itemId), new DbParam ("location", locationId))
				.Select (GetById)
				.FirstOrDefault (p => p != null && (p.Start ?? DateTime.MinValue) <= date && date <= (p.End ?? DateTime.MaxValue));
		}
	}
}
