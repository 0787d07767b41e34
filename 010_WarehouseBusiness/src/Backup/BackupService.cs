using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Warehouse.Data;

namespace Warehouse.Business.Backup
{
	/// <summary>
	/// A backup file found by the program, with its manifest when it could be read.
	/// </summary>
	public class BackupFileInfo
	{
		public string Path { get; set; }
		public long Size { get; set; }
		public DateTime Date { get; set; }

		/// <summary>Null when the file could not be read.</summary>
		public BackupManifest Manifest { get; set; }

		/// <summary>The reason the file could not be read.</summary>
		public string Error { get; set; }
	}

	/// <summary>
	/// Backups and restores of the databases of the application.
	///
	/// A backup is a file written by <see cref="BackupArchive"/>.
	/// A restore reads one into a new database or into an existing one it replaces
	/// (see <see cref="BackupRestorer"/>).
	///
	/// Providers without backup support (<see cref="DataProvider.SupportsBackup"/>)
	/// refuse both.
	/// </summary>
	public static class BackupService
	{
		/// <summary>
		/// Where the backups are put by default.
		/// It can be changed from the application configuration.
		/// </summary>
		public static string DefaultFolder
		{
			get
			{
				string configured = BusinessDomain.AppConfiguration?.BackupFolder;
				if (!string.IsNullOrWhiteSpace(configured))
					return configured;

				return Path.Combine(StoragePaths.CommonAppDataFolder, "Backups");
			}
		}

		/// <summary>
		/// Whether the table is left out of the backups.
		/// </summary>
		public static bool IsExcludedTable(string table)
		{
			return excludedTables.Contains(table);
		}

		/// <summary>
		/// Every table of the databases is backed up except these.
		/// </summary>
		private static readonly HashSet<string> excludedTables = new(StringComparer.OrdinalIgnoreCase)
		{
			"operationstemp",

			// Usage data of the interface, not worth a backup.
			"ui_usage",
		};

		private static readonly object backupLock = new object();

		/// <summary>
		/// Whether the provider of the database can be backed up and restored.
		/// </summary>
		public static bool IsSupported
		{
			get { return BusinessDomain.DataAccessProvider?.SupportsBackup ?? false; }
		}

		/// <summary>
		/// Backs up the database of the provider the application is using into a new backup file.
		/// Returns with information about the made backup.
		/// </summary>
		public static BackupFileInfo CreateBackup(string trigger,
			Action<double, string> progress = null,
			CancellationToken token = default,
			string folder = null)
		{
			return CreateBackup(BusinessDomain.DataAccessProvider, trigger, progress, token, folder);
		}

		/// <summary>
		/// Backs up the database of provider into a new backup file.
		/// Returns with information about the made backup.
		/// </summary>
		public static BackupFileInfo CreateBackup(DataProvider provider, string trigger,
			Action<double, string> progress, CancellationToken token, string folder)
		{
			if (provider == null || !provider.SupportsBackup)
				throw new NotSupportedException(Translator.GetString("This type of database cannot be backed up yet."));

			folder = string.IsNullOrWhiteSpace(folder) ? DefaultFolder : folder;
			// The name is made outside the lock, using the provider's current database.
			string file = Path.Combine(folder, GetFileName(provider.Database, DateTime.Now, trigger));

			// Backups and restores do not run at the same time.
			lock (backupLock)
			{
				BackupManifest manifest = BackupArchive.Write(provider, file, trigger, progress, token);

				try
				{
					// A failure to record the date does not fail the backup: the file has already
					// been written.
					provider.SetLastBackupDate(manifest.CreatedAt);
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, ErrorSeverity.Error);
				}

				FileInfo info = new(file);
				return new BackupFileInfo
				{
					Path = file,
					Size = info.Length,
					Date = manifest.CreatedAt,
					Manifest = manifest
				};
			}
		}

		/// <summary>
		/// The name of the file of a backup of database taken at date.
		/// </summary>
		public static string GetFileName(string database, DateTime date, string trigger)
		{
			// Every character that is not a word character or a hyphen becomes an underscore, for
			// example "my db" becomes "my_db".
			string base_name = Regex.Replace(string.IsNullOrEmpty(database) ? "database" : database, @"[^\w\-]", "_");

			// Sortable and culture independent, for example "stock-20240105-143000-manual.axbak";
			// two backups of one database with the same trigger in the same second get the same
			// name.
			return string.Format(CultureInfo.InvariantCulture, "{0}-{1:yyyyMMdd-HHmmss}-{2}{3}",
				base_name, date, trigger, ".axbak");
		}

		/// <summary>
		/// The backup files found in folder, the most recent first.
		/// A file that cannot be read is included with its error, so it can be seen and removed.
		/// </summary>
		public static List<BackupFileInfo> ListBackups(string folder = null)
		{
			folder = string.IsNullOrWhiteSpace(folder) ? DefaultFolder : folder;

			var result = new List<BackupFileInfo>();

			if (!Directory.Exists(folder))
				return result;

			foreach (string file in Directory.GetFiles(folder))
			{
				// Hidden files are left out.
				if (string.Equals(Path.GetExtension(file), ".axbak", StringComparison.OrdinalIgnoreCase) &&
					!Path.GetFileName(file).StartsWith(".", StringComparison.Ordinal))
					result.Add(GetBackupInfo(file));
			}

			// Unreadable files are dated by their last write time, the others by the manifest's
			// CreatedAt.
			return result.OrderByDescending(b => b.Date).ToList();
		}

