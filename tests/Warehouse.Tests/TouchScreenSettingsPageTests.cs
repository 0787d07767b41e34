using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's settings page (TouchScreenSettingsPage at /Warehouse/Presentation/Settings, its layout
	/// StaticSettings.glade) in the program's settings dialog.
	/// </summary>
	public class TouchScreenSettingsPageTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		// the settings dialog opens without the touch-screen page, whose settings stop at their hidden names; handed them, the page stops at the layout profiles' hidden storage name
		[Fact]
		public void TheSettingsDialogGoesOnWithoutTheTouchScreenPageWhoseSettingsAreHidden ()
		{
			database = PresentationTests.ConnectNewDatabase ("touch-settings-page");
			Gtk.Application.Init ();
			Type pageType = warehouse.GetType ("TouchScreenSettingsPage");
			using (var settings = new Settings ()) {
				var pages = (IEnumerable) typeof (Settings).GetField ("pages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (settings);
				Assert.NotEmpty (pages.Cast<SettingsPage> ());
				Assert.DoesNotContain (pages.Cast<SettingsPage> (), page => page.GetType () == pageType);
			}

			Type configType = warehouse.GetType ("TouchScreenConfig");
			BusinessDomain.AppConfiguration.Addins [configType] = (IConfigurationAddin) Activator.CreateInstance (configType, true);
			try {
				var page = (SettingsPage) Activator.CreateInstance (pageType, true);
				var hidden = Assert.ThrowsAny<Exception> (() => page.LoadSettings (BusinessDomain.AppConfiguration, null));
				Assert.Contains ("StringDecoder.Decode", hidden.ToString ());
			} finally {
				BusinessDomain.AppConfiguration.Addins.Remove (configType);
			}
		}
	}
}
