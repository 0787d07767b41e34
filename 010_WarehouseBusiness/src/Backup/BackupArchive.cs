using Mono.Addins;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Data;
using Warehouse.Data.Backup;

namespace Warehouse.Business.Backup
{
	/// <summary>
	/// A backup file: a zip archive with the manifest, the rows of each table as JSON arrays
	/// (values written by <see cref="BackupValues"/>) and, when the engine gives one, the
	/// database's own copy. Each entry is checked against the SHA-256 in the manifest.
	/// </summary>
	public sealed class BackupArchive : IDisposable
	{
		private const string ManifestEntry = "manifest.json";

		private readonly ZipArchive zip;

		public BackupManifest Manifest { get; }

		private BackupArchive(ZipArchive zip, BackupManifest manifest)
		{
			this.zip = zip;
			Manifest = manifest;
		}

		/// <summary>
		/// Writes a backup of the provider's database into file, from one consistent snapshot.
		/// The file appears only when the backup is complete.
		/// </summary>
		public static BackupManifest Write(DataProvider provider, string file, string trigger,
			Action<double, string> progress, CancellationToken token)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
			string temp = file + ".part";
			var manifest = new BackupManifest
			{
				Database = provider.Database,
				CreatedAt = DateTime.Now,
				Trigger = trigger,
				PatchVersion = provider.LatestPatchVersion.ToString(CultureInfo.InvariantCulture),
				AppVersion = typeof(BackupArchive).Assembly.GetName().Version.ToString(),
				Product = DataHelper.ProductFullName,
				Machine = Environment.MachineName,
				User = BusinessDomain.LoggedUser?.Name
			};

			try
			{
				using (BackupSnapshot snapshot = provider.OpenBackupSnapshot())
				using (FileStream stream = File.Create(temp))
				using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
				{
					manifest.Engine = snapshot.Engine;
					manifest.SchemaVersion = snapshot.GetSchemaVersion();

					IList<string> tables = snapshot.GetTables();
					IDictionary<string, long> lastIds = snapshot.GetLastIds();
					long total = Math.Max(1, snapshot.EstimateRows(tables).Values.Sum());
					long done = 0;

					foreach (string name in tables)
					{
						token.ThrowIfCancellationRequested();
						progress?.Invoke(0.95 * done / total, string.Format(Translator.GetString("Backing up {0}..."), name));

						var table = new BackupTableInfo { Name = name, Ddl = snapshot.GetCreateStatements(name)?.ToList() };
						if (lastIds.TryGetValue(name, out long lastId))
							table.LastId = lastId;

						using (DbDataReader reader = snapshot.ReadRows(name))
						{
							for (int i = 0; i < reader.FieldCount; i++)
								table.Columns.Add(new BackupTableColumn { Name = reader.GetName(i), Type = BackupColumn.FromClrType(reader.GetFieldType(i)) });

							// An excluded table keeps its columns and definitions but no rows.
							if (!BackupService.IsExcludedTable(name))
							{
								table.Entry = "tables/" + manifest.Tables.Count.ToString(CultureInfo.InvariantCulture) + ".json";
								table.Sha256 = WriteEntry(archive, table.Entry, entry =>
								{
									using var writer = new JsonTextWriter(new StreamWriter(entry, new UTF8Encoding(false), 65536, true));
									object[] values = new object[reader.FieldCount];
									writer.WriteStartArray();
									while (reader.Read())
									{
										reader.GetValues(values);
										writer.WriteStartArray();
										foreach (object value in values)
											BackupValues.Write(writer, value);
										writer.WriteEndArray();

										table.Rows++;
										if (++done % 2000 == 0)
										{
											token.ThrowIfCancellationRequested();
											progress?.Invoke(0.95 * Math.Min(done, total) / total, string.Format(Translator.GetString("Backing up {0}..."), name));
										}
									}
									writer.WriteEndArray();
								});
							}
						}

						manifest.Tables.Add(table);
					}

					if (snapshot.NativeFile != null && File.Exists(snapshot.NativeFile))
					{
						manifest.NativeEntry = "native/database";
						manifest.NativeSha256 = WriteEntry(archive, manifest.NativeEntry, entry =>
						{
							using FileStream native = File.OpenRead(snapshot.NativeFile);
							native.CopyTo(entry);
						});
					}

					// The settings files the add-ins name are kept beside the database; a provider
					// that fails is logged and left out.
					if (AddinManager.IsInitialized)
						foreach (IConfigFileBackupPathsProvider paths in AddinManager.GetExtensionObjects<IConfigFileBackupPathsProvider>("/Warehouse/Data/ConfigFileBackupPaths"))
						{
							try
							{
								foreach (string path in paths.GetAll().Where(File.Exists))
									WriteEntry(archive, "config/" + Path.GetFileName(path), entry =>
									{
										using FileStream config = File.OpenRead(path);
										config.CopyTo(entry);
									});
							}
							catch (Exception ex)
							{
								ErrorHandling.LogException(ex, ErrorSeverity.Error);
							}
						}

					WriteEntry(archive, ManifestEntry, entry =>
					{
						using var writer = new StreamWriter(entry, new UTF8Encoding(false), 65536, true);
						writer.Write(JsonConvert.SerializeObject(manifest, Formatting.Indented));
					});
				}

				if (File.Exists(file))
					File.Delete(file);
				File.Move(temp, file);
			}
			catch
			{
				try
				{
					File.Delete(temp);
				}
				catch (IOException)
				{
				}
				throw;
			}

