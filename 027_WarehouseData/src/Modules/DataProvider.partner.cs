namespace Warehouse.Data;

/// <summary>
/// The last operations of the kinds asked for, one row an operation (its lines summed), newest
/// first; the query's filters (such as a partner's) choose among them.
/// </summary>
public abstract partial class DataProvider
{
    private const string OperationsSummarySql = @"SELECT MIN(o.ID) AS OperationId, o.OperType AS DocumentOperationType, o.Acct AS OperationNumber,
  MAX(o.Date) AS OperationDate, MAX(o.PartnerID) AS PartnerId, MAX(COALESCE(p.Company, '')) AS PartnerName,
  MAX(o.ObjectID) AS OperationLocationId, MAX(COALESCE(l.Name, '')) AS LocationName, MAX(o.UserID) AS OperationUserId,
  SUM(o.Qtty) AS OperationDetailQuantity, MAX(o.Discount) AS OperationDetailDiscount, SUM(o.Qtty * o.PriceOut) AS OperationDetailTotalOut
FROM operations o
  LEFT JOIN partners p ON p.ID = o.PartnerID
  LEFT JOIN objects l ON l.ID = o.ObjectID
WHERE o.OperType IN ({0})
GROUP BY o.OperType, o.Acct";

    public DataQueryResult ReportOperationsSummary(DataQuery query, int maxRows, OperationType[] operationTypes)
    {
        if (operationTypes == null || operationTypes.Length == 0)
            return new DataQueryResult(query);

        DbParam[] types = operationTypes.Select((type, i) => new DbParam("type" + i, (int) type)).ToArray();
        DataQuery last = query.Clone();
        last.RowsLimit = maxRows;
        if (last.OrderBy is null || last.OrderDirection == SortDirection.None) {
            last.OrderBy = DataField.OperationDate;
            last.OrderDirection = SortDirection.Descending;
        }
        return ExecuteDataQuery(last, string.Format(OperationsSummarySql, string.Join(", ", types.Select(t => "@" + t.ParameterName))), types);
    }
}
