using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Warehouse.Data;
using Warehouse.Data.Backup;

namespace Warehouse.Business.Backup
{
	/// <summary>
	/// Restores an <see cref="BackupArchive"/> into a database.
	///
	/// A backup made by the same database engine is restored with a native copy of its
	/// database when the provider can make one (<see cref="DataProvider.CreateDatabaseFromNative"/>).
	/// Any other restore is logical: the tables are created and their rows loaded.
	///
	/// Afterwards the database is brought to the current version with
	/// <see cref="DataProvider.UpgradeRestoredDatabase"/>.
	/// </summary>
	public static class BackupRestorer
	{
		/// <summary>
		/// Restores the backup into the database dbName, which must not exist unless
		/// inPlace is set.
		/// </summary>
		/// <remarks>
		/// inPlace restores into a database that already exists. A database that was there
		/// before the restore is never removed when the restore fails.
		/// </remarks>
		public static RestoreResult Restore(DataProvider provider, BackupArchive source, string dbName,
			Action<double, string> progress, CancellationToken token, bool inPlace = false)
		{
			// Checked before the try block, so a name that is already taken is refused before
			// anything exists that the catch could drop.
			CheckRestorable(provider, source.Manifest, dbName, inPlace);

			var result = new RestoreResult { Database = dbName };
			BackupManifest manifest = source.Manifest;

			// Whatever goes wrong before the restore is complete is undone: the database
			// left behind would be half a backup, and looking complete. Only a database that
			// was created for the restore itself is removed.
			bool databaseCreated = false;
			// The work folder is deleted in the finally block whatever happens, so nothing
			// extracted into it outlives the restore.
			string workFolder = Path.Combine(BackupService.DefaultFolder, ".work");

			try
			{
				bool sameEngine = string.Equals(manifest.Engine, GetEngine(provider), StringComparison.OrdinalIgnoreCase);

				// A native copy is only tried for a backup of the same engine; otherwise
				// nativeFile stays null and the logical path runs.
				string nativeFile = sameEngine ? source.ExtractNative(workFolder) : null;
				// When CreateDatabaseFromNative returns false, the restore falls back to the
				// logical path instead of failing.
				if (nativeFile != null && provider.CreateDatabaseFromNative(dbName, nativeFile))
				{
					// Set as soon as the copy exists, so a failed check below makes the catch drop
					// it (unless inPlace).
					databaseCreated = true;
					result.UsedNativeCopy = true;

					progress?.Invoke(0.5, Translator.GetString("Checking the restored database..."));

					using (BackupRestoreTarget target = provider.OpenRestoreTarget(dbName))
					{
						// The tables left out of a backup are emptied in the copy.
						foreach (var table in manifest.Tables)
							if (BackupService.IsExcludedTable(table.Name))
								target.ClearTable(table.Name);

						// Checked after the excluded tables are emptied, so integrity is judged on
						// the database as it is left.
						CheckIntegrity(target);

						// The rows the backup has are what must be in the database now.
						foreach (var table in manifest.Tables)
						{
							long rows = target.CountRows(table.Name);
							// An excluded table was just emptied, so this only passes if the
							// manifest records its row count as zero.
							if (rows != table.Rows)
								throw new InvalidDataException(string.Format(
									Translator.GetString("The restored table {0} has {1} rows instead of {2}."),
									table.Name, rows, table.Rows));

							result.Rows += rows;
						}
					}
				}
				else
				{
					progress?.Invoke(0, Translator.GetString("Creating the database..."));

					// Starts as inPlace and becomes true once an empty database has been made
					// here, so CreateDatabaseForRestore does not create it a second time.
					bool usesExistingDatabase = inPlace;

					// The definitions written by the same database engine are used when every
					// table of the backup has them.
					bool schemaCreated = sameEngine
						&& manifest.Tables.Count > 0
						&& manifest.Tables.All(t => t.Ddl != null && t.Ddl.Count > 0);
					// With no tables, or with any table lacking its definitions, the logical
					// schema is used for all tables.
					if (schemaCreated)
					{
						if (!usesExistingDatabase)
							provider.CreateEmptyDatabase(dbName);

						usesExistingDatabase = true;
						// Set before CreateSchema, so a database created just above is dropped if
						// anything after this fails.
						databaseCreated = true;

						try
						{
							using (BackupRestoreTarget target = provider.OpenRestoreTarget(dbName))
							{
								target.CreateSchema(manifest.Tables.SelectMany(t => t.Ddl));
							}
						}
						catch (Exception ex)
						{
							// The database engine does not accept what it wrote itself:
							// the logical schema is used instead.
							ErrorHandling.LogException(ex, ErrorSeverity.Error);
							// ClearDatabase runs before the logical schema is built, so no partly
							// created tables are left over for CreateDatabaseForRestore.
							schemaCreated = false;
							provider.ClearDatabase(dbName);
						}
					}

					if (!schemaCreated)
					{
						provider.CreateDatabaseForRestore(dbName, manifest.PatchVersionValue, null, usesExistingDatabase);
						databaseCreated = true;
					}

					LoadRows(provider, source, dbName, result, progress, token);
				}

				// The upgrade runs for both native and logical restores, and its failure also
				// triggers the drop.
				progress?.Invoke(0.95, Translator.GetString("Updating the database structure..."));

				// Brings the restored database to what this version expects.
				provider.UpgradeRestoredDatabase(dbName);

				progress?.Invoke(1, Translator.GetString("Restore completed"));

				return result;
			}
			catch
			{
				// With inPlace the database existed beforehand and is kept even when it is half
				// restored; the caller reports which backup brings it back.
				if (databaseCreated && !inPlace)
					TryDrop(provider, dbName);

				throw;
			}
			finally
			{
				BackupArchive.TryDeleteFolder(workFolder);
			}
		}

