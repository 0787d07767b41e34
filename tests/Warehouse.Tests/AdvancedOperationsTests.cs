using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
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
		public void TheLicenceConsumerIsReadAtItsPathAndGrantsNothingUnlicensed ()
		{
			ILicenseConsumer consumer = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "LicenseStatusConsumer");
			consumer.Reinit ();

			Assert.Equal (LicenseConsumerStatus.Invalid, consumer.Status);
			Assert.Equal (LicenseConsumerStatus.Invalid, consumer.GetType ().GetMethod ("GetSecondaryStatus").Invoke (consumer, null));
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
