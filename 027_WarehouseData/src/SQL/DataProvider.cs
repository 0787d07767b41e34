namespace Warehouse.Data.SQL;

/// <summary>
/// The common base of the SQL providers: the field names their statements use and the helper
/// that fills statements from objects.
/// </summary>
public abstract class DataProvider : Warehouse.Data.DataProvider
{
    protected DataProvider(ITranslationProvider translator, string server, uint serverPort, string user, string password)
        : base(translator, server, serverPort, user, password)
    {
    }

    public override FieldTranslationCollection FieldsTable { get; } = new FieldTranslationCollection();

    public override SqlHelper GetSqlHelper() => new SqlHelper(FieldsTable);

    /// <summary>Makes the tables of the shipped schema that a restored database lacks.</summary>
    public void EnsureDataStructureAfterRestore()
    {
        var tables = new HashSet<string>(GetAllTables(), StringComparer.OrdinalIgnoreCase);
        foreach (string statement in GetSchemaStatements())
            if (!tables.Contains(System.Text.RegularExpressions.Regex.Match(statement, @"^CREATE TABLE (\w+)").Groups[1].Value))
                ExecuteNonQuery(statement);
    }

    /// <summary>Turns the statement into the provider's dialect; the providers take the common SQL as it is.</summary>
    public virtual string AdjustSqlBeforeExecute(string sql) => sql;
}