		/// <summary>
		/// Checks before touching anything whether the backup can be restored into this application:
		/// a database too new for it fails right away instead of part way through the restore.
		/// </summary>
		public static void CheckRestorable(DataProvider provider, BackupManifest manifest, string dbName,
			bool replace = false)
		{
			// The checks run from cheapest to costliest: provider support first, then the name,
			// the existence query, and the versions.
			if (!provider.SupportsBackup)
				throw new NotSupportedException(Translator.GetString("This type of database cannot be restored from a backup yet."));

			if (string.IsNullOrWhiteSpace(dbName) || !DataProvider.IsValidDatabaseName(dbName))
				throw new ArgumentException(Translator.GetString("The name of the new database is not valid."));

			if (!replace && provider.CheckDatabaseExists(dbName))
				throw new ArgumentException(string.Format(Translator.GetString("A database named \"{0}\" already exists."), dbName));

			// An empty SchemaVersion skips this check, so a backup that does not record its
			// version is let through.
			if (!string.IsNullOrEmpty(manifest.SchemaVersion) && manifest.SchemaVersion != provider.ProviderVersion)
				throw new InvalidDataException(string.Format(
					Translator.GetString("The backup has the database version {0} and this application works with {1}."),
					manifest.SchemaVersion, provider.ProviderVersion));

			// A lower patch version is accepted here; UpgradeRestoredDatabase brings it up
			// afterwards.
			if (manifest.PatchVersionValue > provider.LatestPatchVersion)
				throw new InvalidDataException(Translator.GetString("The backup was made by a newer version of the application. Update the application to restore it."));
		}

		/// <summary>
		/// Loads the rows into the new database, creating the tables the current version does not have.
		/// Whatever goes wrong here leaves a half loaded database: the caller removes it.
		/// </summary>
		private static void LoadRows(DataProvider provider, BackupArchive source, string dbName,
			RestoreResult result, Action<double, string> progress, CancellationToken token)
		{
			BackupManifest manifest = source.Manifest;
			// At least 1, so the progress division below is never by zero on an empty backup.
			long totalRows = Math.Max(1, manifest.TotalRows);
			long done = 0;

			using (BackupRestoreTarget target = provider.OpenRestoreTarget(dbName))
			{
				ISet<string> targetTables = target.GetTables();

				// Before the load: what does not fit fails right away.
				AddMissingSchema(target, manifest, targetTables, result);

				// The schema changes above run before Begin, so they are outside the transaction
				// that Commit closes.
				target.Begin();

				// Which table the rows belong to, and which of its columns this version
				// still has: a column removed since the backup is skipped as it is written.
				var loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				var skipped = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

				BackupTableInfo current = null;
				int[] properties = null;

				foreach (var entry in source.ReadRows(token))
				{
					// Rows of one table are assumed to arrive together; the identity check starts
					// a new table each time the key object changes.
					if (!ReferenceEquals(entry.Key, current))
					{
						current = entry.Key;
						properties = BeginTable(target, current, targetTables, loaded, skipped, result);
					}

					// A null properties array means the table does not exist here: its rows are
					// counted for progress but dropped.
					if (properties != null)
					{
						object[] values = new object[properties.Length];
						// Copies the backup's values into the order of the columns passed to
						// BeginTable, leaving out the skipped columns.
						for (int i = 0; i < properties.Length; i++)
							values[i] = entry.Value[properties[i]];

						target.AddRow(values);
					}

					// Reports every 2000 rows, scaled to 0.9; for example 4000 of 10000 rows gives
					// 0.36.
					if (++done % 2000 == 0)
					{
						progress?.Invoke(0.9 * done / totalRows, string.Format(Translator.GetString("Restoring {0}..."), current.Name));
					}
				}

				// Tables with no rows in the backup are still opened here, so they count as loaded
				// and get their row check and id counter.
				foreach (var table in manifest.Tables)
					if (!loaded.Contains(table.Name) && !skipped.Contains(table.Name))
						BeginTable(target, table, targetTables, loaded, skipped, result);

				progress?.Invoke(0.9, Translator.GetString("Saving the restored database..."));
				target.Commit();

				// The id counters continue where the backup's did.
				foreach (var table in manifest.Tables)
					if (table.LastId != null && loaded.Contains(table.Name))
						target.SetLastId(table.Name, table.LastId.Value);

				progress?.Invoke(0.92, Translator.GetString("Checking the restored database..."));

				foreach (var table in manifest.Tables)
				{
					if (!loaded.Contains(table.Name))
						continue;

					long rows = target.CountRows(table.Name);
					if (rows != table.Rows)
						throw new InvalidDataException(string.Format(
							Translator.GetString("The restored table {0} has {1} rows instead of {2}."),
							table.Name, rows, table.Rows));

					result.Rows += rows;
				}

				CheckIntegrity(target);
			}
		}

