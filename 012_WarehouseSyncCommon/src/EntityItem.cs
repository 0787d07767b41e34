/*
 * Represents one database record as a table name, an id column and a column-to-value dictionary,
 * tagged with a change type. It can be built from a change record, copied from another item, or
 * read from the current row of a data reader. Before and after JSON serialization, the two Fix
 * methods use the table descriptors in DatabaseRegistry to coerce date and blob columns to
 * consistent types. Equality compares Table, IdValue and every value, and Diff reports the same
 * differences as readable text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Sync.Common;

/// <summary>
/// The debugger shows the table and IdValue, so IdField must already be set and present in Values,
/// or the display shows an error.
/// </summary>
[DebuggerDisplay("Table: {Table}, ID: {IdValue}")]
public class EntityItem
{
    private string _table;
    private string _idField;
    private ChangeType _changeType;
    private bool _invalid;
    /// <summary>
    /// Created on first read by the Values getter; the constructors assign it directly.
    /// </summary>
    private Dictionary<string, object> _values;

    public EntityItem()
    {
    }

    /// <summary>
    /// Builds an item from a change record, resolving the id column from the tracked tables, then
    /// the system tables, and finally an empty id field when neither lookup yields a descriptor.
    /// </summary>
    public EntityItem(ChangeItem item)
    {
        Table = item.Table;

        // IdField is needed to easily serialize and deserialize entities
        // Ex. Deserializing a table, locates the Main-Id-Field and wraps up the table as an entity.
        IdField = (DatabaseRegistry.TrackedTables[item.Table] ?? DatabaseRegistry.SystemTables[item.Table] ?? new TableDescriptor(item.Table, string.Empty)).IdField;
        ChangeType = item.ChangeType;
        // The foreign ids become the initial values; this replaces the whole dictionary.
        _values = item.ForeignIds.ToDictionary(a => a.Key, a => (object)a.Value);
        // Set last because the setter writes Values[IdField]: if it ran before the dictionary was
        // replaced, the id would be lost, and without IdField the key would be null.
        IdValue = item.IdValue;
    }

    /// <summary>
    /// Copy constructor: Values becomes a new dictionary, but reference values such as byte arrays
    /// are shared with the source item.
    /// </summary>
    public EntityItem(EntityItem item)
    {
        Table = item.Table;

        // IdField is needed to easily serialize and deserialize entities
        // Ex. Deserializing a table, locates the Main-Id-Field and wraps up the table as an entity.
        IdField = item.IdField;
        ChangeType = item.ChangeType;
        _values = item.Values.ToDictionary(a => a.Key, a => a.Value);
        IdValue = item.IdValue;
    }

    /// <summary>
    /// Reads every column of the reader's current row; IdField stays unset here, so a caller must
    /// assign it before IdValue, ToString or the equality members are used.
    /// </summary>
    public EntityItem(IDataReader reader, string table)
    {
        // Not able to provide an idfield locator here, due to possible joins...
        Table = table;

        for(var i = 0; i < reader.FieldCount; i++)
        {
            var name = reader.GetName(i);

            try
            {
                var value = reader.GetValue(i);
                // Database nulls are stored as plain null so the Fix and compare methods see a
                // single null form.
                if (value == DBNull.Value)
                {
                    value = null;
                }
                Values[name] = value;
            }
            catch (Exception exc)
            {
                // Fallback for columns the reader cannot read with GetValue: only declared date
                // columns are recovered, by parsing their raw string.
                var t = DatabaseRegistry.TrackedTables[table] ?? DatabaseRegistry.SystemTables[table];
                var n = name.ToLowerInvariant();
                // Column names are compared case-insensitively against the descriptor's date
                // fields.
                if (t.DateFields.All(a => a.ToLowerInvariant() != n))
                {
                    // This is not a date field. We can't do anything here...
                    throw new FormatException($"Unable to read field '{name}' from table '{table}'. Tried to read field value '{reader.GetString(i)}' without success.", exc);
                }

                // Treat as legacy table data, where dates are stored as string values.
                Values[name] = Convert.ToDateTime(reader.GetString(i));
                // Marks the item so callers can tell that a value was recovered from legacy string
                // data.
                Invalid = true;
            }
        }
    }

    /// <summary>
    /// Table identifier
    /// </summary>
    public string Table
    {
        get => _table;
        set => _table = value;
    }

    /// <summary>
    /// Record identifier field name in table
    /// </summary>
    public string IdField
    {
        get => _idField;
        set => _idField = value;
    }

    /// <summary>
    /// Record identifier value
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string IdValue
    {
        // Throws if Values has no entry under IdField; a null id value reads as an empty string.
        get => (Values[IdField] ?? string.Empty).ToString();
        set => Values[IdField] = value;
    }

    /// <summary>
    /// Type of change
    /// </summary>
    public ChangeType ChangeType
    {
        get => _changeType;
        set => _changeType = value;
    }

    /// <summary>
    /// This entity item is invalid (example. contains fields which have changed their data type)
    /// </summary>
    public bool Invalid
    {
        get => _invalid;
        set => _invalid = value;
    }

    /// <summary>
    /// All values from database (column name = value)
    /// </summary>
    public Dictionary<string, object> Values
    {
        // Lazily creates the dictionary, so Values is never null when read.
        get => _values ?? (_values = new Dictionary<string, object>());
        set => _values = value;
    }

    /// <summary>
    /// Converts special values to proper types after the entity has been deserialized
    /// e.g. Dates and other special types which JSON serializer can misinterpret
    /// </summary>
    /// <returns></returns>
    public bool FixValuesAfterDeserialization(bool blobsToByteArray = true, string defaultTable = null)
    {
        // defaultTable is used only for the lookup and is not stored in Table, unlike
        // FixValuesBeforeSerialization.
        var table = Table ?? defaultTable;
        var file = DatabaseRegistry.TrackedTables[table] ?? DatabaseRegistry.SystemTables[table];

        // Returns false with no changes when neither registry describes the table.
        if (file == null)
        {
            return false;
        }

        var fixedValues = false;

        foreach (var field in file.DateFields)
        {
            if (Values.TryGetValue(field, out var valueObj))
            {
                // Any non-DateTime value enters this branch, including null, which is written back
                // as null and still counts as fixed; other plain values are converted and then
                // shifted to UTC.
                if (!(valueObj is DateTime))
                {
                    if (valueObj is Newtonsoft.Json.Linq.JToken token)
                    {
                        // A JSON null token becomes a real null rather than a conversion attempt.
                        if (token.HasValues || (token as Newtonsoft.Json.Linq.JValue)?.Value != null)
                        {
                            // To which timezone does this refer to by default? local or UTC?
                            valueObj = (DateTime?)token;
                        }
                        else
                        {
                            valueObj = null;
                        }
                    }
                    else if(valueObj != null)
                    {
                        // To which timezone does this refer to by default? local or UTC?
                        valueObj = Convert.ToDateTime(valueObj).ToUniversalTime();
                    }

                    Values[field] = valueObj;
                    fixedValues = true;
                }
            }
        }

        foreach (var field in file.BlobFields)
        {
            if (Values.TryGetValue(field, out var valueObj))
            {
                // Blob columns are normalised either to byte arrays or to base64 strings,
                // depending on the flag.
                if (blobsToByteArray)
                {
                    if (!(valueObj is byte[]))
                    {
                        if (valueObj is Newtonsoft.Json.Linq.JToken token)
                        {
                            if (token.HasValues || (token as Newtonsoft.Json.Linq.JValue)?.Value != null)
                            {
                                valueObj = (byte[])token;
                            }
                            else
                            {
                                valueObj = null;
                            }
                        }
                        else if (valueObj is string)
                        {
                            // A string is treated as base64; values that are neither token nor
                            // string are written back unchanged but still reported as fixed.
                            valueObj = Convert.FromBase64String((string)valueObj);
                        }

                        Values[field] = valueObj;
                        fixedValues = true;
                    }
                }
                else
                {
                    // Reverse direction: tokens become strings and byte arrays become base64 text.
                    if (!(valueObj is string))
                    {
                        if (valueObj is Newtonsoft.Json.Linq.JToken token)
                        {
                            if (token.HasValues || (token as Newtonsoft.Json.Linq.JValue)?.Value != null)
                            {
                                valueObj = (string)token;
                            }
                            else
                            {
                                valueObj = null;
                            }
                        }
                        else if (valueObj is byte[])
                        {
                            valueObj = Convert.ToBase64String((byte[])valueObj);
                        }

                        Values[field] = valueObj;
                        fixedValues = true;
                    }
                }
            }
        }

        // For the UserInformation table, any passwordHash value is dropped from the item.
        if (table == "UserInformation")
        {
            if (Values.ContainsKey("passwordHash"))
            {
                Values.Remove("passwordHash");
                fixedValues = true;
            }
        }

        // True if at least one value was rewritten or removed.
        return fixedValues;
    }

    public bool FixValuesBeforeSerialization(string defaultTable = null)
    {
        // Unlike the after-deserialization step, a missing Table is filled in from defaultTable,
        // so the item is changed even if no value is fixed.
        if (Table == null)
        {
            if (defaultTable == null)
            {
                return false;
            }
            Table = defaultTable;
        }

        var file = DatabaseRegistry.TrackedTables[Table] ?? DatabaseRegistry.SystemTables[Table];

        if (file == null)
        {
            return false;
        }

        var fixedValues = false;

        foreach (var field in file.DateFields)
        {
            if (Values.TryGetValue(field, out var valueObj))
            {
                if (valueObj != null)
                {
                    DateTime value;
                    // Only the DateTime.MinValue and DateTime.MaxValue extremes are moved one day
                    // inward; every other DateTime is left as it is and not counted.
                    if ((valueObj is DateTime))
                    {
                        var timeOfDay = (DateTime)valueObj;
                        value = timeOfDay;
                        if (value == DateTime.MinValue)
                        {
                            // For example, DateTime.MinValue becomes one day after
                            // DateTime.MinValue.
                            value = value.AddDays(1);
                        }
                        else if (value == DateTime.MaxValue)
                        {
                            value = value.AddDays(-1);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if(valueObj is string)
                    {
                        // Strings are parsed with Convert.ToDateTime, using the current culture.
                        value = Convert.ToDateTime(valueObj);
                    }
                    else
                    {
                        // Any other non-null type is replaced with the same one-day-after-minimum
                        // value.
                        value = DateTime.MinValue.AddDays(1);
                    }

                    Values[field] = value;
                    fixedValues = true;
                }
            }
        }

        return fixedValues;
    }

    /// <summary>
    /// False if item is null or if either side lacks the key; otherwise compares using IsEqual.
    /// </summary>
    public bool ValueIsEqual(EntityItem item, string key)
    {
        if ((object)item == null)
            return false;

        if (!Values.TryGetValue(key, out var value))
        {
            return false;
        }

        if (!item.Values.TryGetValue(key, out var other))
        {
            return false;
        }

        return IsEqual(value, other);
    }

    public bool ValueIsEqual(string key, object value)
    {
        if (!Values.TryGetValue(key, out var a))
        {
            return false;
        }
        return IsEqual(a, value);
    }

    /// <summary>
    /// Returns null when the items match, or when b is this same instance; otherwise returns one
    /// line per difference, joined with CRLF.
    /// </summary>
    public string Diff(EntityItem b, string aLabel = "A", string bLabel = "B")
    {
        if ((object)b == null)
        {
            return $"{bLabel} == null";
        }
        if ((object)this == (object)b)
        {
            return null;
        }
        var list = new List<string>();
        if (Table != b.Table)
        {
            list.Add($"{aLabel}.Table: {Table} != {bLabel}.Table: {b.Table}");
        }
        if (IdValue != b.IdValue)
        {
            list.Add($"{aLabel}.IdValue: {IdValue} != {bLabel}.IdValue: {b.IdValue}");
        }
        if (Values.Count != b.Values.Count)
        {
            list.Add($"{aLabel}.Values.Count: {Values.Count} != {bLabel}.Values.Count: {b.Values.Count}");
        }
        // Keys that exist only in b are listed first, then every key of this item is checked
        // against b.
        list.AddRange(b.Values.Where(a => !Values.ContainsKey(a.Key)).Select(a => $"{aLabel}.Values[\"{a.Key}\"] == null"));
        foreach (var kvp in Values)
        {
            if (!b.Values.TryGetValue(kvp.Key, out var otherV))
            {
                list.Add($"{bLabel}.Values[\"{kvp.Key}\"] == null");
            }
            var value = kvp.Value;
            var otherIsNull = otherV == null;
            var valueIsNull = value == null;
            if (otherIsNull && valueIsNull)
            {
                continue;
            }
            if (otherIsNull)
            {
                list.Add($"{aLabel}.Values[\"{kvp.Key}\"] == null && {bLabel}.Values[\"{kvp.Key}\"] == {value}");
            }
            if (valueIsNull)
            {
                list.Add($"{aLabel}.Values[\"{kvp.Key}\"] == {otherV} && {bLabel}.Values[\"{kvp.Key}\"] == null");
            }

            if(!otherIsNull && !valueIsNull)
            {
                if (!IsEqual(otherV, value))
                {
                    list.Add($"{aLabel}.Values[\"{kvp.Key}\"] == {otherV} != {bLabel}.Values[\"{kvp.Key}\"] == {value}");
                }
            }
        }
        if (list.Count > 0)
        {
            return string.Join("\r\n", list);
        }
        return null;
    }

    public static bool operator ==(EntityItem a, EntityItem b)
    {
        // Full comparison: no ignored keys, and b must hold exactly the same keys.
        return AreSame(a, b, false);
    }

    /// <summary>
    /// Compares Table, IdValue, the value count and then each value of a against b; with
    /// ignoreMissingValuesInB, b may have fewer keys, but its missing keys are skipped.
    /// </summary>
    public static bool AreSame(EntityItem a, EntityItem b, bool ignoreMissingValuesInB, params string[] ignoredValues)
    {
        var aIsNull = (object)a == null;
        var bIsNull = (object)b == null;
        if (aIsNull && bIsNull)
        {
            return true;
        }
        if (aIsNull || bIsNull)
        {
            return false;
        }
        if ((object)a == (object)b)
        {
            return true;
        }
        if (a.Table != b.Table || a.IdValue != b.IdValue)
        {
            return false;
        }
        if (ignoreMissingValuesInB)
        {
            // Example: a with 5 values passes this check against b with 3, but fails against b
            // with 6.
            if (a.Values.Count < b.Values.Count)
            {
                return false;
            }
        }
        else if (a.Values.Count != b.Values.Count)
        {
            return false;
        }

        foreach (var kvp in a.Values)
        {
            // Checking all values is not required.
            if (ignoredValues.Contains(kvp.Key))
            {
                continue;
            }

            // Check if missing from the other object
            if(!b.Values.TryGetValue(kvp.Key, out var otherValueObj))
            {
                if (ignoreMissingValuesInB)
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
            var value = kvp.Value;
            var otherIsNull = otherValueObj == null;
            var valueIsNull = value == null;
            if (otherIsNull && valueIsNull)
            {
                continue;
            }
            // A null on only one side is a mismatch; nulls on both sides match.
            if (otherIsNull || valueIsNull)
            {
                return false;
            }
            if (!IsEqual(otherValueObj, value))
            {
                return false;
            }
        }
        return true;
    }

    private static bool IsEqual(object a, object other)
    {
        // Two doubles are compared through Number.IsEqualTo rather than Equals.
        if (a is double)
        {
            var d = (double)a;
            if (other is double)
            {
                return Number.IsEqualTo(d, (double)other);
            }
        }
        // Byte arrays are compared by content, not by reference.
        if (a is byte[] bytes && other is byte[] otherBytes)
        {
            return bytes.SequenceEqual(otherBytes);
        }
        // Other values use Equals, so types must match: a boxed int 5 does not equal a boxed long
        // 5. a must not be null.
        return a.Equals(other);
    }

    public static bool operator !=(EntityItem a, EntityItem b)
    {
        return !(a == b);
    }

    protected bool Equals(EntityItem other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        // obj is typed as object, so this is a reference check, not the overloaded operator.
        if (this == obj)
        {
            return true;
        }
        // Requires the exact same runtime type, so a subclass never equals a base EntityItem.
        if (obj.GetType() != GetType())
        {
            return false;
        }
        return this.Equals((EntityItem)obj);
    }

    public override int GetHashCode()
    {
        // Hashes only the value count, Table and IdField, not the values themselves; adding or
        // removing keys changes the hash.
        return ((((_values != null) ? _values.Count : 0) * 397) ^ ((Table != null) ? Table.GetHashCode() : 0)) * 397 ^ ((IdField != null) ? IdField.GetHashCode() : 0);
    }

    public override string ToString()
    {
        // Formats the item as 'Table\IdValue', then the change type, every key/value pair, and a
        // trailing Invalid marker when that flag is set.
        return $"'{Table}\\{IdValue}' ChangeType: {ChangeType}, Values: [{string.Join(", ", Values.Select(a => $"\"{a.Key}\": {a.Value}"))}]{((Invalid) ? ", Invalid" : string.Empty)}";
    }
}
