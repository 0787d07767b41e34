using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// The revisions of the tables the POS terminals load: each row carries the revision (Nomrev) it
/// was last changed in, a table's revision is its highest, and a terminal is sent the rows newer
/// than the revision it holds; one at revision 0 holds nothing and is sent every row that is not deleted.
/// </summary>
public abstract partial class DataProvider
{
    public int MnrevGoodsGroups() => MaxRevision("goodsgroups");
    public int MnrevGoods(string projects) => MaxRevision("goods", "ProektID", projects);
    public int MnrevPartners() => MaxRevision("partners");
    public int MnrevInfKart() => MaxRevision("infkart");
    public int MnrevOperPos() => MaxRevision("operpos");
    public int MnrevPaymentMethod() => MaxRevision("paymenttypes");

    /// <summary>The highest revision of the goods' terminal prices, of the goods of the projects.</summary>
    public int MnrevCenaGoods(string projects)
    {
        var parameters = new List<DbParam>();
        return ExecuteScalar<int>("SELECT COALESCE(MAX(c.Nomrev), 0) FROM cenagoods c JOIN goods g ON g.ID = c.ID WHERE " +
            ProjectsFilter("g.ProektID", projects, parameters), parameters.ToArray());
    }

    public DataQueryResult IdInfKart(DataQuery query, uint revision) => RevisionIds(query, "infkart", revision);
    public DataQueryResult IdOpers(DataQuery query, uint revision) => RevisionIds(query, "operpos", revision);

    /// <summary>The terminal prices newer than the revision, of the goods of the projects: their ids and revisions.</summary>
    public DataQueryResult IdCenaGoods(DataQuery query, uint revision, string projects)
    {
        var parameters = new List<DbParam> { new DbParam("rev", (long) revision) };
        return IdsResult(query, "SELECT c.ID, c.Nomrev FROM cenagoods c JOIN goods g ON g.ID = c.ID WHERE (@rev = 0 OR c.Nomrev > @rev) AND " +
            ProjectsFilter("g.ProektID", projects, parameters) + " ORDER BY c.ID", parameters);
    }

    public List<T> GetAllPaymentMethods<T>() =>
        ExecuteList<T>("SELECT ID AS Id, Name, PaymentMethod AS BaseType, Nomrev FROM paymenttypes ORDER BY ID");

    private int MaxRevision(string table, string projectColumn = null, string projects = null)
    {
        var parameters = new List<DbParam>();
        return ExecuteScalar<int>($"SELECT COALESCE(MAX(Nomrev), 0) FROM {table} WHERE " +
            ProjectsFilter(projectColumn, projects, parameters), parameters.ToArray());
    }

    /// <summary>
    /// The rows of the table newer than the revision (deleted ones too, so that the terminal drops
    /// them), or at revision 0 those that are not deleted; of the projects where a column is given.
    /// </summary>
    private DataQueryResult RevisionIds(DataQuery query, string table, long revision, string projectColumn = null, string projects = null)
    {
        var parameters = new List<DbParam> { new DbParam("rev", revision) };
        return IdsResult(query, $"SELECT ID, Nomrev FROM {table} WHERE (@rev = 0 AND Deleted = 0 OR @rev > 0 AND Nomrev > @rev) AND " +
            ProjectsFilter(projectColumn, projects, parameters) + " ORDER BY ID", parameters);
    }

    private DataQueryResult IdsResult(DataQuery query, string sql, List<DbParam> parameters)
    {
        List<LazyTableDataRow> rows = ExecuteList<ObjectsContainer<int, int>>(sql, parameters.ToArray())
            .ConvertAll(row => new LazyTableDataRow(new object[] { row.Value1, row.Value2 }));
        return new DataQueryResult(query) {
            Columns = new[] { new ColumnInfo { Name = "ID" }, new ColumnInfo { Name = "Nomrev" } },
            Result = new LazyTableModel(() => rows)
        };
    }

    /// <summary>The column in the comma list of project numbers; no list, or no column, keeps every row.</summary>
    private static string ProjectsFilter(string column, string projects, List<DbParam> parameters)
    {
        if (column == null || string.IsNullOrEmpty(projects))
            return "1 = 1";

        string[] numbers = projects.Split(',');
        for (int i = 0; i < numbers.Length; i++)
            parameters.Add(new DbParam("project" + i, int.Parse(numbers[i])));
        return $"{column} IN ({string.Join(", ", numbers.Select((n, i) => "@project" + i))})";
    }
}
