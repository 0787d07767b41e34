/*
 * Defines the sales-by-item report. The constructor sets a translated name, appends the filters a
 * user can set and a column order. ExecuteReport forwards the query it is given to the provider's
 * ReportSalesByGoods.
 */
using System.Text;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	public class ReportQuerySalesByGoods : ReportQueryBase
	{
		public ReportQuerySalesByGoods()
		{
			Name = Translator.GetString("Sales by Item Report");

			// Фильтры выборки
			AppendFilter(new FilterDateRange(false, false, DataFilterLabel.DocumentDate, DataField.RetailDocumentDate));
			AppendFilter(new FilterFind(false, true, DataFilterLabel.DocumentNumber, DataField.RetailDocumentSerial));
			AppendFilter(new FilterFind(false, true, DataFilterLabel.PartnerName, DataField.PartnerName));
			// The articul and barcode filters each take three DataFields in a single filter,
			// rather than one filter per field.
			AppendFilter(new FilterFind(false, true, DataFilterLabel.GoodArticul, DataField.GoodsArticul, DataField.GoodsArticuls, DataField.GoodsArticulsAdditional));
			AppendFilter(new FilterFind(false, true, DataFilterLabel.GoodBarcode, DataField.GoodsCode, DataField.GoodsCodes, DataField.GoodsShtrih));
			AppendFilter(new FilterGroupFind(false, true, DataFilterLabel.GoodsGroupName, DataField.GoodsGroupName));
			// Lot filters are added by the base class at this point, between the goods group and
			// goods type filters, and take that place in the filter order.
			AppendFiltersForLots();
			// The type, category and department name filters pass false as their second flag, like
			// the date range above, while the other finds and all the group finds here pass true.
			AppendFilter(new FilterFind(false, false, DataFilterLabel.GoodType, DataField.GoodsTypeName));
			AppendFilter(new FilterGroupFind(false, true, DataFilterLabel.GoodTypeGroupName, DataField.GoodsTypeGroupName));
			AppendFilter(new FilterFind(false, false, DataFilterLabel.GoodCategory, DataField.GoodsCategoryName));
			AppendFilter(new FilterGroupFind(false, true, DataFilterLabel.GoodCategoryGroupName, DataField.GoodsCategoryGroupName));
			AppendFilter(new FilterFind(false, false, DataFilterLabel.GoodsDepartmentName, DataField.GoodsDepartmentName));
			AppendFilter(new FilterGroupFind(false, true, DataFilterLabel.GoodsDepartmentGroupName, DataField.GoodsDepartmentGroupName));

			// Колонки отчета
			AppendOrder(new Order(DataField.RetailDocumentDate,
			                      DataField.RetailDocumentSerial,
			                      DataField.PartnerName,
			                      DataField.GoodsTypeName,
			                      DataField.GoodsDepartmentName,
			                      DataField.GoodsCategoryName));
		}

		#region ReportQueryBase implementation

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			// Forwards dataQuery unchanged; nothing in this class alters the query before handing
			// it to the provider.
			return BusinessDomain.DataAccessProvider.ReportSalesByGoods(dataQuery);
		}

		#endregion
	}
}
