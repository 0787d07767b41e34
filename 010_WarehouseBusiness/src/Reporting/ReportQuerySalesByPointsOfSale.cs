/*
 * Defines the sales-by-location report. Its constructor sets a translated name and appends
 * filters, and ExecuteReport hands the query to the provider's ReportSalesByPointsOfSale. Unlike
 * the sales-by-item report, it appends no column order and no category filters.
 */
using System.Text;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	public class ReportQuerySalesByPointsOfSale : ReportQueryBase
	{
		public ReportQuerySalesByPointsOfSale()
		{
			Name = Translator.GetString("Sales by Location Report");

			// Here the date range passes true as its second flag, where the sales-by-item report
			// passes false.
			AppendFilter(new FilterDateRange(false, true, DataFilterLabel.DocumentDate, DataField.RetailDocumentDate));
			AppendFilter(new FilterFind(false, true, DataFilterLabel.DocumentNumber, DataField.RetailDocumentSerial));
			AppendFilter(new FilterFind(false, true, DataFilterLabel.PartnerName, DataField.PartnerName));
			AppendFilter(new FilterFind(false, true, DataFilterLabel.GoodArticul, DataField.GoodsArticul, DataField.GoodsArticuls, DataField.GoodsArticulsAdditional));
			AppendFilter(new FilterFind(false, true, DataFilterLabel.GoodBarcode, DataField.GoodsCode, DataField.GoodsCodes, DataField.GoodsShtrih));
			AppendFilter(new FilterGroupFind(false, true, DataFilterLabel.GoodsGroupName, DataField.GoodsGroupName));
			AppendFiltersForLots();
			AppendFilter(new FilterFind(false, true, DataFilterLabel.GoodsDepartmentName, DataField.GoodsDepartmentName));
			AppendFilter(new FilterGroupFind(false, true, DataFilterLabel.GoodsDepartmentGroupName, DataField.GoodsDepartmentGroupName));
			AppendFilter(new FilterFind(false, true, DataFilterLabel.GoodType, DataField.GoodsTypeName));
			AppendFilter(new FilterGroupFind(false, true, DataFilterLabel.GoodTypeGroupName, DataField.GoodsTypeGroupName));
			// The only comparison filter in either report, applied to GoodsDiscount.
			AppendFilter(new FilterCompare(false, true, DataFilterLabel.GoodsDiscount, DataField.GoodsDiscount));
		}

		#region ReportQueryBase implementation

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			// Forwards dataQuery unchanged to the provider.
			return BusinessDomain.DataAccessProvider.ReportSalesByPointsOfSale(dataQuery);
		}

		#endregion
	}
}
