/*
 * Applies schema changes to a MySQL database and keeps per-table change triggers, fetching every
 * SQL text from StringResources by numeric id. ApplyMigrations runs its statements in a fixed
 * order and skips a create step when GetAllTables or GetAllColumns already lists the name.
 * CreateChangeTriggers drops each trigger through DropTrigger before recreating it, so it can be
 * run again on the same table.
 */
using System;
using System.Linq;
using Warehouse.Data;

using Warehouse.Sync.Common;

internal sealed class MySqlSchemaUpgrader : SchemaMigratorBase
{
	public MySqlSchemaUpgrader(Warehouse.Data.MySQL.DataProvider database)
		: base(database)
	{
	}

	public override void ApplyMigrations(bool isBig, bool isSyncC)
	{
		if (!isSyncC)
		{
			((DataProvider)Database).ExecuteNonQuery(StringResources.GetString(-1678055383));
		}
		if (!Database.GetAllTables().Contains(StringResources.GetString(-1678055734)))
		{
			((DataProvider)Database).ExecuteNonQuery(StringResources.GetString(-1678055177));
		}
		if (!isSyncC)
		{
			((DataProvider)Database).ExecuteNonQuery(StringResources.GetString(-1678051561));
		}
		// A missing table is created from three concatenated pieces, with the middle piece chosen
		// by isBig; an existing table gets a column conversion instead when isBig is set.
		if (!Database.GetAllTables().Contains(StringResources.GetString(-1678056055)))
		{
			((DataProvider)Database).ExecuteNonQuery(StringResources.GetString(-1678051331) + (isBig ? StringResources.GetString(-1678051428) : StringResources.GetString(-1678051410)) + StringResources.GetString(-1678051453));
		}
		else if (isBig)
		{
			Database.ConvertTableForBigIds(StringResources.GetString(-1678056055), StringResources.GetString(-1678056577));
		}
		if (!Database.GetAllColumns(StringResources.GetString(-1678056596)).Contains(StringResources.GetString(-1678056622)))
		{
			// Any exception from this statement is caught and dropped, so ApplyMigrations still
			// returns normally.
			try
			{
				((DataProvider)Database).ExecuteNonQuery(StringResources.GetString(-1678051747));
			}
			catch
			{
			}
		}
	}

	public override void CreateChangeTriggers(TableDescriptor table, int idSeed, int idStep, bool bigIds)
	{
		if (table == null)
		{
			throw new ArgumentNullException(StringResources.GetString(-1678051836));
		}
		if (bigIds)
		{
			// Collects the id field, only when ids are generated here, plus each distinct foreign
			// local id field: IdField Id with foreign fields A, A, B gives Id, A, B.
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			if (!table.CustomIdGeneration)
			{
				list.Add(table.IdField);
			}
			list.AddRange(table.ForeignIds.Select(delegate(ForeignIdDescriptor foreignId)
			{
				return foreignId.LocalIdField;
			}).Distinct());
			Database.ConvertTableForBigIds(table.Table, list.ToArray());
		}
		if (!table.CustomIdGeneration)
		{
			// Format arguments are, in order, table, id field, idSeed, idStep and trigger name.
			string idTrigger = table.Table + StringResources.GetString(-1678051831);
			DropTrigger(idTrigger);
			((DataProvider)Database).ExecuteNonQuery(string.Format(StringResources.GetString(-1678051604), table.Table, table.IdField, idSeed, idStep, idTrigger));
		}
		// The first two triggers use BuildTriggerCondition(table, true) and the third uses false;
		// dropping first lets an existing trigger of the same name be replaced.
		string triggerName = table.Table + StringResources.GetString(-1678052398);
		DropTrigger(triggerName);
		((DataProvider)Database).ExecuteNonQuery(string.Format(StringResources.GetString(-1678052408), table.Table, table.IdField, BuildTriggerCondition(table, true), triggerName));
		triggerName = table.Table + StringResources.GetString(-1678052668);
		DropTrigger(triggerName);
		((DataProvider)Database).ExecuteNonQuery(string.Format(StringResources.GetString(-1678052686), table.Table, table.IdField, BuildTriggerCondition(table, true), triggerName));
		triggerName = table.Table + StringResources.GetString(-1678052914);
		DropTrigger(triggerName);
		((DataProvider)Database).ExecuteNonQuery(string.Format(StringResources.GetString(-1678052956), table.Table, table.IdField, BuildTriggerCondition(table, false), triggerName));
	}

	private void DropTrigger(string name)
	{
		try
		{
			((DataProvider)Database).ExecuteNonQuery(StringResources.GetString(-1678053200) + name);
		}
		catch (Exception ex)
		{
			// An exception whose inner messages contain this text counts as success; any other is
			// rethrown.
			if (DataHelper.ContainsInnerMessage(ex, StringResources.GetString(-1678053226)))
			{
				return;
			}
			throw;
		}
	}

	public override void DropLegacyObjects()
	{
		base.DropLegacyObjects();
		((DataProvider)Database).ExecuteNonQuery(StringResources.GetString(-1678049419));
	}

	public override void DropChangeTriggers(TableDescriptor table)
	{
		if (table == null)
		{
			throw new ArgumentNullException(StringResources.GetString(-1678049442));
		}
		// Each trigger name comes from formatting the table name into a stored pattern.
		DropTrigger(string.Format(StringResources.GetString(-1678049469), table.Table));
		DropTrigger(string.Format(StringResources.GetString(-1678049501), table.Table));
		DropTrigger(string.Format(StringResources.GetString(-1678049531), table.Table));
		DropTrigger(string.Format(StringResources.GetString(-1678049281), table.Table));
	}
}
