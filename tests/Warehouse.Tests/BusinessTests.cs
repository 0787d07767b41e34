using System.IO;
using Mono.Addins;
using Mono.Addins.Description;
using Warehouse.Business;
using Warehouse.Business.Localization;
using Warehouse.Business.MOTranslator;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
	public class BusinessTests : IDisposable
	{
		private readonly string folder = Path.Combine (Path.GetTempPath (), "business-tests-" + Guid.NewGuid ().ToString ("N"));
		private readonly string oldUserFolder = StoragePaths.UserAppDataFolder;

		public BusinessTests ()
		{
			StoragePaths.UserAppDataFolder = folder;
		}

		public void Dispose ()
		{
			StoragePaths.UserAppDataFolder = oldUserFolder;
			if (Directory.Exists (folder))
				Directory.Delete (folder, true);
		}

		[Fact]
		public void TranslatorReadsTheCompiledCatalogOfTheLanguage ()
		{
			StoragePaths.UserLocaleFolder = Path.Combine (folder, "locale");
			MoWriter.Write (Path.Combine (StoragePaths.UserLocaleFolder, "bg", "LC_MESSAGES", "warehouse.mo"), new [] {
				new PoEntry { MsgId = "Save", MsgStr = "Запиши" },
				new PoEntry { MsgId = "Open", MsgStr = "Отвори", Context = "menu" }
			});
			var provider = new MOTranslationProvider ();
			provider.Init ("warehouse", null, new System.Globalization.CultureInfo ("bg-BG"));

			Assert.Equal ("Запиши", provider.GetString ("Save"));
			Assert.Equal ("Отвори", provider.GetString ("Open", "menu"));
			Assert.Equal ("Open", provider.GetString ("Open"));
		}

		[Fact]
		public void ConfigurationTakesCustomDefaultsAndKeepsSavedSettings ()
		{
			StoragePaths.ConfigFile = "Test.exe.config";
			ConfigurationProvider.CustomDefaults ["DocumentTemplatesFolder"] = "templates";
			try {
				var config = new ConfigurationProvider ();
				Assert.Equal ("templates", config.DocumentTemplatesFolder);
				config.Localization = "bg-BG";
				config.SaveSetting (() => config.Localization);
			} finally {
				ConfigurationProvider.CustomDefaults.Remove ("DocumentTemplatesFolder");
			}

			Assert.Equal ("bg-BG", new ConfigurationProvider ().Localization);
			Assert.Equal (string.Empty, new ConfigurationProvider ().DocumentTemplatesFolder);
		}

		[Fact]
		public void ErrorsAreLoggedInTheUserDataFolder ()
		{
			ErrorHandling.LogException (new InvalidOperationException ("broken"), "while testing", ErrorSeverity.Warning);

			Assert.StartsWith (folder, ErrorHandling.ErrLogFileName);
			string log = File.ReadAllText (ErrorHandling.ErrLogFileName);
			Assert.Contains ("while testing", log);
			Assert.Contains ("broken", log);
		}

		[Fact]
		public void WorkflowOfTheDatabaseOrTheLockedOne ()
		{
			Assert.Contains (WorkflowManagerBase.AllWorkflowManagers, m => m.LocalizationCode == "bg");
			Assert.IsType<WorkflowManagerBulgariaSUPTO> (WorkflowManagerBase.Create ("bg"));
			Assert.IsType<WorkflowManagerBase> (WorkflowManagerBase.Create ("xx"));
			WorkflowManagerBase.LockedWorkflowManagerType = typeof (WorkflowManagerBulgariaSUPTO);
			try {
				Assert.IsType<WorkflowManagerBulgariaSUPTO> (WorkflowManagerBase.Create (string.Empty));
			} finally {
				WorkflowManagerBase.LockedWorkflowManagerType = null;
			}
		}

		[Fact]
		public void ConnectedDatabaseIsRefusedWhenAHandlerCancels ()
		{
			EventHandler<DatabaseConnectedEventArgs> refuse = (sender, args) => args.Cancelled = true;
			Assert.True (BusinessDomain.OnDatabaseConnected ());
			BusinessDomain.DatabaseConnected += refuse;
			try {
				Assert.False (BusinessDomain.OnDatabaseConnected ());
			} finally {
				BusinessDomain.DatabaseConnected -= refuse;
			}
		}

		[Fact]
		public void AddinHostHasWarehouseAsItsRoot ()
		{
			BusinessDomain.InitAddins (Path.Combine (folder, "addins"));
			try {
				Addin root = AddinManager.Registry.GetAddinRoots ().Single (addin => addin.LocalId == "Warehouse");
				Assert.Contains (root.Description.ExtensionPoints.Cast<ExtensionPoint> (), point => point.Path == "/Warehouse/Business/Exchange");
			} finally {
				BusinessDomain.Deinitialize ();
			}
		}
	}
}
