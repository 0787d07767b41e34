using System.Data;
using Warehouse.Data.Model;

namespace Warehouse.Data;

public abstract partial class DataProvider
{
    /// <summary>
    /// Runs a report's statement under the query: its valid filters, its order and its row limit
    /// apply to the statement's result columns, which carry the fields' aliases. The rows are read
    /// when the result is first used, and again on a restart.
    /// </summary>
    public DataQueryResult ExecuteDataQuery(DataQuery query, string sql, params DbParam[] parameters)
    {
        var values = new List<DbParam>(parameters ?? new DbParam[0]);
        string statement = GetDataQueryStatement(query, sql, values);

        var result = new DataQueryResult(query);
        using (IDataReader reader = ExecuteReader(statement, values.ToArray()))
            result.Columns = Enumerable.Range(0, reader.FieldCount)
                .Select(i => new ColumnInfo { Name = reader.GetName(i), Field = FieldsTable.GetFieldByAlias(reader.GetName(i)) }).ToArray();
        DbParam[] arguments = values.ToArray();
        result.Result = new LazyTableModel(() => {
            var rows = new List<LazyTableDataRow>();
            using IDataReader reader = ExecuteReader(statement, arguments);
            while (reader.Read()) {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(new LazyTableDataRow(row.Select(v => v == DBNull.Value ? null : v).ToArray()));
            }
            return rows;
        });
        return result;
    }

    /// <summary>The rows of the statement under the query, as objects of T, read when the list is first used.</summary>
    public LazyListModel<T> ExecuteDataQuery<T>(DataQuery query, string sql, params DbParam[] parameters)
    {
        var values = new List<DbParam>(parameters ?? new DbParam[0]);
        string statement = GetDataQueryStatement(query, sql, values);
        return new LazyListModel<T>(() => ExecuteList<T>(statement, values.ToArray()));
    }

    /// <summary>The statement with the query's valid filters (their values added as parameters), order and row limit.</summary>
    private string GetDataQueryStatement(DataQuery query, string sql, List<DbParam> values)
    {
        var conditions = new List<string>();
        foreach (DataFilter filter in query.Filters.Where(f => f.IsValid && f.FilteredFields.Length > 0)) {
            string condition = string.Join(" OR ", filter.FilteredFields.Select(field => FilterCondition(filter, "`" + FieldsTable.GetFieldAlias(field) + "`", values)).Where(c => c != null));
            if (condition.Length > 0)
                conditions.Add("(" + condition + ")");
        }

        string statement = "SELECT * FROM (" + sql + ") query_result";
        if (conditions.Count > 0)
            statement += " WHERE " + string.Join(" AND ", conditions);
        if (query.OrderBy is not null && query.OrderDirection != SortDirection.None)
            statement += " ORDER BY `" + FieldsTable.GetFieldAlias(query.OrderBy) + "`" + (query.OrderDirection == SortDirection.Descending ? " DESC" : string.Empty);
        if (query.RowsLimit > 0)
            statement += " LIMIT " + query.RowsLimit.Value;
        return statement;
    }

    /// <summary>The condition a filter puts on one column, with its values as parameters; null where it has none.</summary>
    private static string FilterCondition(DataFilter filter, string column, List<DbParam> values)
    {
        string Param(object value)
        {
            var param = new DbParam("filter" + values.Count, value);
            values.Add(param);
            return "@" + param.ParameterName;
        }

        object[] given = filter.Values ?? new object[0];
        object first = given.FirstOrDefault();
        switch (filter.Logic) {
            case DataFilterLogic.Equals:
            case DataFilterLogic.Equal:
            case DataFilterLogic.Same:
            case DataFilterLogic.ExactMatch:
                return first == null ? column + " IS NULL" : column + " = " + Param(first);
            case DataFilterLogic.Include:
                return first == null ? null : column + " LIKE " + Param("%" + first + "%");
            case DataFilterLogic.OneOf:
            case DataFilterLogic.In:
                return given.Length == 0 ? "1 = 0" : column + " IN (" + string.Join(", ", given.Select(Param)) + ")";
            case DataFilterLogic.GreaterThanOrEqual:
            case DataFilterLogic.GreaterEqual:
            case DataFilterLogic.GreaterOrEqual:
                return first == null ? null : column + " >= " + Param(first);
            case DataFilterLogic.LessThan:
                return first == null ? null : column + " < " + Param(first);
            case DataFilterLogic.Between:
            case DataFilterLogic.IntervalBetween:
                var bounds = new List<string>();
                if (first != null)
                    bounds.Add(column + " >= " + Param(first));
                if (given.Length > 1 && given[1] != null)
                    bounds.Add(column + " <= " + Param(given[1]));
                return bounds.Count == 0 ? null : string.Join(" AND ", bounds);
            case DataFilterLogic.HasFlags:
            case DataFilterLogic.BitwiseAnd:
                return first == null ? null : "(" + column + " & " + Param(first) + ") <> 0";
            default:
                return null;
        }
    }
}
