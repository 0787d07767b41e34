/*
 * Receipt report listing orders and sales with their date, party, tax-excluded total and receipt
 * number.
 */
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

internal sealed class OrdersAndSalesReport : ReceiptReport
{
	public OrdersAndSalesReport()
	{
	}

	/// <summary>
	/// Whether operators can manage this report follows the touch-screen setting.
	/// </summary>
	public override bool AllowOperatorsManage()
	{
		return TouchScreenConfiguration.AllowOperatorsManage;
	}

	public override string Title => Translator.GetString(StringDecoder.Decode(-56739849));

	/// <summary>
	/// Date and user filters act on the operation's opening date and opening user.
	/// </summary>
	public override DataFilterLabel DateLabel => DataFilterLabel.ReceiptDate;

	public override DataField DateField => DataField.OperationOpeningDate;

	public override DataFilterLabel UserLabel => DataFilterLabel.ReceiptUser;

	public override DataField UserField => DataField.OperationOpeningUser;

	protected override DataQueryResult ExecuteReport()
	{
		// The query is built from the base report's filters and sorted so the highest receipt
		// numbers come first. Running it is left to the data access provider.
		DataQuery query = GetDataQuery(null, null);
		query.OrderBy = DataField.ReceiptNumber;
		query.OrderDirection = SortDirection.Descending;
		DataQueryResult result = BusinessDomain.DataAccessProvider.ReportOrdersAndSales(query);
		return result;
	}

	protected override string ReportType => StringDecoder.Decode(-56739896);

	protected override DataField[] GetReportFields()
	{
		return new[] {DataField.OperationOpeningDate, DataField.OperationPartyName, DataField.OperationTotalTaxExcluded, DataField.ReceiptNumber};
	}
}
