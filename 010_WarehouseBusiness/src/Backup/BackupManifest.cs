using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.Data.Backup;

namespace Warehouse.Business.Backup
{
	/// <summary>
	/// What a backup file holds: where and when it was made and, per table, its columns,
	/// definitions, rows and id counter.
	/// </summary>
	public class BackupManifest
	{
		public string Database { get; set; }
		public string Engine { get; set; }
		public DateTime CreatedAt { get; set; }
		public string Trigger { get; set; }
		public string SchemaVersion { get; set; }
		public string PatchVersion { get; set; }
		public string AppVersion { get; set; }
		public string Product { get; set; }
		public string Machine { get; set; }
		public string User { get; set; }

		/// <summary>The entry of the database's own copy in the archive; null when there is none.</summary>
		public string NativeEntry { get; set; }
		public string NativeSha256 { get; set; }

		public List<BackupTableInfo> Tables { get; set; } = new List<BackupTableInfo>();

		public long TotalRows => Tables.Sum(t => t.Rows);

		/// <summary>The patch version as a number; 0 when it is missing or not a number.</summary>
		public int PatchVersionValue =>
			int.TryParse(PatchVersion, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
	}

	/// <summary>One table of a backup.</summary>
	public class BackupTableInfo
	{
		public string Name { get; set; }
		public long Rows { get; set; }
		public long? LastId { get; set; }

		/// <summary>The statements that create the table, written by its database engine; null when it gave none.</summary>
		public List<string> Ddl { get; set; }

		public List<BackupTableColumn> Columns { get; set; } = new List<BackupTableColumn>();

		/// <summary>The archive entry with the rows; null for a table whose rows are left out.</summary>
		public string Entry { get; set; }
		public string Sha256 { get; set; }
	}

	/// <summary>A column of a backed up table.</summary>
	public class BackupTableColumn
	{
		public string Name { get; set; }
		public BackupValueType Type { get; set; }
	}

	/// <summary>How a restore went.</summary>
	public class RestoreResult
	{
		public string Database { get; set; }
		public long Rows { get; set; }
		public bool UsedNativeCopy { get; set; }

		/// <summary>The backup made of the database that the restore replaced.</summary>
		public string ReplacedBackup { get; set; }

		/// <summary>The tables and columns ("table.column") this version lacked and the restore added.</summary>
		public List<string> AddedSchema { get; } = new List<string>();

		public List<string> Warnings { get; } = new List<string>();
	}
}
