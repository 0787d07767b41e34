using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The fullscreen logins (025) at /Warehouse/Presentation/Dialogs/UserLogin as the program's
	/// login reads them: their dialog stops at the user selector's hidden icon name, so the program's
	/// own login opens; the dark login's customization.
	/// </summary>
	public class FullscreenLoginTests : DatabaseTests
	{
		static FullscreenLoginTests ()
		{
			Application.Init ();
		}

		public FullscreenLoginTests ()
		{
			database = PresentationTests.ConnectNewDatabase ("fullscreen-login");
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
		}

		static string LoggedWhile (System.Action action)
		{
			long logged = File.Exists (ErrorHandling.ErrLogFileName) ? new FileInfo (ErrorHandling.ErrLogFileName).Length : 0;
			action ();
			byte [] log = File.Exists (ErrorHandling.ErrLogFileName) ? File.ReadAllBytes (ErrorHandling.ErrLogFileName) : new byte [0];
			int from = (int) System.Math.Min (logged, log.Length);
			return System.Text.Encoding.UTF8.GetString (log, from, log.Length - from);
		}

		// the program's login asks the registered logins by Order for the login action: each one's dialog stops at the hidden icon name (logged) and the program's own login opens; an action no fullscreen login supports does not ask them
		[Fact]
		public void TheLoginAsksTheFullscreenLoginsByOrderAndOpensItsOwnWhereTheirsStop ()
		{
			IUserLogin [] logins = Mono.Addins.AddinManager.GetExtensionObjects<IUserLogin> ("/Warehouse/Presentation/Dialogs/UserLogin").OrderBy (l => l.Order).ToArray ();
			Assert.Equal (new [] { "FullscreenLoginProvider", "DarkFullscreenUserLogin" }, logins.Select (l => l.GetType ().Name));
			Assert.All (logins, l => Assert.True (l.SupportsLoginAction (UserLoginBase.LoginAction.Login)));

			UserLoginBase login = null;
			string log = LoggedWhile (() => login = UserLoginBase.Create (UserLoginBase.LoginAction.Login));
			using (login)
				Assert.IsType<UserLogin> (login);
			int fullscreen = log.IndexOf ("FullscreenLoginProvider.CreateDialog");
			Assert.True (fullscreen >= 0, log);
			Assert.True (log.IndexOf ("DarkFullscreenUserLogin.CreateDialog") > fullscreen, log);
			Assert.Contains ("UserSelectorWidget..cctor", log);
			Assert.Contains ("StringResolver", log);

			log = LoggedWhile (() => login = UserLoginBase.Create (UserLoginBase.LoginAction.Authorize));
			using (login)
				Assert.IsType<UserLogin> (login);
			Assert.DoesNotContain ("CreateDialog", log);
		}

		// the dark login's customization (per workstation) stops at its layout, which no file holds, and leaves the stored settings as they were
		[Fact]
		public void TheDarkLoginsCustomizationStopsAtItsLayoutAndKeepsTheSettings ()
		{
			IUserLogin dark = Mono.Addins.AddinManager.GetExtensionObjects<IUserLogin> ("/Warehouse/Presentation/Dialogs/UserLogin").Single (l => l.GetType ().Name == "DarkFullscreenUserLogin");
			Assert.Equal ("MAIN", dark.Type);

			var error = Assert.ThrowsAny<System.Exception> (() => dark.ShowCustomization (BusinessDomain.AppConfiguration, BusinessDomain.CurrentWorkstation));

			Assert.Contains ("GUI/ax.glade", error.Message);
			Assert.Null (BusinessDomain.DataAccessProvider.GetConfigurationByKey ("DarkFullscreenShowVersion"));
		}
	}
}
