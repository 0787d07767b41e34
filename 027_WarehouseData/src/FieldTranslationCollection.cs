namespace Warehouse.Data;

/// <summary>
/// The names of the data fields in a provider's SQL: the column a field is read from and the
/// alias its result column is given. A field without a column of its own is the column of its name.
/// </summary>
public class FieldTranslationCollection
{
    private readonly Dictionary<DbField, string> names = new();

    public void Add(DbField field, string name) => names[field] = name;

    public string GetFieldName(DbField field) => names.TryGetValue(field, out string name) ? name : GetFieldAlias(field);

    public string GetFieldAlias(DbField field) => field.ToString();

    /// <summary>Whether a field's other column (the one that holds prices with VAT) is read; the providers name one column per field.</summary>
    public bool UseAltNames { get; set; }

    /// <summary>The column a field is read from, as SQL text names it.</summary>
    public string GetFieldFullName(DbField field) => GetFieldName(field);

    /// <summary>The name a statement gives the parameter of that name.</summary>
    public string GetParameterName(string parameterName) => "@" + parameterName;

    /// <summary>The field whose alias the result column has, or null.</summary>
    public DbField GetFieldByAlias(string alias) =>
        (Enum.TryParse(alias, false, out DataField field) || Enum.TryParse(alias, true, out field)) && Enum.IsDefined(typeof(DataField), field) ? field : null;
}
