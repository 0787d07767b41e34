using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// Sales report, one row a sold line: the sale's date and time, its number, the client, the
	/// item, the location and the line's value (Size).
	/// </summary>
	public class ReportQuerySales : ReportQueryBase
	{
		public ReportQuerySales ()
		{
			Name = Translator.GetString ("Sales Report");

			AppendFilter (new FilterDateRange (false, true, DataFilterLabel.DocumentDate, DataField.OrderDate));
			// the sale's date and time
			AppendFilter (new FilterDateTimeRange (false, true, DataFilterLabel.SaleDate, DataField.OperationDateTime));
			AppendFilter (new FilterFind (false, true, DataFilterLabel.DocumentNumber, DataField.OperationNumber));
			AppendFilter (new FilterFind (false, true, DataFilterLabel.PartnerName, DataField.ClientName));
			AppendFilter (new FilterFind (false, false, DataFilterLabel.GoodArticul, DataField.GoodsArticul));
			AppendFilter (new FilterFind (false, false, DataFilterLabel.GoodBarcode, DataField.GoodsCode));
			AppendFilter (new FilterFind (false, true, DataFilterLabel.Location, DataField.ConditionName));
			AppendFilter (new FilterFind (false, true, DataFilterLabel.Item, DataField.GoodsName));
			AppendFilter (new FilterGroupFind (false, true, DataFilterLabel.GoodsGroupName, DataField.GoodsGroupName));
			AppendFiltersForLots ();
			AppendFilter (new FilterCompare (false, true, DataFilterLabel.GoodsDiscount, DataField.GoodsDiscount));
		}

		public override DataQueryResult ExecuteReport (DataQuery dataQuery)
		{
			return BusinessDomain.DataAccessProvider.ReportSales (dataQuery);
		}
	}
}
