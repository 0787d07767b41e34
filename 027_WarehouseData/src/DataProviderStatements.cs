using System.Data;
using System.Globalization;
using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// The SQL pieces and batch helpers that the extended data access (015) builds its statements
/// from. The base spells them for MySQL/MariaDB; the SQLite provider overrides those it spells
/// otherwise.
/// </summary>
public abstract partial class DataProvider
{
    /// <summary>The decimal places money columns are converted to.</summary>
    public static int DecimalPlaces { get; set; } = 4;

    /// <summary>The prefix of each operation type's document numbers.</summary>
    public static Dictionary<OperationType, string> OperationAbbreviations { get; } =
        Enum.GetValues(typeof(OperationType)).Cast<OperationType>().Distinct()
            .ToDictionary(t => t, t => new string(t.ToString().Where(char.IsUpper).ToArray()));

    /// <summary>The fields of an operation that are not stored in its rows.</summary>
    public static DataField[] OperationNonDBFields { get; } = { DataField.OperationTotalIn, DataField.OperationTotalOut };

    public virtual int MaxDeletedRows => 1000;

    public virtual int MaxInsertedRows => 500;

    /// <summary>The most parameters one statement may take, or null for no limit.</summary>
    public virtual int? MaxParams => 65535;

    public int PurchaseCurrencyPrecision { get; set; } = 4;

    /// <summary>The clause that limits the rows a batch of deletes reads.</summary>
    public string LimitDelete => " LIMIT " + MaxDeletedRows.ToString(CultureInfo.InvariantCulture);

    public string OperationDefaultAliases => "operations.Acct AS OperationNumber, operations.OperType AS OperationType, operations.Date AS OperationDate, " +
        "operations.PartnerID AS OperationPartnerId, operations.ObjectID AS OperationLocationId, operations.UserID AS OperationUserId";

    public string OperationDefaultGroupBy => "operations.Acct, operations.OperType, operations.Date, operations.PartnerID, operations.ObjectID, operations.UserID";

    public string OperationMainLocationAliases => OperationDefaultAliases + ", objects.Name AS LocationName";

    public string OperationMainLocationGroupBy => OperationDefaultGroupBy + ", objects.Name";

    public string OperationMainLocationPartnerAliases => OperationMainLocationAliases + ", partners.Company AS PartnerName";

    public string OperationMainLocationPartnerGroupBy => OperationMainLocationGroupBy + ", partners.Company";

    public string OperationMainLocationNoChildPartnerAliases => OperationMainLocationPartnerAliases;

    public string OperationMainLocationNoChildPartnerGroupBy => OperationMainLocationPartnerGroupBy;

    public string DocumentDefaultAliases => "ID AS DocumentId, Number AS DocumentNumber, Date AS DocumentDate";

    public string GetOperationDetailMeasureColumn() => "goods.Measure1 AS ItemMeasUnit";

    public string GetOperationDetailPriceOut(DataQuery query) => "operations.PriceOut";

    public string GetOperationDetailTotalIn(DataQuery query) => "operations.Qtty * operations.PriceIn";

    public string GetOperationDetailTotalOut(DataQuery query) => "operations.Qtty * operations.PriceOut";

    public string GetOperationDetailVatOutSum(DataQuery query) => "operations.Qtty * operations.VATOut";

    public string GetOperationPriceInColumns(DataQuery query, bool withTotal, bool withVat) =>
        "operations.PriceIn AS OperationDetailPriceIn" + (withTotal ? ", " + GetOperationDetailTotalIn(query) + " AS OperationDetailTotalIn" : string.Empty) +
        (withVat ? ", operations.VATIn AS OperationDetailVatIn" : string.Empty);

    public string GetOperationPriceOutColumns(DataQuery query, bool withTotal, bool withVat) =>
        "operations.PriceOut AS OperationDetailPriceOut" + (withTotal ? ", " + GetOperationDetailTotalOut(query) + " AS OperationDetailTotalOut" : string.Empty) +
        (withVat ? ", operations.VATOut AS OperationDetailVatOut" : string.Empty);

    public string GetOperationStatusColumn(DataQuery query) => "operations.Status AS OperationStatus";

    public string GetReportLotSelect(DataQuery query) => "operations.Lot AS LotNumber";

    public string GetReportLotJoin(DataQuery query) => string.Empty;

    public string GetReportLotGroup(DataQuery query) => ", operations.Lot";

    public virtual string GetCastAsLongStatement(string expression) => "CAST(" + expression + " AS SIGNED)";

    public virtual string GetIsNumericStatement(string expression) => "(" + expression + " REGEXP '^-?[0-9]+$')";

    public virtual string GetConcatStatement(params string[] expressions) => "CONCAT(" + string.Join(", ", expressions) + ")";

    public virtual string GetGroupConcatStatement(string expression, string separator) => "GROUP_CONCAT(" + expression + " SEPARATOR " + separator + ")";

    public virtual string GetDateFromDateTime(string expression) => "DATE(" + expression + ")";

