using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The dashboard's licence consumer, settings and auto-refresh panel, run as the program has
	/// them: unlicensed, with no licence file.
	/// </summary>
	public class LicenceTests : UnlicensedTests
	{
		static readonly System.Reflection.Assembly warehouse = typeof (BusinessDomain).Assembly;

		static LicenceTests ()
		{
			Application.Init ();
		}

		static ILicenseConsumer DashboardConsumer => BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "BusinessLicenseConsumer");

		static object Call (string type, object target, string method, params object [] args) =>
			warehouse.GetType (type).GetMethod (method, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance |
				System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke (target, args);

		/// <summary>The program's own settings on a new database, and the dashboard's among them.</summary>
		object DashboardSettings ()
		{
			BusinessDomain.InitAppConfiguration ();
			database = PresentationTests.ConnectNewDatabase ("licence");
			return BusinessDomain.AppConfiguration.Addins [warehouse.GetType ("DashboardConfig")];
		}

		static void Set (object settings, bool autoRefresh, int interval)
		{
			settings.GetType ().GetProperty ("AutoRefresh").SetValue (settings, autoRefresh);
			settings.GetType ().GetProperty ("AutoRefreshInterval").SetValue (settings, interval);
		}

		[Fact]
		public void TheDashboardIsNotGrantedWithoutALicenceAndItsCutOffDateHasPassed ()
		{
			DashboardConsumer.Reinit ();
			Assert.Equal (LicenseConsumerStatus.Invalid, DashboardConsumer.Status);
			Assert.Same (DashboardConsumer, warehouse.GetType ("DashboardConfig").GetProperty ("Consumer").GetValue (null));

			// A registration licence grants only before the cut-off date; that has passed, so no
			// notice of it is given, where one is for a date to come.
			var cutoff = (DateTime) Call ("BusinessLicenseConsumer", null, "GetCutoffDate");
			Assert.Equal (new DateTime (2019, 1, 1), cutoff);
			string product = DataHelper.ProductName;
			DataHelper.ProductName = "Kudzu";
			try {
				Assert.Empty ((string) Call ("LicenseManager", null, "GetExpirationNotice", cutoff));
				Assert.Contains ("Your license will expire on", (string) Call ("LicenseManager", null, "GetExpirationNotice", BusinessDomain.Now.AddDays (1)));
			} finally {
				DataHelper.ProductName = product;
			}
		}

		[Fact]
		public void TheDashboardSettingsAreStoredInTheDatabaseAndReadBack ()
		{
			object settings = DashboardSettings ();
			Assert.True ((bool) settings.GetType ().GetProperty ("AutoRefresh").GetValue (settings));
			Assert.Equal (600000, settings.GetType ().GetProperty ("AutoRefreshInterval").GetValue (settings));

			Set (settings, false, 120000);

			Assert.Equal ("False", BusinessDomain.DataAccessProvider.GetConfigurationByKey ("DashboardAutoRefresh"));
			object read = new ConfigurationProvider ().Addins [settings.GetType ()];
			Assert.False ((bool) read.GetType ().GetProperty ("AutoRefresh").GetValue (read));
			Assert.Equal (120000, read.GetType ().GetProperty ("AutoRefreshInterval").GetValue (read));
		}

		static Alignment NewPanel () => (Alignment) Activator.CreateInstance (warehouse.GetType ("AutoRefreshPanel"));

		static string CurrentInterval (Alignment panel) =>
			RegisteredDialogsTests.Descendants (panel).OfType<Label> ().Single (label => label.WidthRequest == 120).Text;

		[Fact]
		public void TheAutoRefreshPanelShowsTheIntervalAndKeepsAutoRefreshOffUnlicensed ()
		{
			DashboardSettings ();
			Alignment panel = NewPanel ();
			ComboBox combo = RegisteredDialogsTests.Descendants (panel).OfType<ComboBox> ().Single ();
			CheckButton check = RegisteredDialogsTests.Descendants (panel).OfType<CheckButton> ().Single ();

			Assert.Equal ("10 minutes", CurrentInterval (panel));
			Assert.Equal (15, combo.Model.IterNChildren ());
			Assert.Equal (string.Empty, combo.GetSelectedText ());
			Assert.Null (combo.GetSelectedValue ());

			Call ("AutoRefreshPanel", panel, "SelectInterval", 120000);
			Assert.Equal (120000, Call ("AutoRefreshPanel", panel, "GetSelectedInterval"));
			Assert.Equal ("2 minutes", combo.GetSelectedText ());

			Call ("AutoRefreshPanel", panel, "SetAutoRefreshState", true);
			Assert.False ((bool) Call ("AutoRefreshPanel", panel, "IsAutoRefreshEnabled"));
			Assert.False (check.Sensitive);
			Assert.False (combo.Sensitive);
			panel.Destroy ();
		}

		[Fact]
		public void TheCurrentIntervalRoundsUpToAnOptionAndIsOffWhenDisabledOrPastAnHour ()
		{
			object settings = DashboardSettings ();
			var shown = new[] { (true, 25000), (true, 3600001), (false, 10000) }.Select (setting => {
				Set (settings, setting.Item1, setting.Item2);
				Alignment panel = NewPanel ();
				string text = CurrentInterval (panel);
				panel.Destroy ();
				return text;
			});

			Assert.Equal (new [] { "30 seconds", "Off", "Off" }, shown.ToArray ());
		}

		[Fact]
		public void AForgedLicenceFileGrantsNothingAndIsDeleted ()
		{
			string file = Path.Combine (folder, "License.data");
			File.WriteAllBytes (file, new byte [] { 6 }.Concat (new byte [300]).ToArray ());

			DashboardConsumer.Reinit ();

			Assert.Equal (LicenseConsumerStatus.Invalid, DashboardConsumer.Status);
			Assert.False (File.Exists (file));
		}

		[Fact]
		public void AMachineCodeMatchesOnlyTheMachineItWasMadeOn ()
		{
			var code = (string) Call ("LicenseManager", null, "FormatMachineCode", 1);
			Assert.StartsWith ("3", code);
			Assert.True (code.Length > 20);
			string other = code.Substring (0, 5) + (code [5] == 'A' ? 'B' : 'A') + code.Substring (6);

			Assert.Equal (LicenseStatus.Valid, Call ("LicenseManager", null, "ValidateMachineCode", code, null));
			Assert.Equal (LicenseStatus.HardwareMismatch, Call ("LicenseManager", null, "ValidateMachineCode", other, null));
			Assert.Equal (LicenseStatus.InvalidCode, Call ("LicenseManager", null, "ValidateMachineCode", "2" + code.Substring (1), null));
		}
	}

	/// <summary>
	/// Tests that run as the program does without a licence: the common data folder, where licence
	/// files are looked for, is a new empty one; a test that connects a database keeps its file in
	/// <see cref="database"/>; both go when the test ends.
	/// </summary>
	public abstract class UnlicensedTests : DatabaseTests
	{
		protected readonly string folder = Path.Combine (Path.GetTempPath (), "unlicensed-tests-" + Guid.NewGuid ().ToString ("N"));
		readonly string commonFolder = StoragePaths.CommonAppDataFolder;

		protected UnlicensedTests ()
		{
			Directory.CreateDirectory (folder);
			StoragePaths.CommonAppDataFolder = folder;
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
		}

		public override void Dispose ()
		{
			StoragePaths.CommonAppDataFolder = commonFolder;
			Directory.Delete (folder, true);
			base.Dispose ();
		}
	}
}
