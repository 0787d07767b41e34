using System;
using System.Linq;
using System.Reflection;
using Warehouse.AdvancedOperations.Business.Operations;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The data workflow extenders at /Warehouse/Business/Extend (the Hub's location guard) as the
    /// business domain asks them, and the hooks they rest on: a new location's event and a pending
    /// operation's wait for its number.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class DataWorkflowExtenderTests : UnlicensedTests
    {
        [Fact]
        public void TheHubsLocationGuardIsReadFromTheExtendPathAndStopsAtItsHiddenReplicaNameWithoutStoppingTheLocationCheck ()
        {
            database = PresentationTests.ConnectNewDatabase ("workflow-extenders");
            Assert.Contains (AddinManager.GetExtensionObjects<IDataWorkflowExtenderAddin> ("/Warehouse/Business/Extend", false),
                e => e.GetType ().Name == "MessageProgressExtender" && e.GetType ().BaseType.Name == "SyncLocationGuard");
            // the guard's binding reads whether the database is a replica by a hidden name: it is logged and left out
            Assert.Empty (BusinessDomain.DataWorkflowExtenders);

            var sale = new Sale { LocationId = Location.DefaultId };
            Assert.True (BusinessDomain.CanUseLocationInOperation (sale, Location.DefaultId, out string error, out string warning));
            Assert.False (BusinessDomain.CanUseLocationInOperation (sale, 999, out error, out warning));
            Assert.NotNull (error);
            Assert.Empty (BusinessDomain.GetAllLocationsWithOperationsAccess ());
        }

        [Fact]
        public void ALocationSavedTheFirstTimeIsAnnouncedToTheExtendersOnce ()
        {
            database = PresentationTests.ConnectNewDatabase ("workflow-location-added");
            var added = new System.Collections.Generic.List<long> ();
            BusinessDomain.DataAccessProvider.LocationAdded += (sender, e) => added.Add (e.LocationId);

            Location shop = new Location { Name = "Shop" }.CommitChanges ();
            shop.Name = "Shop 2";
            shop.CommitChanges ();

            Assert.Equal (new [] { shop.Id }, added);
        }

        [Fact]
        public void APendingOperationTakesTheNumberItsLinesWereSavedUnderAndThePagesWaitEndsAtOnceWithNoExtender ()
        {
            database = PresentationTests.ConnectNewDatabase ("workflow-pending");
            long tea = new Item { Name = "Tea" }.CommitChanges ().Id;
            var sale = new Sale { LocationId = Location.DefaultId };
            sale.Details.Add (new SaleDetail { ItemId = tea, ItemName = "Tea", Quantity = 1, PriceOut = 3 });
            sale.Commit ();
            long saved = sale.Id;

            sale.Id = -1;
            Assert.Equal (SaveState.New, ((Operation) sale).State);
            Assert.True (sale.RefreshIDByDetail ());
            Assert.Equal (saved, sale.Id);
            Assert.Equal (SaveState.Saved, ((Operation) sale).State);
            Assert.False (new Sale ().RefreshIDByDetail ());

            Assert.True (BusinessDomain.WaitForPendingOperationToComplete (sale, 5000));
        }

        // the guard on a replica: a booking may be edited when each of its stays is at a location
        // this replica manages or whose manager is unknown (the rule for other operations takes only
        // the former)
        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void TheGuardLetsABookingBeEditedWhenAllItsStaysAreAtLocalOrUnknownLocations (string kind) => BusinessServicesTests.Run (kind, provider => {
            BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
            var (rooms, _, profile, _) = BookingSheetTests.Hotel ();
            var assembly = typeof (BusinessDomain).Assembly;
            var adapter = (Warehouse.Sync.Common.IClientManagingAdapter) Activator.CreateInstance (assembly.GetType (
                provider is Warehouse.Data.SQLite.DataProvider ? "SqliteDatabaseUpdater" : "MySqlDataProviderHost"), provider);
            provider.ExecuteNonQuery ("INSERT INTO Report_Dates (ReplicaID) VALUES (NULL)");
            Guid replica = Guid.NewGuid ();
            adapter.SetReplicaId (replica);
            // who manages each location, as the adapter's read (given SQL of another schema's
            // table) would fill it: the first room this replica, the second no one known, the rest
            // another replica
            var management = Location.GetAll ().ToDictionary (l => l.Id, l => l.Id == rooms [0].Id ? replica.ToString () : l.Id == rooms [1].Id ? string.Empty : Guid.NewGuid ().ToString ());
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof (Warehouse.Sync.Common.DatabaseAdapterBase).GetField ("_locationsManagement", flags).SetValue (adapter, management);
            typeof (Warehouse.Sync.Common.DatabaseAdapterBase).GetField ("_locationsManagementExpiration", flags).SetValue (adapter, DateTime.Now);
            // the guard as its binding makes it past the hidden name it reads
            object guard = Activator.CreateInstance (assembly.GetType ("MessageProgressExtender"), true);
            assembly.GetType ("SyncLocationGuard").GetField ("_clientManagingAdapter", flags).SetValue (guard, adapter);

            DateTime arrival = BusinessDomain.Now.Date.AddDays (1);
            MethodInfo canEdit = guard.GetType ().GetMethod ("CanEditOperation");
            bool CanEdit (Location room) => (bool) canEdit.Invoke (guard, new object [] { Booking.GetById (BookingSheetTests.SavedBooking (profile, room, arrival).Id), null, null });
            Assert.Equal (new [] { true, true, false }, rooms.Select (CanEdit));
        });
    }
}
