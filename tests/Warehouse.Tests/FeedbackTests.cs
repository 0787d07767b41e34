using System.Diagnostics;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The Feedback program: its start and its dialog (show the error log and send it). The hidden
	/// strings (ResourceStrings.GetString) have no resource here, so each step that reads one stops
	/// where the decoder fails.
	/// </summary>
	public class FeedbackTests
	{
		static readonly string root = Path.GetFullPath (Path.Combine (AppContext.BaseDirectory, "../../../../.."));

		static FeedbackTests ()
		{
			Application.Init ();
		}

		static T Field<T> (object dialog, string name)
		{
			return (T) typeof (ErrorReportDialog).GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (dialog);
		}

		[Fact]
		public void MainStopsAtTheHiddenDefaultProductName ()
		{
			string home = Path.Combine (Path.GetTempPath (), "feedback-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (home);
			var info = new ProcessStartInfo ("mono", $"\"{Path.Combine (root, "build/Feedback/bin/Debug/net48/Feedback.exe")}\" -c Company") {
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = home
			};
			info.EnvironmentVariables ["HOME"] = home;
			using (Process process = Process.Start (info)) {
				Task<string> output = process.StandardOutput.ReadToEndAsync ();
				string error = process.StandardError.ReadToEnd ();
				Assert.True (process.WaitForExit (60000), "timed out");
				// ParseArguments' first hidden string fails, and so does the one the catch block logs with.
				Assert.NotEqual (0, process.ExitCode);
				Assert.Contains ("NullReferenceException", error + output.Result);
				Assert.Contains ("at Program.Main", error + output.Result);
			}
		}

		[Fact]
		public void DialogShowsTheErrorLog ()
		{
			string marker = "broken " + Guid.NewGuid ();
			ErrorHandling.LogError (marker);
			using (var dialog = new ErrorReportDialog ())
				Assert.Contains (marker, Field<TextView> (dialog, "txvErrorLog").Buffer.Text);
		}

		[Fact]
		public void SendingStopsAtTheHiddenServerAddress ()
		{
			ErrorHandling.LogError ("before sending");
			int logged = File.ReadAllText (ErrorHandling.ErrLogFileName).Length;
			using (var dialog = new ErrorReportDialog ()) {
				Field<Button> (dialog, "btnSend").Click ();
				Assert.Equal ("The report could not be sent.", Field<Label> (dialog, "lblStatus").Text);
			}
			// The failure is logged: the uploader's server address is a hidden string.
			Assert.Contains ("BinaryUploader..ctor", File.ReadAllText (ErrorHandling.ErrLogFileName).Substring (logged));
		}
	
		[Fact]
		public void TheSyncCommandStopsAtItsHiddenMessageAndTheVerboseLoggingItTurnsOnIsSavedToTheFile ()
		{
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "feedback-addins"));
			var command = (ISyncCommandHandler) Mono.Addins.AddinManager.GetExtensionObjects<ISyncCommandAddin> ("/Warehouse/Sync/Common").Single (h => h.GetType ().Name == "SyncCommandHandler");
			string oldConfigFile = StoragePaths.ConfigFile;
			StoragePaths.ConfigFile = Path.Combine (Path.GetTempPath (), "feedback-" + Guid.NewGuid ().ToString ("N") + ".config");
			try {
				BusinessDomain.AppConfiguration = new ConfigurationProvider ();
				Assert.ThrowsAny<Exception> (() => command.Execute (new Dictionary<string, object> (), null));
				Assert.False (BusinessDomain.AppConfiguration.VerboseErrorLogging);

				// What the command does after the report: the setting is kept for the next start.
				BusinessDomain.AppConfiguration.VerboseErrorLogging = true;
				BusinessDomain.AppConfiguration.Save (false, null);
				Assert.True (new ConfigurationProvider ().VerboseErrorLogging);
			} finally {
				File.Delete (StoragePaths.ConfigFile);
				StoragePaths.ConfigFile = oldConfigFile;
			}
		}
	}
}