		/// <summary>
		/// Before anything is written: creates the tables and columns the backup has and the
		/// database of this version does not.
		/// </summary>
		private static void AddMissingSchema(BackupRestoreTarget target, BackupManifest manifest,
			ISet<string> targetTables, RestoreResult result)
		{
			foreach (var table in manifest.Tables)
			{
				// Converted to BackupColumn for the create and add calls; only the name and type
				// are carried over.
				var columns = table.Columns.Select(c => new BackupColumn(c.Name, c.Type)).ToList();

				// With no column to describe it, there is nothing to create.
				if (columns.Count == 0)
					continue;

				if (!targetTables.Contains(table.Name))
				{
					target.CreateTable(table.Name, columns);
					// Added to the set so that BeginTable later treats the table as existing and
					// loads its rows.
					targetTables.Add(table.Name);
					result.AddedSchema.Add(table.Name);
					continue;
				}

				// The table exists, possibly without some of the backup's columns.
				ISet<string> existingColumns = target.GetColumns(table.Name);
				foreach (var column in columns)
					if (!existingColumns.Contains(column.Name))
					{
						target.AddColumn(table.Name, column);
						result.AddedSchema.Add(table.Name + "." + column.Name);
					}
			}
		}

		/// <summary>
		/// Opens a table for its rows, fitting them to this version.
		/// Returns the indexes of the backup's columns that the table has, or null when the
		/// table does not exist: a table removed since the backup has its rows dropped.
		/// </summary>
		private static int[] BeginTable(BackupRestoreTarget target, BackupTableInfo table,
			ISet<string> targetTables, HashSet<string> loaded, HashSet<string> skipped, RestoreResult result)
		{
			if (!targetTables.Contains(table.Name))
			{
				// Warns only once per table, even if its rows arrive in several runs.
				if (skipped.Add(table.Name))
					result.Warnings.Add(string.Format(Translator.GetString("The table {0} does not exist in this version and was skipped."), table.Name));

				return null;
			}

			loaded.Add(table.Name);

			ISet<string> existingColumns = target.GetColumns(table.Name);

			var properties = new List<int>();
			var columns = new List<string>();
			bool hasLongText = false;

			for (int i = 0; i < table.Columns.Count; i++)
			{
				var column = table.Columns[i];

				if (!existingColumns.Contains(column.Name))
				{
					result.Warnings.Add(string.Format(Translator.GetString("The column {0}.{1} does not exist in this version and was skipped."), table.Name, column.Name));
					continue;
				}

				properties.Add(i);
				columns.Add(column.Name);
				// Set when any kept column holds bytes.
				hasLongText |= column.Type == BackupValueType.Bytes;
			}

			target.BeginTable(table.Name, columns, hasLongText);

			return properties.ToArray();
		}

		/// <summary>
		/// Fails when the restored database is not consistent.
		/// </summary>
		private static void CheckIntegrity(BackupRestoreTarget target)
		{
			string error = target.CheckIntegrity();
			if (error != null)
				throw new InvalidDataException(Translator.GetString("The restored database is damaged:") + " " + error);
		}

		private static string GetEngine(DataProvider provider)
		{
			// These names must match the Engine written in the manifest, or a same-engine backup
			// is restored logically.
			if (provider is Data.SQLite.DataProvider)
				return "SQLite";
			else if (provider is Data.MySQL.DataProvider)
				return "MySQL";
			else
				return provider.GetType().FullName;
		}

		/// <summary>
		/// Removes a database created for a restore that did not finish.
		/// The failure itself is the one reported: this only undoes the half done restore.
		/// </summary>
		private static void TryDrop(DataProvider provider, string dbName)
		{
			try
			{
				provider.DropDatabase(dbName);
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, ErrorSeverity.Error);
			}
		}
	}
}