			progress?.Invoke(1, Translator.GetString("Backup completed"));
			return manifest;
		}

		/// <summary>Writes an entry and returns the SHA-256 of its bytes.</summary>
		private static string WriteEntry(ZipArchive archive, string name, Action<Stream> write)
		{
			using SHA256 sha = SHA256.Create();
			using Stream entry = archive.CreateEntry(name, CompressionLevel.Optimal).Open();
			using var hashing = new CryptoStream(entry, sha, CryptoStreamMode.Write);
			write(hashing);
			hashing.FlushFinalBlock();
			return CryptoCompat.HexUpper(sha.Hash);
		}

		/// <summary>Opens a backup file and reads its manifest.</summary>
		public static BackupArchive Open(string file)
		{
			FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
			ZipArchive archive = null;
			try
			{
				archive = new ZipArchive(stream, ZipArchiveMode.Read);
				ZipArchiveEntry entry = archive.GetEntry(ManifestEntry)
					?? throw new InvalidDataException(Translator.GetString("The file is not a backup or it is damaged."));

				BackupManifest manifest;
				using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
					manifest = JsonConvert.DeserializeObject<BackupManifest>(reader.ReadToEnd());

				if (manifest == null || manifest.Tables == null)
					throw new InvalidDataException(Translator.GetString("The file is not a backup or it is damaged."));

				return new BackupArchive(archive, manifest);
			}
			catch (Exception ex)
			{
				if (archive != null)
					archive.Dispose();
				else
					stream.Dispose();

				if (ex is InvalidDataException)
					throw;
				throw new InvalidDataException(Translator.GetString("The file is not a backup or it is damaged."), ex);
			}
		}

		private Stream OpenEntry(string name)
		{
			ZipArchiveEntry entry = zip.GetEntry(name)
				?? throw new InvalidDataException(string.Format(Translator.GetString("The backup is damaged: {0} is missing."), name));
			return entry.Open();
		}

		/// <summary>Reads every entry and checks it against the manifest; fails on the first that differs.</summary>
		public void Verify(Action<double> progress, CancellationToken token)
		{
			var entries = Manifest.Tables.Where(t => t.Entry != null).Select(t => (t.Entry, t.Sha256)).ToList();
			if (Manifest.NativeEntry != null)
				entries.Add((Manifest.NativeEntry, Manifest.NativeSha256));

			for (int i = 0; i < entries.Count; i++)
			{
				token.ThrowIfCancellationRequested();

				string hash;
				using (SHA256 sha = SHA256.Create())
				using (Stream entry = OpenEntry(entries[i].Item1))
					hash = CryptoCompat.HexUpper(sha.ComputeHash(entry));

				if (!string.Equals(hash, entries[i].Item2, StringComparison.OrdinalIgnoreCase))
					throw new InvalidDataException(string.Format(Translator.GetString("The backup is damaged: {0} does not match its checksum."), entries[i].Item1));

				progress?.Invoke((i + 1) / (double)entries.Count);
			}
		}

		/// <summary>
		/// The rows of the backup, table after table, each with the table it belongs to and its
		/// values in the order of the table's columns.
		/// </summary>
		public IEnumerable<KeyValuePair<BackupTableInfo, object[]>> ReadRows(CancellationToken token)
		{
			foreach (BackupTableInfo table in Manifest.Tables)
			{
				if (table.Entry == null)
					continue;

				using var reader = new JsonTextReader(new StreamReader(OpenEntry(table.Entry), Encoding.UTF8))
				{
					DateParseHandling = DateParseHandling.None,
					FloatParseHandling = FloatParseHandling.Decimal
				};

				if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
					throw new InvalidDataException(string.Format(Translator.GetString("The backup is damaged: {0} is missing."), table.Entry));

				while (reader.Read() && reader.TokenType == JsonToken.StartArray)
				{
					token.ThrowIfCancellationRequested();

					object[] values = new object[table.Columns.Count];
					for (int i = 0; reader.Read() && reader.TokenType != JsonToken.EndArray; i++)
						values[i] = BackupValues.Read(reader.Value, table.Columns[i].Type);

					yield return new KeyValuePair<BackupTableInfo, object[]>(table, values);
				}
			}
		}

		/// <summary>
		/// Extracts the database's own copy into folder; null when the backup has none.
		/// </summary>
		public string ExtractNative(string folder)
		{
			if (Manifest.NativeEntry == null)
				return null;

			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "native-" + Guid.NewGuid().ToString("N"));
			using (Stream entry = OpenEntry(Manifest.NativeEntry))
			using (FileStream output = File.Create(file))
				entry.CopyTo(output);

			return file;
		}

		/// <summary>Deletes the folder with what is in it; a folder that cannot be deleted is left.</summary>
		public static void TryDeleteFolder(string folder)
		{
			try
			{
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
			}
		}

		public void Dispose()
		{
			zip.Dispose();
		}
	}
}
