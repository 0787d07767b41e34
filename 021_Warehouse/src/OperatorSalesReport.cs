using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

internal sealed class OperatorSalesReport : ReceiptReportOperations {
    /// <summary>
    /// Determines whether the report allows filtering by users.
    /// </summary>
    /// <returns>True if the report allows filtering by users; False otherwise.</returns>
    public override bool AllowOperatorsManage() {
        // Always true: this report is organised per operator.
        return true;
    }

    #region Overrides

    /// <summary>
    /// Executes the report.
    /// </summary>
    /// <returns>Resulting data.</returns>
    protected override DataQueryResult ExecuteReport() {
        DataQuery query = GetDataQuery();
        // Limits the rows to sales, returns and the two conversion types; all other operation
        // types are excluded.
        query.Filters.Add(new DataFilter(DataFilterLogic.Include, new DbField(DataField.OperationType)) { Values = new object[] { OperationType.Sale, OperationType.Return, OperationType.ConvertInvoice, OperationType.ConvertReceipt } });
        // Rows are grouped by the user who performed the operation.
        return BusinessDomain.DataAccessProvider.ReportOperationsByUsers(query);
    }

    /// <summary>
    /// The last report query is not saved for this report.
    /// </summary>
    /// <param name="query">The query.</param>
    protected override void SaveLastQuery(DataQuery query) {}

    /// <summary>
    /// The last report query is not loaded for this report.
    /// </summary>
    protected override void LoadLastQuery() {}

    #endregion
}
