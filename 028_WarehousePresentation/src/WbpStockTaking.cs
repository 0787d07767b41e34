using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The stock-taking page: the quantity counted of each item beside what its location holds;
	/// Save books the differences and starts the next count.
	/// </summary>
	public class WbpStockTaking : WbpSale<StockTakingOperation, StockTakingDetail>
	{
		public WbpStockTaking () : base (null)
		{
		}

		public override string PageTitle => GetOperationTitle (Translator.GetString ("Stock-taking"));

		protected override void InitializeForm (long? operationId)
		{
			PartnerVisible = false;
			ReInitializeForm (operationId);
		}

		protected override StockTakingOperation GetById (long operationId) => StockTakingOperation.GetById (operationId);

		/// <summary>The counted quantity is typed in the quantity column; the available one stands beside it.</summary>
		protected override void InitializeQuantityColumn (ColumnController columns)
		{
			columns.Add (new Column (Translator.GetString ("Available"), new CellTextNumber ("ExpectedQuantity"), 0.1, "ExpectedQuantity"));
			base.InitializeQuantityColumn (columns);
			colQuantity.HeaderText = Translator.GetString ("Counted");
			colQuantity.ListCell.PropertyName = "EnteredQuantity";
		}

		protected override bool QtyColumnEvaluate (ref int row, double value)
		{
			operation.Details [row].EnteredQuantity = value;
			return true;
		}

		/// <summary>The lines of another operation are what was counted.</summary>
		protected override void LoadOperationDetails (Operation source)
		{
			base.LoadOperationDetails (source);
			foreach (StockTakingDetail detail in operation.Details)
				detail.EnteredQuantity = detail.Quantity;
		}

		public override bool ItemColumnEvaluate (int row, Item item, bool returnItem)
		{
			if (!base.ItemColumnEvaluate (row, item, returnItem))
				return false;
			StockTakingDetail detail = operation.Details [row];
			detail.ExpectedQuantity = Item.GetAvailability (detail.ItemId, operation.LocationId);
			detail.EnteredQuantity = detail.ExpectedQuantity;
			SetOperationTotal ();
			return true;
		}

		/// <summary>Takes what the location now holds of each line's item as its expected quantity.</summary>
		public void RefreshAvailability ()
		{
			foreach (StockTakingDetail detail in operation.Details)
				if (detail.ItemId > 0)
					detail.ExpectedQuantity = Item.GetAvailability (detail.ItemId, operation.LocationId);
			SetOperationTotal ();
		}

		protected override void OnLocationChanged ()
		{
			base.OnLocationChanged ();
			RefreshAvailability ();
		}
	}
}
