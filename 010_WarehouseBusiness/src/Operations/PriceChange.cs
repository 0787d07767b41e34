using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>A line of a price change: the item, its new price (PriceOut) and the price it had before.</summary>
	public class PriceChangeDetail : OperationDetail
	{
		private const string OldPriceKey = "PriceChangeOldPrice";

		/// <summary>A price change has no quantities: each line stands for one of its item.</summary>
		public PriceChangeDetail ()
		{
			quantity = 1;
		}

		/// <summary>The item's price in the group before the change; null until it is looked up.</summary>
		public double? OldPrice
		{
			get { return GetDoublePropertyValue (OldPriceKey); }
			set { SetPropertyValue (OldPriceKey, value); }
		}
	}

	/// <summary>
	/// A change of the items' prices in one price group: on Commit each line's item takes the
	/// line's price in the group, and the line keeps the price it replaced.
	/// </summary>
	public class PriceChange : OperationWithPropertiesBase<PriceChangeDetail>
	{
		private const string PriceGroupKey = "PriceChangePriceGroup";

		public PriceChange ()
		{
			operationType = OperationType.PriceChange;
		}

		public static Warehouse.Data.Model.LazyListModel<PriceChange> GetAll (DataQuery query)
		{
			return GetAll<PriceChange> (OperationType.PriceChange, query);
		}

		public PriceGroup PriceGroup
		{
			get { return (PriceGroup) (GetDoublePropertyValue (PriceGroupKey) ?? (double) PriceGroup.RetailPrice); }
			set { SetPropertyValue (PriceGroupKey, (int) value); }
		}

		public override void Commit ()
		{
			using (var transaction = new DbTransaction (BusinessDomain.DataAccessProvider)) {
				foreach (PriceChangeDetail detail in details) {
					Item item = Item.Cache.GetById (detail.ItemId);
					if (item == null)
						continue;
					detail.OldPrice = detail.OldPrice ?? item.GetPriceGroupPrice (PriceGroup);
					item.SetPriceGroupPrice (PriceGroup, detail.PriceOut);
					item.CommitChanges ();
				}
				CommitOperation ();
				CommitPropertiesAndFinalize (true);
				transaction.Complete ();
			}
		}

		public static PriceChange GetById (long id)
		{
			PriceChange priceChange = GetById<PriceChange> (OperationType.PriceChange, id);
			priceChange?.LoadAllProperties ();
			return priceChange;
		}
	}
}
