using System.IO;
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
	}
}
