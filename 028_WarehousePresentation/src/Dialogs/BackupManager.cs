/*
 * Lets the user list the backup files in the backup folder, make a new backup, restore a listed or
 * chosen backup file, delete one, or change or open the folder. LoadBackups rebuilds the rows and
 * the grid model from the folder, and UpdateSelection then sets button sensitivity and the details
 * label from the busy flag, engine support and the selected row. Backups and restores go through
 * RunInBackground, which marks the dialog busy, runs the job on a worker thread and hands progress
 * and the result back to the UI thread through PresentationDomain.Invoke. A restore that switches
 * databases writes the new database name to the configuration, closes the dialog and queues a
 * restart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Backup;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.OS;

namespace Warehouse.Presentation.Dialogs
{
	// Ventana "Copias de seguridad": lista las copias de la carpeta, permite hacer una en
	// ese momento, restaurar una o cambiar la carpeta.
	public class BackupManager: DialogBase
	{
		#region Controldata

		/// <summary>
		/// Filled from the UI file by FormHelper.LoadGlade in InitializeForm, so none of these may
		/// be used before that call.
		/// </summary>
		[Builder.Object] Dialog dlgBackups;
		[Builder.Object] Label lblFolderCaption;
		[Builder.Object] Label lblFolder;
		[Builder.Object] Button btnChangeFolder;
		[Builder.Object] Button btnOpenFolder;
		[Builder.Object] ScrolledWindow scwBackups;
		[Builder.Object] Label lblDetails;
		[Builder.Object] Label lblStatus;
		[Builder.Object] ProgressBar pbProgress;
		[Builder.Object] Button btnBackupNow;
		[Builder.Object] Button btnRestore;
		[Builder.Object] Button btnRestoreFile;
		[Builder.Object] Button btnDelete;
		[Builder.Object] Button btnClose;

		public override Dialog DialogControl { get { return this.dlgBackups; } }

		#endregion

		public const string MenuItemName = "mnuBackupRestore";

		/// <summary>
		/// The rows list backs the grid model in the same order, so a grid selection index is also
		/// an index into rows, which SelectedRow relies on.
		/// </summary>
		ListView.ListView grid;
		List<BackupRow> rows = new List<BackupRow>();
		/// <summary>
		/// True from the start of RunInBackground until its completion runs on the UI thread; it
		/// blocks a second job, closing, and every button.
		/// </summary>
		bool busy;
		/// <summary>
		/// Its token goes to the background work, but it is only cancelled in Dispose.
		/// </summary>
		CancellationTokenSource cancellation;

		#region Initialization

		public BackupManager()
		{
			this.Initialize();
			return;
		}

		protected override void InitializeForm()
		{
			// Must run first, because every step below uses the controls it binds.
			FormHelper.LoadGlade(this, "Dialogs.BackupManager.ui", "dlgBackups");

			this.btnBackupNow.SetChildImage(FormHelper.LoadImage("Save.png", 24, 24));
			this.btnRestore.SetChildImage(FormHelper.LoadImage("Import.png", 24, 24));
			this.btnRestoreFile.SetChildImage(FormHelper.LoadImage("Database.png", 24, 24));
			this.btnDelete.SetChildImage(FormHelper.LoadImage("Delete.png", 24, 24));
			this.btnClose.SetChildImage(FormHelper.LoadImage("Cancel.png", 24, 24));

			// The grid has to exist before LoadBackups sets its model at the end of this method.
			this.InitializeGrid();
			base.InitializeForm();
			this.InitializeFormStrings();

			this.btnChangeFolder.Clicked += this.btnChangeFolder_Clicked;
			this.btnOpenFolder.Clicked += this.btnOpenFolder_Clicked;
			this.btnBackupNow.Clicked += this.btnBackupNow_Clicked;
			this.btnRestore.Clicked += this.btnRestore_Clicked;
			this.btnRestoreFile.Clicked += this.btnRestoreFile_Clicked;
			this.btnDelete.Clicked += this.btnDelete_Clicked;
			this.btnClose.Clicked += (sender, args) => { this.TryClose(); };
			// While a job runs, the close request gets RetVal true, the same busy guard that
			// TryClose applies to the Close button.
			this.dlgBackups.CloseRequest += (sender, args) => { if (this.busy) args.RetVal = true; };

			this.pbProgress.Visible = false;
			this.SetStatus("");
			this.LoadBackups();

			return;
		}

		protected override void InitializeFormStrings()
		{
			this.dlgBackups.Title = Translator.GetString("Backups");
			this.lblFolderCaption.SetText(Translator.GetString("Folder:"));
			this.btnChangeFolder.SetChildLabelText(Translator.GetString("Change..."));
			this.btnOpenFolder.SetChildLabelText(Translator.GetString("Show"));
			this.btnBackupNow.SetChildLabelText(Translator.GetString("Back Up Now"));
			this.btnRestore.SetChildLabelText(Translator.GetString("Restore..."));
			this.btnRestoreFile.SetChildLabelText(Translator.GetString("Restore from File..."));
			this.btnDelete.SetChildLabelText(Translator.GetString("Delete"));
			this.btnClose.SetChildLabelText(Translator.GetString("Close"));
			return;
		}

		void InitializeGrid()
		{
			var columns = new ColumnController()
			{
				new Column(Translator.GetString("Date"), "DateText", 0.20, "Date") { MinWidth = 130 },
				new Column(Translator.GetString("Database"), "Database", 0.20, "Database") { MinWidth = 100 },
				new Column(Translator.GetString("Reason"), "TriggerText", 0.20, "TriggerText") { MinWidth = 100 },
				new Column(Translator.GetString("Engine"), "Engine", 0.10, "Engine") { MinWidth = 60 },
				new Column(Translator.GetString("Size"), "SizeText", 0.10, "Size") { MinWidth = 70 },
				new Column(Translator.GetString("Version"), "Version", 0.20, "Version") { MinWidth = 90 },
			};

			this.grid = new ListView.ListView()
			{
				Name = "gridBackups",
				ColumnController = columns,
				AllowMultipleSelect = false,
				RulesHint = true,
			};
			this.grid.Selection.Changed += (sender, args) => this.UpdateSelection();

			this.grid.RowActivated += (sender, args) =>
			{
				// Activating a row acts as the Restore button; that handler checks busy and the
				// manifest itself, so a damaged row does nothing.
				this.btnRestore_Clicked(sender, EventArgs.Empty);
			};

			this.scwBackups.Add(this.grid);
			this.grid.Show();
			return;
		}

		#endregion

		#region Load

		/// <summary>
		/// Rereads BackupService.DefaultFolder on each call. A null select picks the first row, and
		/// a path selects that file's row or nothing if it is gone. A read failure leaves an empty
		/// list with an error status, while a good read keeps the current status text.
		/// </summary>
		void LoadBackups(string select = null)
		{
			string folder = BackupService.DefaultFolder;
			this.lblFolder.SetText(folder);
			this.lblFolder.TooltipText = folder;

			try
			{
				this.rows = BackupService.ListBackups(folder)
					.Select(backup => new BackupRow(backup)).ToList();
			}
			catch (Exception ex)
			{
				this.rows = new List<BackupRow>();
				this.SetStatus(Translator.GetString("The backup folder cannot be read:") + " " + ex.Message, true);
			}

			this.grid.Model = new Data.Model.BindingListModel<BackupRow>(this.rows);

			// For example, with three rows and select null the index is 0; with no rows it is -1
			// and nothing is selected.
			int index = select == null ? (this.rows.Count > 0 ? 0 : -1) : this.rows.FindIndex(r => r.Info.Path == select);
			if (index >= 0)
				this.grid.Selection.Select(index);

			this.UpdateSelection();
			return;
		}

		#endregion

		#region Selection

		BackupRow SelectedRow
		{
			get
			{
				// Checks the grid index against rows as well, so a stale index returns null rather
				// than throwing.
				int index = this.grid.Selection.Count > 0 ? this.grid.Selection[0] : -1;
				return (index >= 0 && index < this.rows.Count) ? this.rows[index] : null;
			}
		}

		void UpdateSelection()
		{
			var row = this.SelectedRow;
			bool supported = BackupService.IsSupported;

			this.btnBackupNow.Sensitive = !this.busy && supported;
			this.btnRestoreFile.Sensitive = !this.busy && supported;
			// Restore needs a readable manifest; Delete only needs a selected row, so damaged
			// files and unsupported engines can still be deleted.
			this.btnRestore.Sensitive = !this.busy && supported && row?.Info.Manifest != null;
			this.btnDelete.Sensitive = !this.busy && row != null;
			this.btnChangeFolder.Sensitive = !this.busy;
			this.btnClose.Sensitive = !this.busy;

			// The unsupported-engine notice takes precedence over row details; with no row, the
			// text is empty unless the list itself is empty.
			if (!supported)
				this.lblDetails.SetText(Translator.GetString("This type of database cannot be backed up yet."));
			else if (row == null)
				this.lblDetails.SetText(this.rows.Count == 0 ? Translator.GetString("There are no backups in this folder yet.") : "");
			else
				this.lblDetails.Markup = row.Details;

			return;
		}

		void SetStatus(string text, bool error = false)
		{
			// Escapes the text before it becomes markup, so an exception message containing < or &
			// cannot break the label; errors are wrapped in a red span.
			string escaped = GLib.Markup.EscapeText(text ?? "");
			this.lblStatus.Markup = error ? "<span foreground=\"#c0392b\">" + escaped + "</span>" : escaped;
			return;
		}

		void TryClose()
		{
			if (!this.busy)
				this.dlgBackups.Respond(ResponseType.Close);
			return;
		}

		#endregion

		#region Actions

		void btnBackupNow_Clicked(object sender, EventArgs e)
		{
			// The "manual" trigger string is what GetTriggerText shows as Manual. On success the
			// list reloads and selects the new file by its path.
			this.RunInBackground(Translator.GetString("Backing up..."),
				(progress, token) => BackupService.CreateBackup("manual", progress, token),
				backup =>
				{
					this.SetStatus(string.Format(Translator.GetString("Backup saved: {0}"), Path.GetFileName(backup.Path)));
					this.LoadBackups(backup.Path);
				});
			return;
		}

		void btnRestore_Clicked(object sender, EventArgs e)
		{
			var row = this.SelectedRow;
			// Both checks are repeated here because the row activation handler calls this
			// directly, whatever the button state.
			if (this.busy || row?.Info.Manifest == null)
				return;

			this.Restore(row.Info);
			return;
		}

		void btnRestoreFile_Clicked(object sender, EventArgs e)
		{
			var filter = new FileChooserFilter()
			{
				Name = Translator.GetString("Backups"),
				FileMasks = new[] { "*.axbak" },
			};

			if (!PresentationDomain.OSIntegration.ChooseFileForOpen(
				Translator.GetString("Restore from File"), BackupService.DefaultFolder, out string path, filter))
			{
				return;
			}

			// The chosen file may lie outside the backup folder, so it is read here; a missing
			// manifest shows its own error text when there is one.
			var info = BackupService.GetBackupInfo(path);
			if (info.Manifest == null)
			{
				MessageError.ShowDialog(info.Error ?? Translator.GetString("The file is not a backup or it is damaged."),
					ErrorSeverity.Warning);
				return;
			}

			this.Restore(info);
			return;
		}

		void Restore(BackupFileInfo backup)
		{
			string database;
			bool replace, switchToRestored;

			// The choices are copied out before the confirmation dialog is disposed.
			using (var confirm = new BackupRestoreConfirm(backup))
			{
				if (confirm.Run() != (int)ResponseType.Ok)
					return;

				database = confirm.DatabaseName;
				replace = confirm.Replace;
				switchToRestored = confirm.SwitchToRestored;
			}

			// Replacing the open database needs a restart, and then there is nothing to choose: the
			// restart always loads the restored database.
			if (replace && string.Equals(database, BusinessDomain.DataAccessProvider.Database, StringComparison.OrdinalIgnoreCase))
				switchToRestored = true;

			this.RunInBackground(Translator.GetString("Restoring..."),
				(progress, token) => BackupService.Restore(backup.Path, database, progress, token, replace),
				result =>
				{
					this.SetStatus(string.Format(Translator.GetString("Restored into the database \"{0}\"."), result.Database));

					// Row counts use "N0" in the current culture, so 12345 rows show as "12,345"
					// under English formatting.
					string message = string.Format(result.ReplacedBackup == null
							? Translator.GetString("The backup was restored into the new database \"{0}\" ({1} rows).")
							: Translator.GetString("The backup was restored into the database \"{0}\", which was replaced ({1} rows)."),
						result.Database,
						result.Rows.ToString("N0", CultureInfo.CurrentCulture));

					if (result.ReplacedBackup != null)
						message += "\n\n" + string.Format(Translator.GetString("The previous database was saved in the backup {0}."),
							Path.GetFileName(result.ReplacedBackup));

					// At most ten warnings are listed; with more, a line "..." is appended.
					if (result.Warnings.Count > 0)
						message += "\n\n" + string.Join("\n", result.Warnings.Take(10)) + (result.Warnings.Count > 10 ? "\n..." : "");

					// Without a switch, the message is shown and the list reloaded while the
					// dialog stays open.
					if (!switchToRestored)
					{
						Message.ShowDialog(Translator.GetString("Restore"), "Database.png", message, "Database.png");
						this.LoadBackups();
						return;
					}

					string summary = message + "\n\n" + string.Format(
						Translator.GetString("{0} will restart now to open it."), DataHelper.ProductName);

					Message.ShowDialog(Translator.GetString("Restore"), "Database.png", summary, "Database.png");

					// The configuration is saved before the dialog responds and the restart is
					// queued, so the restart opens the restored database.
					BusinessDomain.AppConfiguration.DbDatabase = result.Database;
					BusinessDomain.AppConfiguration.Save(false);

					this.dlgBackups.Respond(ResponseType.Ok);
					PresentationDomain.QueueRestart();
				});
			return;
		}

		void btnChangeFolder_Clicked(object sender, EventArgs e)
		{
			if (!PresentationDomain.OSIntegration.ChooseFolder(Translator.GetString("Backup Folder"),
				BackupService.DefaultFolder, out string folder))
			{
				return;
			}

			// Only the configuration is changed here; the list is then reloaded from
			// BackupService.DefaultFolder.
			BusinessDomain.AppConfiguration.BackupFolder = folder;
			BusinessDomain.AppConfiguration.Save(false);

			this.SetStatus("");
			this.LoadBackups();
			return;
		}

		void btnOpenFolder_Clicked(object sender, EventArgs e)
		{
			string folder = BackupService.DefaultFolder;
			try
			{
				// Creating the folder first lets Show work before any backup exists; any failure,
				// including launching the viewer, goes to the status line.
				Directory.CreateDirectory(folder);
				OpenFolder(folder);
			}
			catch (Exception ex)
			{
				this.SetStatus(ex.Message, true);
			}
			return;
		}

		static void OpenFolder(string folder)
		{
			// With UseShellExecute off, ArgumentList passes the path as a single argument, so
			// spaces need no quoting. Platforms other than Windows and OS X use xdg-open. The
			// process object is disposed at once and never waited on.
			var info = new System.Diagnostics.ProcessStartInfo { UseShellExecute = false };
			switch (PlatformHelper.Platform)
			{
				case PlatformTypes.Windows:
					info.FileName = "explorer.exe";
					break;
				case PlatformTypes.OS_X:
					info.FileName = "open";
					break;
				default:
					info.FileName = "xdg-open";
					break;
			}
			info.ArgumentList.Add(folder);

			System.Diagnostics.Process.Start(info)?.Dispose();
			return;
		}

		void btnDelete_Clicked(object sender, EventArgs e)
		{
			var row = this.SelectedRow;
			if (this.busy || row == null)
				return;

			using (var ask = new MessageOkCancel(Translator.GetString("Delete"), "Delete.png",
				string.Format(Translator.GetString("Delete the backup \"{0}\"? It cannot be undone."),
					Path.GetFileName(row.Info.Path)),
				"Delete.png"))
			{
				// Only OK deletes.
				if (ask.Run() != (int)ResponseType.Ok)
					return;
			}

			try
			{
				// Whether the delete succeeds or fails, the list is reloaded afterwards.
				File.Delete(row.Info.Path);
				this.SetStatus("");
			}
			catch (Exception ex)
			{
				this.SetStatus(ex.Message, true);
			}

			this.LoadBackups();
			return;
		}

		#endregion

		#region Background work

		/// <summary>
		/// Does nothing if a job is already running. The work receives a progress callback taking a
		/// fraction and an optional text, plus a cancellation token. Its result reaches done on the
		/// UI thread; an exception never reaches done.
		/// </summary>
		void RunInBackground<T>(string title, Func<Action<double, string>, CancellationToken, T> work, Action<T> done)
		{
			if (this.busy) return;

			this.busy = true;
			this.cancellation = new CancellationTokenSource();
			var token = this.cancellation.Token;

			this.pbProgress.Fraction = 0;
			this.pbProgress.Visible = true;
			this.SetStatus(title);
			this.UpdateSelection();

			// These locals are shared by the worker and the UI thread and are only touched under
			// sync.
			double fraction = 0;
			string text = title;
			bool queued = false;
			object sync = new object();

			var thread = new System.Threading.Thread(() =>
			{
				T result = default;
				Exception error = null;
				try
				{
					// Each progress call stores the newest values and schedules a UI dispatch only
					// if none is pending. For example, updates of 0.1, 0.2 and 0.3 made before the
					// UI runs lead to a single paint of 0.3. A null text keeps the previous text.
					result = work((f, t) =>
					{
						lock (sync)
						{
							fraction = f;
							text = t ?? text;
							if (queued)
								return;
							queued = true;
						}

						// Coalesced: only the newest value is painted instead of one dispatch per update.
						PresentationDomain.Invoke(() =>
						{
							lock (sync)
							{
								queued = false;
								// Clamps the fraction to 0..1, so a reported 1.2 shows as full and
								// -0.5 as empty.
								this.pbProgress.Fraction = Math.Max(0, Math.Min(1, fraction));
								this.SetStatus(text);
							}
						});
					}, token);
				}
				catch (Exception ex)
				{
					error = ex;
				}

				// Runs in every case; busy is cleared and the buttons refreshed before any error
				// dialog or done runs, so done may itself start another job.
				PresentationDomain.Invoke(() =>
				{
					this.busy = false;
					this.pbProgress.Visible = false;
					this.UpdateSelection();

					if (error != null)
					{
						// Errors are logged, shown in the status line and in a dialog, and done is
						// skipped.
						ErrorHandling.LogException(error);
						this.SetStatus(error.Message, true);
						MessageError.ShowDialog(error.Message, ErrorSeverity.Error, error);
						return;
					}

					done(result);
				});
			}) { IsBackground = true, Name = "Backup worker" };

			thread.Start();
			return;
		}

		public override void Dispose()
		{
			// Cancellation only signals the token; whether a running job stops depends on the work
			// itself.
			this.cancellation?.Cancel();
			base.Dispose();
			return;
		}

		#endregion

		#region BackupRow

		// One row of the backup list: the file and, when it reads, its manifest.
		public class BackupRow
		{
			/// <summary>
			/// The grid columns in InitializeGrid bind to these properties by name, so renaming one
			/// breaks its column.
			/// </summary>
			public BackupFileInfo Info { get; }

			public BackupRow(BackupFileInfo info)
			{
				this.Info = info;
				return;
			}

			public DateTime Date { get { return this.Info.Date; } }
			public string DateText { get { return this.Info.Date.ToString("g", CultureInfo.CurrentCulture); } }
			/// <summary>
			/// Without a manifest, the file name without its extension stands in for the database
			/// name.
			/// </summary>
			public string Database { get { return this.Info.Manifest?.Database ?? Path.GetFileNameWithoutExtension(this.Info.Path); } }
			public string TriggerText { get { return this.Info.Manifest != null ? GetTriggerText(this.Info.Manifest.Trigger) : Translator.GetString("Damaged"); } }
			public string Engine { get { return this.Info.Manifest?.Engine ?? ""; } }
			public long Size { get { return this.Info.Size; } }
			public string SizeText { get { return FormatSize(this.Info.Size); } }
			public string Version { get { return this.Info.Manifest?.AppVersion ?? ""; } }

			/// <summary>
			/// Returns Pango markup for lblDetails; every piece of text is escaped, and only the
			/// bold tag is markup.
			/// </summary>
			public string Details
			{
				get
				{
					if (this.Info.Manifest == null)
						return GLib.Markup.EscapeText(Path.GetFileName(this.Info.Path) + ": " + this.Info.Error);

					var m = this.Info.Manifest;
					return string.Format("<b>{0}</b>\n{1}",
						GLib.Markup.EscapeText(Path.GetFileName(this.Info.Path)),
						GLib.Markup.EscapeText(string.Format(
							Translator.GetString("{0} tables, {1} rows, schema {2}. {3} on {4}, user {5}."),
							m.Tables.Count,
							m.TotalRows.ToString("N0", CultureInfo.CurrentCulture),
							m.PatchVersion,
							m.Product,
							m.Machine,
							m.User ?? "-")));
				}
			}

			/// <summary>
			/// Unknown trigger strings are shown as they are; null becomes empty.
			/// </summary>
			public static string GetTriggerText(string trigger)
			{
				switch (trigger)
				{
					case "manual":
						return Translator.GetString("Manual");
					case "scheduled":
						return Translator.GetString("Scheduled");
					case "pre-upgrade":
						return Translator.GetString("Before an update");
					case "pre-restore":
						return Translator.GetString("Before a restore");
					default:
						return trigger ?? "";
				}
			}

			/// <summary>
			/// Under 1 MB the size is in KB with at most one decimal: 512000 gives "500 KB", 0
			/// gives "0 KB", and 1048575 rounds to "1024 KB". At 1 MB and above it switches to MB,
			/// so 1572864 gives "1.5 MB".
			/// </summary>
			public static string FormatSize(long bytes)
			{
				if (bytes < 1024 * 1024)
					return (bytes / 1024.0).ToString("0.#", CultureInfo.CurrentCulture) + " KB";

				return (bytes / (1024.0 * 1024.0)).ToString("0.#", CultureInfo.CurrentCulture) + " MB";
			}
		}

		#endregion
	}
}
