using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Sync.Common;
using Xunit;
using static Warehouse.Tests.RegisteredDialogsTests;

namespace Warehouse.Tests
{
	/// <summary>
	/// The updates add-in (018) as the program starts it: the update step of the setup assistant,
	/// the check at the start and the "update" sync command. The update server's address and the
	/// names of the update files are hidden strings, so each stops there.
	/// </summary>
	public class UpdatesTests
	{
		static UpdatesTests ()
		{
			Application.Init ();
		}

		static ConfigurationHolder Start ()
		{
			var config = new InMemoryConfigurationHolder { AppSetupFinished = true };
			BusinessDomain.AppConfiguration = config;
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "updates-addins"));
			return config;
		}

		static object UpdateSettings (ConfigurationHolder config) => SettingsPagesTests.Addin (config, "UpdateConfigAddin");

		[Fact]
		public void AtTheStartTheUpdateStepKeepsTheChosenWayAndTheCheckStopsAtTheHiddenUpdateFileName ()
		{
			ConfigurationHolder config = Start ();
			IStartupLauncher launcher = Mono.Addins.AddinManager.GetExtensionObjects<IStartupLauncher> ("/Warehouse/Presentation/StartUp").Single (l => l.GetType ().Name == "UpdateCheckStartup");
			string title = null;
			WhenShown ("dlgAssistant", dialog => {
				title = dialog.Title;
				Descendants (dialog).OfType<RadioButton> ().Single (r => r.Label == "Check for _updates manually").Active = true;
				Descendants (dialog).OfType<Button> ().Single (b => b.Name == "btnNext").Click ();
			});

			var error = Assert.ThrowsAny<Exception> (() => launcher.Launch (status => { }));

			Assert.Equal ("Updates", title);
			Assert.Equal ("Manually", SettingsPagesTests.Get (UpdateSettings (config), "CheckForUpdates").ToString ());
			Assert.Contains ("UpdateInstaller.InstallPendingUpdate", error.StackTrace);
		}

		[Fact]
		public void TheUpdateSyncCommandAnswersTheRunningVersionAndLogsTheStopAtTheHiddenUpdateFileName ()
		{
			Start ();
			var command = (ISyncCommandHandler) Mono.Addins.AddinManager.GetExtensionObjects<ISyncCommandAddin> ("/Warehouse/Sync/Common").Single (h => h.GetType ().Name == "UpdatesSyncCommandHandler");
			ErrorHandling.LogError ("before the update command");
			int logged = File.ReadAllText (ErrorHandling.ErrLogFileName).Length;
			var parameters = new Dictionary<string, object> ();

			Assert.Equal ("update", command.CommandName);
			Assert.Null (command.Execute (parameters, null));

			Assert.Equal (BusinessDomain.ApplicationVersion.ToString (), parameters ["version-new"]);
			Assert.Equal (false, parameters [Command.IsError]);
			Assert.Null (parameters ["error"]);
			Assert.Contains ("UpdateInstaller.TryGetPendingUpdate", File.ReadAllText (ErrorHandling.ErrLogFileName).Substring (logged));
		}
	}
}
