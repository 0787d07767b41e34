using System.Collections;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The advanced operations add-in (025) as the program joins it: its licence consumer and key
	/// shortcuts, read at their paths; unlicensed, with no licence file.
	/// </summary>
	public class AdvancedOperationsTests : UnlicensedTests
	{
		static AdvancedOperationsTests ()
		{
			Application.Init ();
		}

		[Fact]
		public void TheLicenceConsumersAreReadAtTheirPathAndGrantNothingUnlicensed ()
		{
			ILicenseConsumer consumer = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "LicenseStatusConsumer");
			ILicenseConsumer product = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "ProductLicenseConsumer");
			consumer.Reinit ();
			product.Reinit ();

			Assert.Equal (LicenseConsumerStatus.Invalid, consumer.Status);
			Assert.Equal (LicenseConsumerStatus.Invalid, consumer.GetType ().GetMethod ("GetSecondaryStatus").Invoke (consumer, null));
			Assert.Equal (LicenseConsumerStatus.Invalid, product.Status);
			// The access control settings ask the same consumer.
			Assert.Same (product, typeof (BusinessDomain).Assembly.GetType ("AccessControlConfiguration").GetProperty ("Consumer").GetValue (null));
		}

		static object HotelLinkSettings () =>
			new InMemoryConfigurationHolder ().Addins [typeof (BusinessDomain).Assembly.GetType ("HotelLinkConfiguration")];

		static IDictionary VatGroupMap (object settings) => (IDictionary) settings.GetType ().GetMethod ("BuildVatGroupMap").Invoke (settings, null);

		[Fact]
		public void TheHotelLinkSettingsMapTheHotelsTaxTagsToTheVatGroupsByCodeAndAreStored ()
		{
			database = PresentationTests.ConnectNewDatabase ("advancedoperations-hotellink");
			VATGroup.Cache.Clear ();
			foreach (string code in new [] { "A", "B", "C" })
				new VATGroup { Code = code, Name = code }.CommitChanges ();

			// By default the tags 1 to 4 stand for the groups A to D; no group has the code D.
			IDictionary map = VatGroupMap (HotelLinkSettings ());
			Assert.Equal (new [] { "A", "B", "C" }, new [] { "1", "2", "3" }.Select (tag => ((VATGroup) map [tag]).Code));
			Assert.False (map.Contains ("4"));

			object settings = HotelLinkSettings ();
			settings.GetType ().GetProperty ("VATGroupAMapping").SetValue (settings, "x, 4");
			settings.GetType ().GetProperty ("VATGroupCMapping").SetValue (settings, "x");

			// A tag under several groups keeps the later one.
			map = VatGroupMap (HotelLinkSettings ());
			Assert.Equal ("C", ((VATGroup) map ["x"]).Code);
			Assert.Equal ("A", ((VATGroup) map ["4"]).Code);
			Assert.False (map.Contains ("1"));
		}

		[Fact]
		public void TheAddinsShortcutsEnterTheAcceleratorMapWithTheirDefaultKeys ()
		{
			KeyShortcuts.LoadCustomShortcuts ();

			var entries = new System.Collections.Generic.Dictionary<string, (uint, Gdk.ModifierType)> ();
			AccelMap.ForeachUnfiltered (System.IntPtr.Zero, (data, path, key, mods, changed) => entries [path] = (key, mods));
			Assert.Equal (((uint) Gdk.Key.F6, KeyShortcuts.AltModifier), entries ["<Warehouse>/MainWindow/CustomizeToolbar"]);
			// A path that starts with a slash is entered without it.
			Assert.Equal (((uint) Gdk.Key.F7, Gdk.ModifierType.ShiftMask | KeyShortcuts.ControlModifier), entries ["<Warehouse>/Operation/Service"]);
		}
	}
}
