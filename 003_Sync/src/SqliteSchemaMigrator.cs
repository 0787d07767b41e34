/*
 * SQLite version of the schema migrator. ApplyMigrations creates two tables when they are absent
 * and runs its extra statements only when readOnly is false. CreateChangeTriggers and
 * DropChangeTriggers add and remove the per-table objects, and the trigger statements use the base
 * class's condition builder. All statement text comes from resource strings, formatted with the
 * table name, the id field and the id range. Unlike the base version, DropLegacyObjects here lets
 * failures of its last two statements reach the caller.
 */
using System;
using System.Linq;
using Warehouse.Sync.Common;

internal sealed class SqliteSchemaMigrator : SchemaMigratorBase
{
    /// <summary>
    /// Creates an instance of <see cref="SqliteSchemaMigrator"/> attached to the given
    /// SQLite data provider.
    /// </summary>
    public SqliteSchemaMigrator(Warehouse.Data.SQLite.DataProvider dataProvider) 
        : base(dataProvider)
    { }

    public override void ApplyMigrations(bool loggingTable, bool readOnly)
    {
        if (!readOnly)
        {
            Database.ExecuteNonQuery(StringResources.GetString(-1678055383));
        }

        if (!Database.GetAllTables().Contains(StringResources.GetString(-1678055734)))
        {
            Database.ExecuteNonQuery(StringResources.GetString(-1678081521));
        }

        if (!readOnly)
        {
            Database.ExecuteNonQuery(StringResources.GetString(-1678051561));
        }

        if (!Database.GetAllTables().Contains(StringResources.GetString(-1678056055)))
        {
            Database.ExecuteNonQuery(StringResources.GetString(-1678081740));
        }

        // The column check picks the branch. Without the column, one statement is attempted and
        // its failure ignored. With the column, a different statement runs, but only when writes
        // are allowed.
        if (!Database.GetAllColumns(StringResources.GetString(-1678056596)).Contains(StringResources.GetString(-1678056622)))
        {
            try
            {
                Database.ExecuteNonQuery(StringResources.GetString(-1678051747));
            }
            catch { }
        }
        else if (!readOnly)
        {
            Database.ExecuteNonQuery(StringResources.GetString(-1678081580));
        }
    }

    public override void CreateChangeTriggers(TableDescriptor table, int idMin, int idMax, bool loggingTable)
    {
        if (table == null) throw new ArgumentNullException(StringResources.GetString(-1678081628));

        // When CustomIdGeneration is set, these four statements are skipped and idMin and idMax
        // play no part. The first statement is formatted with the table, id field, idMin and
        // idMax; the other three use the table and, for two of them, the id field.
        if (!table.CustomIdGeneration)
        {
            Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678081623),
                table.Table,
                table.IdField,
                idMin,
                idMax
            ));
            Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678078018)
                , table.Table
            ));
            Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678078613)
                , table.Table
                , table.IdField
            ));
            Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678078949)
                , table.Table
                , table.IdField
            ));
        }

        // The first two statements get the condition built from new-row values. The third gets the
        // condition built from old-row values.
        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678079101)
            , table.Table
            , table.IdField
            , BuildTriggerCondition(table, true)
        ));
        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678079731)
            , table.Table
            , table.IdField
            , BuildTriggerCondition(table, true)
        ));
        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678079812)
            , table.Table
            , table.IdField
            , BuildTriggerCondition(table, false)
        ));
    }

    /// <summary>
    /// If the first statement fails, the fallback runs instead; it is the same statement
    /// ApplyMigrations runs when the column exists. A failure in the fallback, or in either later
    /// statement, reaches the caller.
    /// </summary>
    public override void DropLegacyObjects()
    {
        try
        {
            Database.ExecuteNonQuery(StringResources.GetString(-1678081255));
        }
        catch
        {
            Database.ExecuteNonQuery(StringResources.GetString(-1678081580));
        }

        Database.ExecuteNonQuery(StringResources.GetString(-1678055383));
        Database.ExecuteNonQuery(StringResources.GetString(-1678051561));
    }

    public override void DropChangeTriggers(TableDescriptor table)
    {
        // Seven statements follow, each formatted only with the table name; the first one that
        // fails stops the rest.
        if (table == null) throw new ArgumentNullException(StringResources.GetString(-1678076305));

        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678076336), table.Table));
        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678076398), table.Table));
        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678076205), table.Table));
        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678076272), table.Table));
        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678076608), table.Table));
        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678076653), table.Table));
        Database.ExecuteNonQuery(string.Format(StringResources.GetString(-1678076446), table.Table));
    }
}
