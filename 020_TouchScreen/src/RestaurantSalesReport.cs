/*
 * Reports receipt sales per restaurant location, reusing the receipt report filters with a sale
 * date filter on the operation date and a restaurant table filter on the operation user field.
 */
using Warehouse.Business;
using Warehouse.Data;

sealed class RestaurantSalesReport : Warehouse.Business.Reporting.ReceiptReport
{
    public RestaurantSalesReport()
    {
    }

    /// <summary>
    /// Whether operators may manage this report follows the touch screen configuration.
    /// </summary>
    public override bool AllowOperatorsManage()
    {
        return TouchScreenConfiguration.AllowOperatorsManage;
    }

    public override string Title
    {
        get { return Translator.GetString("salesByRestaurantLocationReport"); }
    }

    public override DataFilterLabel DateLabel
    {
        get { return DataFilterLabel.SaleDate; }
    }

    public override DataField DateField
    {
        get { return DataField.OperationDate; }
    }

    public override DataFilterLabel UserLabel
    {
        get { return DataFilterLabel.RestaurantTable; }
    }

    public override DataField UserField
    {
        get { return DataField.OperationUser; }
    }

    protected override DataQueryResult ExecuteReport()
    {
        // Takes the base filtered query and orders rows by user name, descending, before handing
        // it to the data access provider.
        DataQuery query = base.GetDataQuery();
        query.OrderBy = DataField.UserName;
        query.OrderDirection = SortDirection.Descending;
        return BusinessDomain.DataAccessProvider.ReportSalesByRestaurantLocations(query);
    }

    protected override string ReportType
    {
        get { return "receiptReports-SalesByRestaurantLocation"; }
    }

    protected override DataField[] GetReportFields()
    {
        return new DataField[] { DataField.Code, DataField.UserName };
    }
}
