/*
 * Builds numbered SQL parameters and runs stoppable cleanup and load steps for DataAccessExtender,
 * plus a subclass that updates database usage after deletes. The builders append a DbParam to a
 * shared list and return its placeholder text, which keeps the list and the query text in step.
 * Each worker checks a ManualResetEvent first and does nothing once it is set. It then runs SQL
 * built from resource strings and a table name against the owner's provider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using Warehouse.AdvancedOperations.Business.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

internal abstract partial class DataAccessExtender : IDataAccessExtender
{
	private sealed partial class PendingOrderQueryBuilder<T>
	{
		/// <summary>
		/// Must be assigned before any Add call, because each call appends to it.
		/// </summary>
		public List<DbParam> parameters;

		/// <summary>
		/// The parameter name comes from a resource template filled with the index, and the enum
		/// status is stored as its int value. The method returns a prefix plus that name, which is
		/// the text to splice into the SQL.
		/// </summary>
		internal string AddStatusParameter(OperationStatus status, int index)
		{
			DbParam param = new DbParam(string.Format(ResourceStrings.GetString(-936568708), index), (int)status);
			parameters.Add(param);

			return ResourceStrings.GetString(-936568787) + param.ParameterName;
		}
	}

	private sealed class LongParameterBuilder<T>
	{
		public List<DbParam> parameters;

		/// <summary>
		/// Follows the same pattern with a long value. Each of the three methods formats with its
		/// own resource template.
		/// </summary>
		internal string AddLongParameter(long value, int index)
		{
			DbParam param = new DbParam(string.Format(ResourceStrings.GetString(-936568771), index), value);
			parameters.Add(param);

			return ResourceStrings.GetString(-936568787) + param.ParameterName;
		}

		internal string AddSecondLongParameter(long value, int index)
		{
			DbParam param = new DbParam(string.Format(ResourceStrings.GetString(-936568747), index), value);
			parameters.Add(param);

			return ResourceStrings.GetString(-936568787) + param.ParameterName;
		}

		internal string AddThirdLongParameter(long value, int index)
		{
			DbParam param = new DbParam(string.Format(ResourceStrings.GetString(-936568768), index), value);
			parameters.Add(param);

			return ResourceStrings.GetString(-936568787) + param.ParameterName;
		}
	}

	private sealed class CleanupWorker
	{
		public ManualResetEvent ExitSignal;
		public DataAccessExtender Owner;
		public string TableName;
		public Action<DbParam[]> Callback;

		/// <summary>
		/// Runs three non-query statements in order, each with TableName inserted twice, and all of
		/// them share the parameter array. If one statement throws, the later ones do not run.
		/// </summary>
		internal void ExecuteCleanup(DbParam[] parameters)
		{
			// WaitOne(1) waits at most one millisecond and returns true when the event is set, so
			// a signalled stop skips all the work.
			if (ExitSignal.WaitOne(1))
				return;

			// This is a hard cast, so the owner's provider must be a DataProvider or an
			// InvalidCastException is thrown.
			DataProvider provider = (DataProvider)Owner.dataProvider;
			provider.ExecuteNonQuery(ResourceStrings.GetString(-936568591) + TableName +
				ResourceStrings.GetString(-936568037) + TableName +
				ResourceStrings.GetString(-936568625), parameters);
			provider.ExecuteNonQuery(ResourceStrings.GetString(-936567977) + TableName +
				ResourceStrings.GetString(-936567963) + TableName +
				ResourceStrings.GetString(-936568625), parameters);
			provider.ExecuteNonQuery(ResourceStrings.GetString(-936567885) + TableName +
				ResourceStrings.GetString(-936567811) + TableName +
				ResourceStrings.GetString(-936568625), parameters);
		}
	}

	/// <summary>The table a ResultLoader reads, its owner, and the signal that stops the load.</summary>
	private sealed class TableCleanup
	{
		public ManualResetEvent reset;
		public DataAccessExtender owner;
		public string tableName;
	}

	private sealed class ResultLoader
	{
		public List<ObjectsContainer<int, long>> Results;
		public TableCleanup Context;

		/// <summary>
		/// Results are appended, not replaced, so the list accumulates across calls.
		/// </summary>
		internal void LoadResults(DbParam[] parameters)
		{
			if (Context.reset.WaitOne(1))
				return;

			var dataSource = Context.owner.dataProvider;
			// The literal 101 is formatted with the invariant culture so its digits do not depend
			// on the thread culture. The cast and numeric-check fragments come from the data
			// source, not from fixed text.
			string query = ResourceStrings.GetString(-936568259) +
				101.ToString(CultureInfo.InvariantCulture) +
				ResourceStrings.GetString(-936568285) +
				dataSource.GetCastAsLongStatement(ResourceStrings.GetString(-936568228)) +
				ResourceStrings.GetString(-936564787) + Context.tableName +
				ResourceStrings.GetString(-936565167) +
				dataSource.GetIsNumericStatement(ResourceStrings.GetString(-936568228)) +
				ResourceStrings.GetString(-936567209);

			Results.AddRange(((DataProvider)dataSource).ExecuteList<ObjectsContainer<int, long>>(query, parameters));
		}
	}

	private sealed class ShortCleanupWorker
	{
		public ManualResetEvent ExitSignal;
		public DataAccessExtender Owner;
		public string TableName;
		public Action<DbParam[]> Callback;

		/// <summary>
		/// Does the same as ExecuteCleanup but runs only two statements, with different middle
		/// fragments.
		/// </summary>
		internal void ExecuteShortCleanup(DbParam[] parameters)
		{
			if (ExitSignal.WaitOne(1))
				return;

			DataProvider provider = (DataProvider)Owner.dataProvider;
			provider.ExecuteNonQuery(ResourceStrings.GetString(-936567977) + TableName +
				ResourceStrings.GetString(-936565177) + TableName +
				ResourceStrings.GetString(-936568625), parameters);
			provider.ExecuteNonQuery(ResourceStrings.GetString(-936567885) + TableName +
				ResourceStrings.GetString(-936565104) + TableName +
				ResourceStrings.GetString(-936568625), parameters);
		}
	}
}

internal sealed class DatabaseOptimizer : DataAccessExtender
{
	/// <summary>
	/// Exceptions are logged as warnings and not rethrown.
	/// </summary>
	public override void OptimizeDatabaseAfterDelete()
	{
		try
		{
			// A null name becomes empty, and each ']' is doubled so the name cannot end the
			// bracketed identifier early. For example, a]b yields [a]]b].
			string database = (Provider.Database ?? string.Empty).Replace("]", "]]");
			Provider.ExecuteNonQuery(
				"USE [" + database + "] EXEC UpdateUsage 0, '', 0;");
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex, null, ErrorSeverity.Warn);
		}
	}
}
