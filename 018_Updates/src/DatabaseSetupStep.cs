/*
 * Lets the user pick the database for a Linux setup assistant step: a MySQL server found online, a
 * local MySQL install, embedded SQLite, or an existing MySQL server. CreateBody shows a waiting
 * label and starts FindDefaultOnlineSettings on a background thread. That method probes the online
 * server, stores the result in the db* fields and usesMySqlServer, then marshals to the UI thread
 * to run ShowComplete, which builds the radio buttons. Complete reads those fields and buttons to
 * write the provider settings into the application configuration. It defers to a background job
 * when MySQL must be set up locally. ProgressView drives the progress label and bar for that
 * install.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using Gtk;
using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.SetupAssistant;
using Assistant = Warehouse.Presentation.SetupAssistant.Assistant;
using Warehouse.Component;
using Warehouse.Updates;

[Extension ("/Warehouse/Presentation/SetupAssistant/Step")]
sealed partial class DatabaseSetupStep : StepBase
{
	/// <summary>
	/// Server settings found by GetDefaultDbSettings; Complete copies them into the configuration
	/// when usesMySqlServer is true.
	/// </summary>
	private string dbServer;
	private uint dbPort;
	private string dbUser;
	private string dbPassword;
	private bool usesMySqlServer;
	/// <summary>
	/// Copied from the check box in Complete before the background job is queued, so the job can
	/// read it without touching the widget.
	/// </summary>
	private bool configureMySqlNow;
	
	private Label lblServerNotFound;
	
	private RadioButton radBtnMySql;
	private CheckButton chkBtnConfigureMySqlNow;
	private RadioButton radBtnEmbeddedSqlite;
	private RadioButton radBtnExistingMySql;
	/// <summary>
	/// Created by ProgressView.ShowInstallerDialog; they stay null until it runs.
	/// </summary>
	private Label lblProgress;
	private ProgressBar prgProgress;
	
	public override string Title { get { return Translator.GetString ("Install new or alternate version of Warehouse"); } }
	public override int Ordinal { get { return 10; } }
	public override AssistType Group { get { return AssistType.Options; } }
	public override bool IsSingleComplete { get { return true; } }
	public override bool IsAvailable {
		// The step is offered only on Linux.
		get { return PlatformHelper.Platform == PlatformTypes.Linux; } 
	}
	
	protected override void CreateBody ()
	{
		base.CreateBody (Translator.GetString ("Install new or alternate version of Warehouse"));
		
		WrapLabel lblInfo = new WrapLabel {
			HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Justified,
			Markup = new PangoStyle {
				Size = PangoStyle.TextSize.Large,
				Text = Translator.GetString (@"You can install any version of Warehouse at any time. To get updates from a distribution server (online or on removable disk), Automatic Updates must be first configured.")
			}
		};
		lblInfo.Show ();
		vboBody.PackStart (lblInfo, true, true, 10);

		// message for the big waiting
		lblServerNotFound = new Label (Translator.GetString ("Getting database server settings on the Internet..."));
		lblServerNotFound.Show ();
		vboBody.PackStart (lblServerNotFound, true, true, 2);
		
		// run this stuff in a thread
		DataHelper.FireAndForget (FindDefaultOnlineSettings);
	}

	// put this in a thread
	private void FindDefaultOnlineSettings ()
	{
		// This field is written on the background thread; ShowComplete and Complete read it only
		// after the UI-thread invoke below.
		usesMySqlServer = GetDefaultDbSettings ();
		// communicating with UI must be done in UI thread
		ComponentHelper.Invoke (ShowComplete, false, false);
	}

	private bool GetDefaultDbSettings ()
	{
		dbServer = "db.setup-server.example";
		dbUser = "DOWNLOAD_ACCOUNT";
		string provider = typeof (Warehouse.Data.MySQL.DataProvider).FullName;
		// Fallback restored by the finally block if reading the configured timeout throws.
		int oldTimeout = 20;
		try {
			oldTimeout = BusinessDomain.AppConfiguration.DbConnectTimeout;
			// Shortens each attempt to 1 so that failed probes finish quickly; the finally block
			// restores the old value on every exit path.
			BusinessDomain.AppConfiguration.DbConnectTimeout = 1;
			// Six attempts in all: each password is tried on port 3306, then 3307. On success the
			// fields keep the matching pair. On failure they keep the last pair tried, the empty
			// password on 3307.
			foreach (string pwd in new string[] { "DOWNLOAD_ACCOUNT", "DOWNLOAD_ACCOUNT_PASSWORD", string.Empty }) {
				dbPassword = pwd;
				foreach (uint port in new uint[] { 3306, 3307 }) {
					dbPort = port;
					if (BusinessDomain.TryConnect (provider, dbServer, dbPort, dbUser, dbPassword, string.Empty)) {
						return true;
					}
				}
			}
			return false;
		} finally {
			BusinessDomain.AppConfiguration.DbConnectTimeout = oldTimeout;
		}
	}

	public override bool Complete (Assistant parent)
	{
		// The buttons exist only after ShowComplete has run, so the step cannot complete while the
		// online lookup is still running.
		if (radBtnMySql == null)
			return false;

		ConfigurationHolder appConfig = BusinessDomain.AppConfiguration;
		// The database name is cleared for every choice.
		appConfig.DbDatabase = string.Empty;

		if (radBtnMySql.Active) {
			if (usesMySqlServer) {
				// if we already have them in the assistant
				appConfig.DbProvider = typeof (Warehouse.Data.MySQL.DataProvider).FullName;
				appConfig.DbServer = dbServer;
				appConfig.DbServerPort = dbPort;
				appConfig.DbUser = dbUser;
				appConfig.DbPassword = dbPassword;
			} else {
				// ask for some settings
				configureMySqlNow = chkBtnConfigureMySqlNow.Active;

				BackgroundJob nextJob = new BackgroundJob (this);
				nextJob.Action += AskForMySqlSettings;
				parent.EnqueueBackgroundJob (nextJob);
				// Returns without marking the step complete; the step status is left to the queued
				// job.
				return true;
			}
		} else if (radBtnEmbeddedSqlite.Active) {
			appConfig.DbProvider = typeof (Warehouse.Data.SQLite.DataProvider).FullName;
		} else {
			// Existing MySQL server: only the provider is set; server, port, user and password
			// stay as already configured.
			appConfig.DbProvider = typeof (Warehouse.Data.MySQL.DataProvider).FullName;
		}

		// on to the next step
		ChangeStatus (StepStatus.Complete);
		return true;		
	}

	private static bool IsSafeShellToken (string value)
	{
		// Accepts only letters, digits, underscore and hyphen, so the value cannot close the
		// quoted bash argument or add shell syntax.
		return value.All (ch => char.IsLetterOrDigit (ch) || ch == '_' || ch == '-');
	}

	private bool CreateDb (string database)
	{
		// The database name must be non-empty; a null password skips the check.
		if (string.IsNullOrEmpty (database) || !IsSafeShellToken (database) || (dbPassword != null && !IsSafeShellToken (dbPassword))) {
			ErrorHandling.LogError ("Invalid database name or password for program mysqladmin", ErrorSeverity.Error);
			return false;
		}

		StringBuilder output = new StringBuilder ();
		// Builds a bash -c command that runs mysqladmin under sudo, with the password attached
		// directly to -p.
		string args = "-c \"sudo mysqladmin -p" + dbPassword + " create " + database + "\"";
		string lastOutputLine = PlatformHelper.RunApplication ("/bin/bash", args, false, null, output, true);
		
		// good return has quoted string as last write
		if (lastOutputLine == "\"\"") {
			return true;
		}

		// The password is masked before the command line is logged.
		string logArgs = string.IsNullOrEmpty (dbPassword) ? args : args.Replace (dbPassword, "***");
		ErrorHandling.LogError ("Failed program " + logArgs + ": " + lastOutputLine + " (complete output: " + output, ErrorSeverity.Error);
		return false;
	}

	// wait for file to be ready on disk
	private static string DownloadInstaller (string url, string filename, Action<double> feedback)
	{
		// Both flags are set by the completion handler and polled by the wait loop below; the
		// method returns only after one of them changes.
		bool complete = false;
		string warning = null;
		long totalBytes = 0;
		long bytesReceived = 0;
		WebClient wc = new WebClient ();
		wc.DownloadProgressChanged += (sender, args) => {
			totalBytes = args.TotalBytesToReceive;
			bytesReceived = args.BytesReceived;
		};
		wc.DownloadFileCompleted += (sender, args) => {
			if (!args.Cancelled && args.Error == null) {
				complete = true;
			} else {
				// A generic message is set first, so every failed or cancelled download ends the
				// wait loop, even if no branch below replaces it.
				warning = Translator.GetString ("Cannot download or save file.");
				WebException we = args.Error as WebException;
				if (we == null) {
					ErrorHandling.LogException (args.Error, null, ErrorSeverity.Warning);
				} else if (we.InnerException is UnauthorizedAccessException) {
					// The {0} value is the user token, which is the target directory passed to
					// DownloadFileAsync, not the file name.
					warning = string.Format (Translator.GetString ("Cannot save file as '{0}'. You do not have permissions in that directory."), args.UserState);
				} else if (we.InnerException is IOException) {
					// out of space or bad drive/circuitry
					warning = totalBytes > 0
						? string.Format (Translator.GetString ("Cannot save file as '{0}'; not enough space. Required space is {1}.\n(This could also be due to a hardware fault on your machine.)"), args.UserState, Str.GetByteSize (totalBytes, true, 1000000))
						: string.Format (Translator.GetString ("Cannot save file as '{0}'; not enough space.\n(This could also be due to a hardware fault on your machine.)"), args.UserState);
				} else {
					ErrorHandling.LogException (we.InnerException, null, ErrorSeverity.Warning);
				}
			}
		};

		DataHelper.FireAndForget (() => {
			wc.DownloadFileAsync (new Uri (url), filename, Path.GetDirectoryName (filename));
		});
		// Polls every 70 ms and reports received × 100 / total. For example, 500 of 2000 bytes
		// reports 25.
		while (!complete && string.IsNullOrEmpty (warning)) {
			if (feedback != null) {
				feedback ((double)bytesReceived * 100 / (double)totalBytes);
			}
			Thread.Sleep (70);
		}
		// A failed download may leave a partial file, so it is deleted; a failed delete is only
		// logged.
		if (!string.IsNullOrEmpty (warning) && File.Exists (filename)) {
			try {
				File.Delete (filename);
			} catch (Exception ex) {
				ErrorHandling.LogException (ex, null, ErrorSeverity.Warning);
			}
		}
		if (complete) {
			BusinessDomain.FeedbackProvider.TrackEvent ("Auto Updates", "bittorrent completed", null);
		}
		// Null means success; otherwise the return value is the message to show the user.
		return warning;
	}

	private void ShowComplete ()
	{
		// Runs on the UI thread through the invoke in FindDefaultOnlineSettings; the waiting label
		// is replaced by the choices.
		vboBody.Remove (lblServerNotFound);
		lblServerNotFound.Destroy ();

		radBtnMySql = new RadioButton (string.Empty);
		radBtnMySql.SetChildLabelText (new PangoStyle { Bold = true, Text = Translator.GetString ("MySQL database server") }, true);
		vboBody.PackStart (radBtnMySql, false, true, 2);
		if (usesMySqlServer) {
			vboBody.PackStart (new WrapLabel {
				Markup = new PangoStyle {
					Italic = true,
					Text = Translator.GetString ("A database server was found on the Internet and will be used."),
					Color = Colors.DarkGreen
				}
			}, false, true, 1);
		} else {
			vboBody.PackStart (new WrapLabel {
				Markup = new PangoStyle {
					Italic = true,
					Text = string.Format (Translator.GetString ("No database server could be reached on the Internet. {0} will be installed on this computer."), "MySQL")
				}
			}, false, true, 1);
			chkBtnConfigureMySqlNow = new CheckButton (Translator.GetString ("Configure the database server now"));
			vboBody.PackStart (chkBtnConfigureMySqlNow, false, true, 1);
		}
		vboBody.PackStart (new Label { HeightRequest = 10 }, false, false, 0);

		// Passing radBtnMySql puts all three buttons in one group, so only one can be active.
		radBtnEmbeddedSqlite = new RadioButton (radBtnMySql, string.Empty);
		radBtnEmbeddedSqlite.SetChildLabelText (new PangoStyle { Bold = true, Text = Translator.GetString ("Embedded SQLite database") }, true);
		vboBody.PackStart (radBtnEmbeddedSqlite, false, true, 1);
		vboBody.PackStart (new WrapLabel {
			Markup = new PangoStyle {
				Italic = true,
				Text = Translator.GetString ("The data is kept in a single file on this computer. No database server is needed.")
			}
		}, false, false, 1);
		vboBody.PackStart (new Label { HeightRequest = 10 }, false, false, 0);

		radBtnExistingMySql = new RadioButton (radBtnMySql, string.Empty);
		radBtnExistingMySql.SetChildLabelText (new PangoStyle { Bold = true, Text = Translator.GetString ("Existing MySQL database server") }, true);
		vboBody.PackStart (radBtnExistingMySql, false, true, 1);
		vboBody.PackStart (new WrapLabel {
			Markup = new PangoStyle {
				Italic = true,
				Text = Translator.GetString ("Connect to a database server that is already installed and configured.")
			}
		}, false, false, 1);
		vboBody.ShowAll ();
		// MySQL is preselected, so Complete takes the MySQL branch unless the user changes it.
		radBtnMySql.Active = true;
	}

	/// <summary>
	/// Updates the step's progress label and bar through the install stages, using its own step
	/// reference. ShowInstallerDialog must run first because it creates the label and bar that
	/// every other method uses. Each failure method shows red text, hides the bar and marks the
	/// step Failed.
	/// </summary>
	private sealed class ProgressView
	{
		public DatabaseSetupStep step;
		/// <summary>
		/// Text shown by ShowDownloadFailure; it must be set before that method is called.
		/// </summary>
		public string failureMessage;

		internal void ShowInstallerDialog ()
		{
			MessageError.ShowDialog (Translator.GetString ("Warehouse will now be installed from the Internet.\nDepending on your Internet connection, this process may take some time!"), ErrorSeverity.None, null, MessageButtons.Ok);
			step.prgProgress = new ProgressBar { Fraction = 0 };
			step.vboBody.PackEnd (step.prgProgress, false, true, 2);
			step.lblProgress = new Label ();
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Text = Translator.GetString ("Connecting to the update server...") });
			step.vboBody.PackEnd (step.lblProgress, false, true, 4);
			step.vboBody.PackEnd (new Label { HeightRequest = 10 }, false, true, 0);
			step.vboBody.ShowAll ();
		}

		internal void ReportDownloadProgress (double percent)
		{
			// Download progress arrives from the polling loop of a worker thread, so the widget
			// update is marshalled to the UI thread; 100 percent maps to fraction 1.
			ComponentHelper.Invoke (() => {
				step.prgProgress.Fraction = percent / 100;
				step.prgProgress.Text = Percent.ToString (percent, 1);
			}, true, false);
		}

		internal void ShowDownloadFailure ()
		{
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Color = Colors.Red, Text = failureMessage });
			step.prgProgress.Hide ();
			step.ChangeStatus (StepStatus.Failed);
		}

		internal void ShowPreparingStage ()
		{
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Text = Translator.GetString ("Preparing the installation...") });
			// Fixed fractions mark the stages in order: preparing 0.1, downloading 0.2, extracting
			// 0.7 and configuring 0.85.
			step.prgProgress.Fraction = 0.1;
			step.prgProgress.Text = string.Empty;
		}

		internal void ShowPreparationFailure ()
		{
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Color = Colors.Red, Text = Translator.GetString ("The installation could not be prepared.") });
			step.prgProgress.Hide ();
			step.ChangeStatus (StepStatus.Failed);
		}

		internal void ShowDownloadingStage ()
		{
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Text = Translator.GetString ("Downloading database server (please be patient!) ...") });
			step.prgProgress.Fraction = 0.2;
		}

		internal void ShowExtractionFailure ()
		{
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Color = Colors.Red, Text = Translator.GetString ("The installation files could not be extracted.") });
			step.prgProgress.Hide ();
			step.ChangeStatus (StepStatus.Failed);
		}

		internal void ShowExtractingStage ()
		{
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Text = Translator.GetString ("Extracting the installation files...") });
			step.prgProgress.Fraction = 0.7;
		}

		internal void ShowConfigurationFailure ()
		{
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Color = Colors.Red, Text = Translator.GetString ("The database server could not be configured.") });
			step.prgProgress.Hide ();
			step.ChangeStatus (StepStatus.Failed);
		}

		internal void ShowConfiguringStage ()
		{
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Text = Translator.GetString ("Configuring the database server...") });
			step.prgProgress.Fraction = 0.85;
		}

		internal void ShowStartFailure ()
		{
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Color = Colors.Red, Text = Translator.GetString ("The database server could not be started.") });
			step.prgProgress.Hide ();
			step.ChangeStatus (StepStatus.Failed);
		}

		internal void ShowCompletedStage ()
		{
			// The bar is hidden but the step status is not changed here.
			step.lblProgress.SetMarkup (new PangoStyle { Size = PangoStyle.TextSize.Medium, Color = Colors.Green, Text = Translator.GetString ("Finished downloading and installing database server.") });
			step.prgProgress.Hide ();
		}
	}
}
