using System;
using System.Linq;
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
    }
}