    public virtual string GetDateWithYearAndMonthOnly(string expression) => "DATE_FORMAT(" + expression + ", '%Y-%m-01')";

    public virtual string GetAddMinutes(string expression, int minutes) => "DATE_ADD(" + expression + ", INTERVAL " + minutes.ToString(CultureInfo.InvariantCulture) + " MINUTE)";

    public virtual string GetDaysDiff(string to, string from) => "DATEDIFF(" + to + ", " + from + ")";

    /// <summary>A table with one row per day from <paramref name="from"/> to <paramref name="to"/>, its column named <paramref name="column"/>.</summary>
    public string GetDaysEnumerationTable(string column, DateTime from, DateTime to)
    {
        var days = new List<string>();
        for (DateTime day = from.Date; day <= to.Date; day = day.AddDays(1))
            days.Add("SELECT " + GetDateFromDateTime("'" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'") + (days.Count == 0 ? " AS " + column : string.Empty));
        return "(" + string.Join(" UNION ALL ", days) + ")";
    }

    /// <summary>The names of the tags attached to the location of the row (only the given tag, when one is given), comma separated.</summary>
    public string GetAttachedTagsConcatStatement(string tableAlias, string locationColumn, string tagAlias, long? tagId) =>
        GetAttachedTagsStatement("t.Name", tableAlias, locationColumn, tagId);

    /// <summary>The ids of the tags attached to the location of the row (only the given tag, when one is given), comma separated.</summary>
    public string GetAttachedTagsIdConcatStatement(string tableAlias, string locationColumn, string tagAlias, long? tagId) =>
        GetAttachedTagsStatement("t.ID", tableAlias, locationColumn, tagId);

    private string GetAttachedTagsStatement(string column, string tableAlias, string locationColumn, long? tagId) =>
        "(SELECT " + GetGroupConcatStatement(column, "', '") + " FROM locationstags_locations tl JOIN locationstags t ON t.ID = tl.TagID WHERE tl.LocationID = " +
        tableAlias + "." + locationColumn + (tagId.HasValue ? " AND t.ID = " + tagId.Value.ToString(CultureInfo.InvariantCulture) : string.Empty) + ")";

    /// <summary>How many locations are in the groups (or in all, when none is given).</summary>
    public int GetLocationsCount(string name, long[] groupIds, bool onlyWithoutGroup)
    {
        var parameters = new List<DbParam>();
        string where = "Deleted = 0";
        if (groupIds != null && groupIds.Length > 0) {
            where += " AND GroupID IN (" + string.Join(", ", groupIds.Select((g, i) => "@group" + i)) + ")";
            parameters.AddRange(groupIds.Select((g, i) => new DbParam("group" + i, g)));
        }
        if (!string.IsNullOrEmpty(name)) {
            where += " AND Name = @name";
            parameters.Add(new DbParam("name", name));
        }
        return ExecuteScalar<int>("SELECT COUNT(*) FROM objects WHERE " + where, parameters.ToArray());
    }

    public bool IsDBNull(object value) => value == null || value is DBNull;

    /// <summary>Writes an integer value straight into the statement instead of binding it; false for other values.</summary>
    public bool TryGetInlinedParameter(DbParam parameter, ref string text)
    {
        if (parameter.Value is int || parameter.Value is long) {
            text = Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
            return true;
        }
        text = "@" + parameter.ParameterName;
        return false;
    }

    public T[] ExecuteArray<T>(string sql, params DbParam[] parameters) => ExecuteList<T>(sql, parameters).ToArray();

    public LazyListModel<T> ExecuteLazyModel<T>(string sql, params DbParam[] parameters) => new LazyListModel<T>(() => ExecuteList<T>(sql, parameters));

    /// <summary>The first two columns of the rows as keys and values; a repeated key keeps its first value.</summary>
    public Dictionary<TKey, TValue> ExecuteDictionary<TKey, TValue>(string sql, params DbParam[] parameters)
    {
        var result = new Dictionary<TKey, TValue>();
        using (IDataReader reader = ExecuteReader(sql, parameters))
            while (reader.Read()) {
                TKey key = ConvertValue<TKey>(reader.GetValue(0));
                if (!result.ContainsKey(key))
                    result.Add(key, ConvertValue<TValue>(reader.GetValue(1)));
            }
        return result;
    }

    /// <summary>The first row as its values by column name, or null.</summary>
    public object ExecuteObject(string sql, params DbParam[] parameters)
    {
        using (IDataReader reader = ExecuteReader(sql, parameters)) {
            if (!reader.Read())
                return null;
            return Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i));
        }
    }

