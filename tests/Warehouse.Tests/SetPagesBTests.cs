using System;
using System.IO;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The settings that the booking layout and client screen settings pages keep: their
    /// configuration add-ins, loaded by the program's configuration from the add-in registry.
    /// </summary>
    public class SetPagesBTests : IDisposable
    {
        string database;

        public void Dispose ()
        {
            if (database == null)
                return;
            BusinessDomain.Deinitialize ();
            File.Delete (database);
        }

        static object Setting (object addin, string name) => addin.GetType ().GetProperty (name).GetValue (addin);

        [Fact]
        public void TheBookingAndClientScreenSettingsStartAtTheirDefaultsAndKeepWhatIsStored ()
        {
            database = PresentationTests.ConnectNewDatabase ("setpagesB");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "joins-addins"));
            var first = new InMemoryConfigurationHolder ();
            var booking = (BookingConfiguration) first.Addins [typeof (BookingConfiguration)];
            object client = first.Addins.Values.Single (addin => addin.GetType ().Name == "ClientScreenConfig");
            Assert.Equal (string.Empty, booking.BookingPlanLayoutProfile);
            Assert.Equal (BookingSheetViewType.LocationAndLocationType, booking.BookingSheetViewType);
            Assert.Equal ("None", Setting (client, "DisplayPosition").ToString ());

            booking.BookingPlanLayoutProfile = "Terrace";
            booking.LocationsMovementSnap = 25;
            client.GetType ().GetProperty ("CustomWelcomeMessage").SetValue (client, "Welcome");
            client.GetType ().GetProperty ("DisplayPosition").SetValue (client, Enum.Parse (Setting (client, "DisplayPosition").GetType (), "SpecifiedMonitor"));

            var second = new InMemoryConfigurationHolder ();
            booking = (BookingConfiguration) second.Addins [typeof (BookingConfiguration)];
            client = second.Addins.Values.Single (addin => addin.GetType ().Name == "ClientScreenConfig");
            Assert.Equal ("Terrace", booking.BookingPlanLayoutProfile);
            Assert.Equal (25, booking.LocationsMovementSnap);
            Assert.Equal ("Welcome", Setting (client, "CustomWelcomeMessage"));
            Assert.Equal ("SpecifiedMonitor", Setting (client, "DisplayPosition").ToString ());
        }
    }
}
