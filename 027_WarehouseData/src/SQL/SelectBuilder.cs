namespace Warehouse.Data.SQL;

/// <summary>
/// Puts a select statement together from its clauses: the columns, the FROM clause, the GROUP BY
/// columns and the row limit. A clause left empty is left out.
/// </summary>
public class SelectBuilder
{
    public List<SelectColumnInfo> SelectClause { get; } = new();

    public string FromClause { get; set; }

    public List<string> GroupByClause { get; set; } = new();

    public string LimitClause { get; set; } = string.Empty;

    /// <summary>The positions of the columns the result hides.</summary>
    public int[] GetHiddenColumns() =>
        SelectClause.Select((column, index) => column.IsHidden ? index : -1).Where(index => index >= 0).ToArray();

    /// <summary>The filters the statement always runs under; the builder itself puts no condition on the rows.</summary>
    public DataFilter[] GetDefaultFilters() => new DataFilter[0];

    public override string ToString()
    {
        string statement = "SELECT " + string.Join(", ", SelectClause.Select(column => column.Expression));
        if (!string.IsNullOrEmpty(FromClause))
            statement += " FROM " + FromClause;
        if (GroupByClause != null && GroupByClause.Count > 0)
            statement += " GROUP BY " + string.Join(", ", GroupByClause);
        if (!string.IsNullOrEmpty(LimitClause))
            statement += " LIMIT " + LimitClause;
        return statement;
    }
}
