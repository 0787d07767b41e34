using System;
using System.Linq;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.TouchScreen;
using Warehouse.TouchScreen.Dialogs;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The touch-screen part (020) as the add-in host and the program make it: its settings, its
    /// licence consumer, its item modifiers and layout entities; then the rules they rest on.
    /// </summary>
    public class TouchScreenTests : UnlicensedTests
    {
        static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

        [Fact]
        public void TheTouchScreenSettingsStopAtTheirHiddenNamesAndTheConfigurationGoesOn ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-settings");
            var config = new InMemoryConfigurationHolder ();
            // the touch-screen settings name their stored keys by hidden strings in their setters
            Assert.DoesNotContain (warehouse.GetType ("TouchScreenConfig"), config.Addins.Keys);
            Assert.Contains (warehouse.GetType ("KitchenDisplayConfig"), config.Addins.Keys);
        }

        [Fact]
        public void TheRestaurantOrderIsAmongTheLicenceConsumersAndNotLicensedWithoutALicence ()
        {
            ILicenseConsumer consumer = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "ApplicationLicenseConsumer");
            consumer.Reinit ();
            Assert.Equal ("RestaurantOrder", consumer.Name);
            Assert.Equal (LicenseConsumerStatus.Invalid, consumer.Status);
        }

        [Fact]
        public void ItemModifiersStartAtTheDefaultsAndKeepWhatIsAddedInTheDatabase ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-modifiers");
            ItemModifier.Flush ();
            Assert.Equal (21, ItemModifier.GetAll ().Count ());
            Assert.Equal (4, ItemModifier.GetByName ("Add onion").Id);

            new ItemModifier { Name = "No salt" }.CommitChanges ();
            ItemModifier.Flush ();
            ItemModifier added = ItemModifier.GetByName ("No salt");
            Assert.Equal (22, added.Id);
            Assert.Equal (22, CustomConfig.Get ("ItemModifiers").Count);

            ItemModifier.Delete (added.Id);
            ItemModifier.Flush ();
            Assert.Null (ItemModifier.GetByName ("No salt"));
        }

        // a modifier added just before the program changes its database is written, a moment later, to the database it was added in and not to the next one
        [Fact]
        public void AModifierAddedJustBeforeTheDatabaseChangesIsKeptInItsOwnDatabase ()
        {
            string first = PresentationTests.ConnectNewDatabase ("touch-modifiers-first");
            try {
                ItemModifier.Flush ();
                new ItemModifier { Name = "No salt" }.CommitChanges ();
                database = PresentationTests.ConnectNewDatabase ("touch-modifiers-next");
                System.Threading.Thread.Sleep (1500);
                Assert.Empty (CustomConfig.Get ("ItemModifiers"));
                using (DataProvider provider = DataProvider.CreateProvider (typeof (Data.SQLite.DataProvider).FullName, null, string.Empty, 0, string.Empty, string.Empty)) {
                    provider.Database = first;
                    Assert.Equal (22, provider.ExecuteScalar<int> ("SELECT COUNT(*) FROM customconfig WHERE Category = @category", new DbParam ("category", "ItemModifiers")));
                }
            } finally {
                ItemModifier.Flush ();
                System.IO.File.Delete (first);
            }
        }

        [Fact]
        public void TheLayoutEntitiesStopAtTheirHiddenStorageName ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-layout");
            Assert.ThrowsAny<Exception> (() => Entity.Get ().ToList ());
        }

        [Fact]
        public void ALocationIsAllowedWhenItExistsAndTheUserIsNotLockedToAnother ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-location");
            User user = User.Cache.GetById (1) ?? new User { Id = 1 };
            BusinessDomain.LoggedInUser = user;
            var sale = new Sale ();
            Assert.True (Entity.IsLocationAllowed (sale, 1, out string error, out _));
            Assert.Null (error);
            Assert.False (Entity.IsLocationAllowed (sale, 99, out error, out _));
            Assert.Equal ("The location does not exist.", error);
        }

        [Fact]
        public void AnOperationProducesWhatItLacksFromTheItemsRecipe ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-production");
            var pizza = new Item { Name = "Pizza" }.CommitChanges ();
            var dough = new Item { Name = "Dough", Cost = 2 }.CommitChanges ();
            // the recipe: 2 dough make 1 pizza
            foreach (var (type, item, quantity) in new [] { (ComplexRecipe.MaterialType, dough.Id, 2.0), (ComplexRecipe.ProductType, pizza.Id, 1.0) })
                BusinessDomain.DataAccessProvider.ExecuteNonQuery ("INSERT INTO operations (OperType, Acct, GoodID, ObjectID, Qtty, Sign, Date) VALUES (@type, 5, @item, 1, @quantity, 0, @date)",
                    new DbParam ("type", type), new DbParam ("item", item), new DbParam ("quantity", quantity), new DbParam ("date", DateTime.Today));

            var sale = new Sale { LocationId = 1 };
            sale.AddNewDetail ().ItemEvaluate (pizza);
            sale.Details [0].Quantity = 3;
            Operation produced = null;
            sale.AutomaticProduction (new AutoProductionContext (1) { BeforeProductionCommit = p => produced = p });

            var production = Assert.IsType<ComplexProduction> (produced);
            Assert.Equal (3, production.DetailsProd.Single ().Quantity);
            Assert.Equal (6, production.DetailsMat.Single ().Quantity);
            Assert.Equal (3, Item.GetAvailability (pizza.Id, 1));
            Assert.Equal (-6, Item.GetAvailability (dough.Id, 1));
            Assert.Equal (4, production.DetailsProd.Single ().PriceIn);

            // with the stock there, nothing more is produced
            produced = null;
            sale.AutomaticProduction (new AutoProductionContext (1) { BeforeProductionCommit = p => produced = p });
            Assert.Null (produced);
        }

        [Fact]
        public void AKioskProfileWantsItsAdministratorsTagToMarkAUserWithACard ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-kiosk-administrators");
            Type type = warehouse.GetType ("KioskSettings");
            object settings = Activator.CreateInstance (type, true);
            Func<string []> errors = () => ((System.Collections.Generic.List<string>) type.GetMethod ("GetValidationErrors").Invoke (settings, null)).ToArray ();
            Assert.Contains ("[Kiosk AdministratorUsersTag]", errors ());

            DataProvider provider = BusinessDomain.DataAccessProvider;
            provider.ExecuteNonQuery ("INSERT INTO userstags (Name) VALUES (@name)", new DbParam ("name", "Administrators"));
            long tag = provider.ExecuteScalar<long> ("SELECT MAX(ID) FROM userstags");
            type.GetProperty ("AdministratorUsersTagId").SetValue (settings, (long?) tag);
            Assert.DoesNotContain ("[Kiosk AdministratorUsersTag]", errors ());
            Assert.Contains ("[Kiosk AdministratorUsersTagAllWithoutCard]", errors ());

            var administrator = new User { Name = "Kiosk administrator", CardNo = "4711" }.CommitChanges ();
            provider.ExecuteNonQuery ("INSERT INTO userstags_users (UserID, TagID) VALUES (@user, @tag)", new DbParam ("user", administrator.Id), new DbParam ("tag", tag));
            Assert.DoesNotContain ("[Kiosk AdministratorUsersTagAllWithoutCard]", errors ());
        }

        [Fact]
        public void ThePriceCheckerShowsAScannedItemsPriceAndItsPromotionAndStopsWithoutItsHiddenSettings ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-price-checker");
            Gtk.Application.Init ();
            var milk = new Item { Name = "Milk", BarCode = "4800001", MUnit = "l", RetailPrice = 3 }.CommitChanges ();
            var promotion = new Promotion { Start = BusinessDomain.Today.AddDays (-1), End = BusinessDomain.Today.AddDays (1) };
            promotion.Details.Add (new PromotionDetail { ItemId = milk.Id, Quantity = 1, PriceOut = 2.5 });
            promotion.Commit ();

            // the touch-screen settings stop at their hidden names, so the dialog has none to read
            var provider = new ConfigurationProvider ();
            BusinessDomain.AppConfiguration = provider;
            var addins = provider.Addins;
            Assert.ThrowsAny<Exception> (() => new PriceChecker ().Run ());

            Type configType = warehouse.GetType ("TouchScreenConfig");
            addins [configType] = (IConfigurationAddin) Activator.CreateInstance (configType, true);
            string [] seen = null;
            EventHandler onShown = (sender, args) => GLib.Idle.Add (() => {
                var scanned = (EventHandler<Warehouse.Business.Devices.IdentificationReadArgs>) typeof (PresentationDomain)
                    .GetField ("BarcodeRead", BindingFlags.NonPublic | BindingFlags.Static).GetValue (null);
                scanned (null, new Warehouse.Business.Devices.IdentificationReadArgs ("4800001"));
                Gtk.Dialog dialog = ((DialogBase) sender).DialogControl;
                seen = new [] { "lblItemName", "lblPrice", "lblPromoPrice" }.Select (name => ChooseEditTests.Find<Gtk.Label> (dialog, name))
                    .Select (label => label.Visible ? label.Text : null).ToArray ();
                ChooseEditTests.Find<Gtk.Button> (dialog, "btnClose").Click ();
                return false;
            });
            DialogBase.DialogShown += onShown;
            try {
                using (var checker = new PriceChecker ())
                    Assert.Equal (Gtk.ResponseType.Close, checker.Run ());
            } finally {
                DialogBase.DialogShown -= onShown;
                addins.Remove (configType);
            }
            Assert.Equal (new [] { "Milk", Currency.ToString (3) + "/l", Currency.ToString (2.5) + "/l" }, seen);
        }

        [Fact]
        public void AnOrdersComboLinesComeBackWithTheirComboAndAChangeSavedElsewhereIsSeen ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-combo");
            var menu = new Item { Name = "Menu", RetailPrice = 10, Type = ItemType.Combo }.CommitChanges ();
            var soup = new Item { Name = "Soup", RetailPrice = 4 }.CommitChanges ();
            var order = new RestaurantOrder ();
            RestaurantOrderDetail head = order.AddNewDetail ();
            head.ItemEvaluate (menu);
            head.Quantity = 1;
            head.ComboId = 1;
            RestaurantOrderDetail part = order.AddNewDetail ();
            part.ItemEvaluate (soup);
            part.Quantity = 1;
            (part.ComboId, part.ComboSetId) = (1, 7);
            order.Commit ();

            RestaurantOrder loaded = RestaurantOrder.GetById (order.Id);
            Assert.Equal (new [] { (1L, 0L, 1.0), (1L, 7L, 1.0) }, loaded.Details.Select (d => (d.ComboId, d.ComboSetId, d.QuantityDB)));
            bool committed = false;
            Assert.False (loaded.CheckForSavedModification (() => committed = true, true));
            Assert.True (committed);

            order.Details [1].Quantity = 2;
            order.Commit ();
            committed = false;
            Assert.True (loaded.CheckForSavedModification (() => committed = true));
            Assert.False (committed);
        }

        [Fact]
        public void ADiscountIsSharedOutByTheLinesTotalsAndWhatCannotBeSharedIsLeft ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-discount");
            var order = new RestaurantOrder ();
            foreach (double price in new [] { 60.0, 40.0 }) {
                RestaurantOrderDetail line = order.AddNewDetail ();
                line.ItemEvaluate (new Item { Name = "Dish " + price, RetailPrice = price }.CommitChanges ());
                line.Quantity = 1;
            }
            double discount = 10;
            double [] percents = order.CalculateDistributedDiscount (ref discount);
            Assert.Equal (new [] { 10.0, 10.0 }, percents);
            Assert.Equal (0, discount);
            order.ApplyDistributedDiscount (percents);
            Assert.Equal (90, order.Total, 2);

            discount = 150;
            Assert.Equal (new [] { 100.0, 100.0 }, order.CalculateDistributedDiscount (ref discount));
            Assert.Equal (50, discount, 2);
        }

        [Fact]
        public void AReservationIsKeptWithOrWithoutAPreOrderAndFoundByItsTableAndArrival ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-reservation");
            DateTime arrival = DateTime.Today.AddHours (20);
            var empty = new Reservation { LocationId = 1, PartnerId = 1, UserId = 1, Date = DateTime.Today, Arrival = arrival, Persons = 4 };
            empty.Commit ();
            var preOrder = new Reservation { LocationId = 2, PartnerId = 1, UserId = 1, Date = DateTime.Today, Arrival = arrival.AddHours (1) };
            RestaurantOrderDetail line = preOrder.AddNewDetail ();
            line.ItemEvaluate (new Item { Name = "Cake", RetailPrice = 3 }.CommitChanges ());
            line.Quantity = 2;
            preOrder.Commit ();

            Reservation found = Assert.Single (Reservation.GetAll (1, startArrivalTime: arrival.AddHours (-1), endArrivalTime: arrival.AddHours (1)));
            Assert.Equal ((empty.Id, arrival, 4), (found.Id, found.Arrival, found.Persons));
            Assert.Empty (found.Details);
            Assert.Equal (2, Assert.Single (Reservation.GetById (preOrder.Id).Details).Quantity);
            Assert.Empty (Reservation.GetAll (2, endArrivalTime: arrival));
            Assert.Empty (RestaurantOrder.Get (1));
        }

        [Fact]
        public void AUsersTouchScreenSettingsAreKeptWithTheUser ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-user");
            var user = new User { Name = "Waiter", LockedPartnerId = 3, DefaultPartnerId = 2, DefaultLocationId = 1, MaxAllowedDiscount = 5, AllowZeroPrices = false }.CommitChanges ();
            User read = User.GetById (user.Id);
            Assert.Equal ((3L, 2L, 1L, 5.0, false), (read.LockedPartnerId, read.DefaultPartnerId, read.DefaultLocationId, read.MaxAllowedDiscount, read.AllowZeroPrices));
        }

        [Fact]
        public void AnOrderRequestWaitsAtItsTableUntilItIsAnnulled ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-request");
            var request = new RestaurantOrderRequest { LocationId = 1 };
            RestaurantOrderRequestDetail line = request.AddNewDetail ();
            line.ItemEvaluate (new Item { Name = "Tea", RetailPrice = 2 }.CommitChanges ());
            line.Quantity = 2;
            request.Commit ();

            RestaurantOrderRequest waiting = Assert.Single (RestaurantOrderRequest.Get (1, null, null, null));
            Assert.Equal (2, Assert.Single (waiting.Details).Quantity);
            Assert.Empty (RestaurantOrderRequest.Get (2, null, null, null));
            waiting.Annul ();
            Assert.Empty (RestaurantOrderRequest.Get (null, null, null, null));
        }

        [Fact]
        public void AnOrderLineIsShortWhenTheStockIsLessThanTheOrdersLinesOfItsItem ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-stock");
            var wine = new Item { Name = "Wine", RetailPrice = 5 }.CommitChanges ();
            var purchase = new Purchase { LocationId = Location.DefaultId };
            purchase.AddNewDetail ().ItemEvaluate (wine);
            purchase.Details [0].Quantity = 3;
            purchase.Commit ();

            var order = new RestaurantOrder { LocationId = Location.DefaultId };
            foreach (double quantity in new [] { 2.0, 1.0 }) {
                RestaurantOrderDetail line = order.AddNewDetail ();
                line.ItemEvaluate (wine);
                line.Quantity = quantity;
            }
            order.CheckForInsufficiency (Location.DefaultId);
            Assert.All (order.Details, d => Assert.False (d.InsufficientAvailability));

            order.Details [1].Quantity = 2;
            order.CheckForInsufficiency (Location.DefaultId);
            Assert.All (order.Details, d => Assert.True (d.InsufficientAvailability));
            Assert.True (wine.IsManualProductionOnly);
            Assert.False (order.Details [0].CheckAutoProduceItemAllowed ());
        }

        [Fact]
        public void EachIncrementOfAnItemGoesOnALineOfItsOwnButACombosLinesStay ()
        {
            database = PresentationTests.ConnectNewDatabase ("touch-split");
            var beer = new Item { Name = "Beer", RetailPrice = 3 }.CommitChanges ();
            Assert.Equal (1, Item.GetById (beer.Id).QuantityIncrement);
            var order = new RestaurantOrder ();
            foreach (long combo in new [] { 0L, 1L }) {
                RestaurantOrderDetail line = order.AddNewDetail ();
                line.ItemEvaluate (beer);
                line.Quantity = 3;
                line.ComboId = combo;
            }
            order.SplitQuantityIncrements ();
            Assert.Equal (new [] { (0L, 1.0), (0L, 1.0), (0L, 1.0), (1L, 3.0) }, order.Details.Select (d => (d.ComboId, d.Quantity)));
        }

        [Fact]
        public void TheTouchNumberDialogTakesAFractionAndRefusesANegative ()
        {
            using (var dialog = new ChooseNumber (null, false, true, null, "-1")) {
                var responses = new System.Collections.Generic.List<Gtk.ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                ChooseEditTests.AnswerNext (d => {
                    Gtk.Entry number = ChooseEditTests.Find<Gtk.Entry> (d, "txtNumber");
                    ChooseEditTests.Find<Gtk.Button> (d, "btnOK").Click ();
                    number.Text = (2.5).ToString (System.Globalization.CultureInfo.CurrentCulture);
                    ChooseEditTests.Find<Gtk.Button> (d, "btnOK").Click ();
                });
                Assert.Equal (Gtk.ResponseType.Ok, dialog.Run ());
                Assert.Single (responses);
                Assert.Equal (2.5, dialog.GetNumber ());
            }
        }
    }
}
