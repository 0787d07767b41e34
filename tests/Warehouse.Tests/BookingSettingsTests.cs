using System;
using System.IO;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Xunit;
using static Warehouse.Tests.SettingsPagesTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The settings that the booking layout and client screen settings pages keep: their
    /// configuration add-ins, loaded by the program's configuration from the add-in registry.
    /// </summary>
    public class BookingSettingsTests : DatabaseTests
    {
        [Fact]
        public void TheBookingAndClientScreenSettingsStartAtTheirDefaultsAndKeepWhatIsStored ()
        {
            database = PresentationTests.ConnectNewDatabase ("booking-settings");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            var first = new InMemoryConfigurationHolder ();
            var booking = (BookingConfiguration) first.Addins [typeof (BookingConfiguration)];
            object client = Addin (first, "ClientScreenConfig");
            Assert.Equal (string.Empty, booking.BookingPlanLayoutProfile);
            Assert.Equal (BookingSheetViewType.LocationAndLocationType, booking.BookingSheetViewType);
            Assert.Equal ("None", Get (client, "DisplayPosition").ToString ());

            booking.BookingPlanLayoutProfile = "Terrace";
            booking.LocationsMovementSnap = 25;
            client.GetType ().GetProperty ("CustomWelcomeMessage").SetValue (client, "Welcome");
            client.GetType ().GetProperty ("DisplayPosition").SetValue (client, Enum.Parse (Get (client, "DisplayPosition").GetType (), "SpecifiedMonitor"));

            var second = new InMemoryConfigurationHolder ();
            booking = (BookingConfiguration) second.Addins [typeof (BookingConfiguration)];
            client = Addin (second, "ClientScreenConfig");
            Assert.Equal ("Terrace", booking.BookingPlanLayoutProfile);
            Assert.Equal (25, booking.LocationsMovementSnap);
            Assert.Equal ("Welcome", Get (client, "CustomWelcomeMessage"));
            Assert.Equal ("SpecifiedMonitor", Get (client, "DisplayPosition").ToString ());
        }
    }
}