		/// <summary>
		/// Reads the manifest of a backup file. An unreadable file is returned with its error.
		/// </summary>
		public static BackupFileInfo GetBackupInfo(string file)
		{
			FileInfo info = new(file);

			BackupFileInfo result = new()
			{
				Path = file,
				Size = info.Length,
				Date = info.LastWriteTime
			};

			try
			{
				using BackupArchive archive = BackupArchive.Open(file);
				result.Manifest = archive.Manifest;
				result.Date = archive.Manifest.CreatedAt;
			}
			catch (Exception ex)
			{
				result.Error = ex.Message;
			}

			return result;
		}

		/// <summary>
		/// Proposes a name for a database restored from a backup: one that is not used yet.
		/// </summary>
		public static string SuggestDatabaseName(BackupManifest manifest)
		{
			var provider = BusinessDomain.DataAccessProvider;
			string source = manifest?.Database ?? provider?.Database ?? "database";
			string base_name = Regex.Replace(source, @"[^a-zA-Z0-9_\-]", "_");
			DateTime date = manifest?.CreatedAt ?? DateTime.Now;

			string suggestion = string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2:yyyyMMdd}",
				base_name, Translator.GetString("restored"), date);
			// Applied again because the translated "restored" word can bring in other characters.
			suggestion = Regex.Replace(suggestion, @"[^a-zA-Z0-9_\-]", "_");

			string name = suggestion;
			int i = 2;
			// Suffixes start at 2, so the first extra name is "...-2"; with no provider the
			// suggestion is not checked at all.
			while (provider != null && provider.CheckDatabaseExists(name))
			{
				name = suggestion + "-" + i.ToString(CultureInfo.InvariantCulture);
				i++;
			}

			return name;
		}

		/// <summary>
		/// Restores a backup file into the database dbName.
		/// </summary>
		public static RestoreResult Restore(string file, string dbName,
			Action<double, string> progress = null,
			CancellationToken token = default,
			bool replace = false)
		{
			return Restore(BusinessDomain.DataAccessProvider, file, dbName, progress, token, replace);
		}

		/// <summary>
		/// Restores a backup file into provider, as the database dbName.
		/// </summary>
		/// <remarks>
		/// With replace an existing database is backed up first and then emptied; when the
		/// restore fails, the error names that backup.
		/// </remarks>
		public static RestoreResult Restore(DataProvider provider, string file, string dbName,
			Action<double, string> progress, CancellationToken token, bool replace)
		{
			// In case there is a backup currently being made in another thread, we wait
			// for it to be finished before starting a restore.
			lock (backupLock)
			{
				using BackupArchive archive = BackupArchive.Open(file);

				// Checked before the verify and before the pre-restore backup, so a backup that
				// cannot be restored costs neither.
				BackupRestorer.CheckRestorable(provider, archive.Manifest, dbName, replace);

				progress?.Invoke(0, Translator.GetString("Verifying the backup..."));
				archive.Verify(null, token);

				string replaced_backup = null;

				// With replace set and no existing database, this is an ordinary restore, and a
				// failure drops the new database.
				bool replacing = replace && provider.CheckDatabaseExists(dbName);
				if (replacing)
				{
					// Backed up just now, so the data that is about to be replaced cannot be lost.
					progress?.Invoke(0, string.Format(Translator.GetString("Backing up \"{0}\" before replacing it..."), dbName));
					// Runs inside backupLock; this works because C# locks can be entered again by
					// the thread that holds them.
					replaced_backup = CreateBackupOf(provider, dbName, "pre-restore", token).Path;
					// Cancelling here happens after the backup is made but before the database is
					// emptied.
					token.ThrowIfCancellationRequested();

					// The tables are emptied instead of dropped.
					progress?.Invoke(0, Translator.GetString("Emptying the database..."));
					// Emptied before BackupRestorer.Restore is called with inPlace, so the
					// existing database is kept and reused.
					provider.ClearDatabase(dbName);
				}

				RestoreResult result;
				try
				{
					result = BackupRestorer.Restore(provider, archive, dbName, progress, token, replacing);
				}
				catch (Exception ex) when (replaced_backup != null)
				{
					// The message tells how to get the replaced database back.
					throw new InvalidOperationException(
						string.Format(Translator.GetString("The restore failed and the database \"{0}\" was left incomplete. Restore the backup {1} to get it back as it was."),
							dbName, Path.GetFileName(replaced_backup)) + "\n\n" + ex.Message, ex);
				}

				result.ReplacedBackup = replaced_backup;

				return result;
			}
		}

		/// <summary>
		/// Backs up database dbName by switching the provider to it for the time of the backup.
		/// </summary>
		private static BackupFileInfo CreateBackupOf(DataProvider provider, string dbName, string trigger, CancellationToken token)
		{
			string previous = provider.Database;
			try
			{
				provider.Database = dbName;
				return CreateBackup(provider, trigger, null, token, null);
			}
			finally
			{
				// Restored even when the backup fails, so the provider goes back to its own
				// database.
				provider.Database = previous;
			}
		}

		/// <summary>
		/// Makes the application back up a database before its schema is upgraded, so the
		/// database can be restored as it was.
		/// </summary>
		public static void RegisterUpgradeBackup()
		{
			DataProvider.BeforeSchemaUpgrade = (provider, version) =>
			{
				// The hook receives the provider that is about to be upgraded, not necessarily the
				// one the application is using.
				if (!provider.SupportsBackup) return;

				try
				{
					BackupFileInfo backup = CreateBackup(provider, "pre-upgrade", null, CancellationToken.None, null);
					Console.WriteLine("[backup] before the upgrade to {0}: {1}", version, backup.Path);
				}
				catch (Exception ex)
				{
					// The upgrade runs whether or not the copy was saved.
					ErrorHandling.LogException(ex, ErrorSeverity.Error);
				}
			};
		}
	}
}