    /// <summary>Inserts the rows into the table, as many in one statement as the provider allows.</summary>
    public void BulkInsert(string table, string columns, List<List<DbParam>> rows, string suffix)
    {
        int perRow = Math.Max(1, rows.FirstOrDefault()?.Count ?? 1);
        int batch = Math.Max(1, Math.Min(MaxInsertedRows, (MaxParams ?? int.MaxValue) / perRow));
        for (int start = 0; start < rows.Count; start += batch) {
            var parameters = new List<DbParam>();
            var values = new List<string>();
            foreach (List<DbParam> row in rows.Skip(start).Take(batch)) {
                values.Add("(" + string.Join(", ", row.Select(p => "@b" + parameters.Count + "_" + p.ParameterName.TrimStart('@'))) + ")");
                int index = parameters.Count;
                parameters.AddRange(row.Select(p => new DbParam("b" + index + "_" + p.ParameterName.TrimStart('@'), p.Value)));
            }
            ExecuteNonQuery("INSERT INTO " + table + " (" + columns + ") VALUES " + string.Join(", ", values) + " " + suffix, parameters.ToArray());
        }
    }

    /// <summary>Deletes the rows of the table whose key column holds one of the keys, as many in one statement as the provider allows.</summary>
    public void BulkDelete(string table, string keyColumn, List<object> keys, string suffix)
    {
        int batch = Math.Max(1, Math.Min(MaxDeletedRows, MaxParams ?? int.MaxValue));
        for (int start = 0; start < keys.Count; start += batch) {
            DbParam[] parameters = keys.Skip(start).Take(batch).Select((key, i) => new DbParam("k" + i, key)).ToArray();
            ExecuteNonQuery("DELETE FROM " + table + " WHERE " + keyColumn + " IN (" + string.Join(", ", parameters.Select(p => "@" + p.ParameterName)) + ") " + suffix, parameters);
        }
    }

    /// <summary>Makes a temporary table of ids under a name no other one has, and gives that name back.</summary>
    public void CreateTempIdTable(ref string name)
    {
        name += "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        ExecuteNonQuery("CREATE TEMPORARY TABLE " + name + " (ID BIGINT NOT NULL)");
    }

    public void DropTempIdTable(string name) => ExecuteNonQuery("DROP TABLE " + name);

    /// <summary>Marks the document number as taken; false when it is taken already.</summary>
    public bool SetOperationIdInUse(string number)
    {
        if (ExecuteScalar<long>("SELECT COUNT(*) FROM numbers_in_use WHERE Number = @number", new DbParam("number", number)) > 0)
            return false;
        ExecuteNonQuery("INSERT INTO numbers_in_use (Number) VALUES (@number)", new DbParam("number", number));
        return true;
    }

    /// <summary>Sets the item's purchase price, and the price of its stock (at the location, or everywhere for 0).</summary>
    public void UpdateItemPriceIn(long itemId, long locationId, double priceIn)
    {
        ExecuteNonQuery("UPDATE goods SET PriceIn = @price WHERE ID = @item", new DbParam("price", priceIn), new DbParam("item", itemId));
        ExecuteNonQuery("UPDATE store SET Price = @price WHERE GoodID = @item" + (locationId > 0 ? " AND ObjectID = @location" : string.Empty),
            new DbParam("price", priceIn), new DbParam("item", itemId), new DbParam("location", locationId));
    }

    /// <summary>Keeps the change of one of an item's prices, with what changed it and who, in the items' price history.</summary>
    public void TrackItemPriceChange(long itemId, DataField field, double oldValue, double newValue, OperationType operationType, long operationId, DateTime date, long userId)
    {
        if (Math.Abs(oldValue - newValue) < 0.0000001)
            return;
        ExecuteNonQuery(@"INSERT INTO item_price_changes (GoodID, Field, OldValue, NewValue, OperType, Acct, Date, UserID)
VALUES (@item, @field, @old, @new, @type, @acct, @date, @user)", new DbParam("item", itemId), new DbParam("field", field.ToString()),
            new DbParam("old", oldValue), new DbParam("new", newValue), new DbParam("type", (int) operationType), new DbParam("acct", operationId),
            new DbParam("date", date), new DbParam("user", userId));
    }

    /// <summary>
    /// Stores one detail of an operation in the operations table from their [DbColumn] fields: a
    /// detail with an id is updated, another one inserted.
    /// </summary>
    public void AddUpdateDetail(object operation, object detail, bool checkSerialNumbers, ItemsManagementType itemsManagementType, bool addItemInfo, DataField priceInField, bool updatePriceIn)
    {
        SqlHelper helper = GetSqlHelper();
        helper.AddObject(operation);
        helper.AddObject(detail);
        DataField[] excluded = OperationNonDBFields.Concat(new[] { DataField.OperationDetailId }).Concat(updatePriceIn ? new DataField[0] : new[] { priceInField }).ToArray();
        if (Convert.ToInt64(helper.GetObjectValue(DataField.OperationDetailId) ?? 0L) > 0)
            ExecuteNonQuery("UPDATE operations SET " + helper.GetSetStatement(excluded) + " WHERE ID = @" + FieldsTable.GetFieldAlias(DataField.OperationDetailId), helper.Parameters);
        else
            BulkInsert("operations", helper.GetColumns(excluded), new List<List<DbParam>> { helper.GetParameters(excluded) }, string.Empty);
    }
}
