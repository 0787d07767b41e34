/*
 * Abstract base for schema migrators that run SQL through a shared DataProvider. Subclasses supply
 * migration, trigger creation and trigger removal. The base class offers a cleanup that tolerates
 * failures and builds the trigger condition that subclasses format into their trigger statements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Sync.Common;

internal abstract class SchemaMigratorBase
{
    protected readonly Warehouse.Data.SQL.DataProvider Database;

    protected SchemaMigratorBase(Warehouse.Data.SQL.DataProvider database)
    {
        Database = database;
    }

    public abstract void ApplyMigrations(bool loggingTable, bool readOnly);

    public abstract void CreateChangeTriggers(TableDescriptor table, int idMin, int idMax, bool loggingTable);

    public abstract void DropChangeTriggers(TableDescriptor table);

    /// <summary>
    /// The first statement runs only when the column check finds the column; two more statements
    /// follow. Each failure is swallowed, so a missing object does not stop the later steps.
    /// </summary>
    public virtual void DropLegacyObjects()
    {
        if (Database.GetAllColumns(StringResources.GetString(-1678056596)).Contains(StringResources.GetString(-1678056622)))
        {
            try
            {
                Database.ExecuteNonQuery(StringResources.GetString(-1678081255));
            }
            catch { }
        }

        try
        {
            Database.ExecuteNonQuery(StringResources.GetString(-1678055383));
        }
        catch { }

        try
        {
            Database.ExecuteNonQuery(StringResources.GetString(-1678051561));
        }
        catch { }
    }

    /// <summary>
    /// Example with distinct local id fields A and B: the head fragment, two formatted parts for A,
    /// a separator, two formatted parts for B, then the last separator replaced by the closing
    /// fragment, and finally the tail, eight parts in all. With no foreign ids only the head and
    /// tail remain. Distinct stops a field shared by several foreign ids from appearing twice.
    /// </summary>
    protected virtual string BuildTriggerCondition(TableDescriptor table, bool useNewRow)
    {
        List<string> parts = new List<string> { StringResources.GetString(-1678055349) };
        parts.AddRange(table.ForeignIds
            .Select(f => f.LocalIdField)
            .Distinct()
            .SelectMany(field => new[]
            {
                string.Format(StringResources.GetString(-1678055844), field),
                string.Format(StringResources.GetString(-1678081208), useNewRow ? StringResources.GetString(-1678081257) : StringResources.GetString(-1678081235), field),
                StringResources.GetString(-1678055913)
            }));

        if (parts.Count > 1)
        {
            parts[parts.Count - 1] = StringResources.GetString(-1678055363);
        }

        parts.Add(StringResources.GetString(-1678055385));
        return Database.GetConcatStatement(parts.ToArray());
    }
}
