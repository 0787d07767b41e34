using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Reporting;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Xunit;

/// <summary>
/// The advanced operations' business part (015) as the program joins it: its data access extender
/// chosen by the running provider, its reports run through it, its settings add-ins, the booking
/// profile's location types, the base currency switch, and the SQL pieces the extender builds from, on SQLite and MariaDB.
/// </summary>
[Collection("ModulesDatabase")]
public class AdvancedOperationsBusinessTests
{
    // each test connects a new database of the kind (and drops it) as the other module tests do
    private static void Run(string kind, Action<DataProvider> test) => BusinessServicesTests.Run(kind, test);

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheExtenderIsChosenByTheRunningProviderAndFollowsIt(string kind) => Run(kind, provider => {
        Configuration.DataAccessExtenderType = null;
        var extender = Configuration.DataProviderExtender;
        Assert.Equal(kind == "SQLite" ? "PostDeleteDatabaseOptimizer" : "DatabaseOptimizer2", extender.GetType().Name);
        Assert.Same(provider, extender.Provider);
        Assert.Same(extender, Configuration.DataProviderExtender);
        // the SQL Server extender is chosen for that provider (no server is reached)
        BusinessDomain.DataAccessProvider = new Warehouse.Data.MSSQL.DataProvider(null, "127.0.0.1", 0, "sa", string.Empty);
        Assert.Equal("DatabaseOptimizer", Configuration.CreateDataAccessExtender().GetType().Name);
        BusinessDomain.DataAccessProvider = provider;
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AReportRunsThroughTheExtenderAndStopsAtItsHiddenStatement(string kind) => Run(kind, provider => {
        Configuration.DataAccessExtenderType = null;
        var report = new ReportOffers();
        Assert.Contains(report.Filters, f => f.FilteredFields.Contains(DataField.PartnerName));
        Exception error = Record.Exception(() => report.ExecuteReport(report.GetDataQuery()));
        Assert.NotNull(error);
        Assert.Contains("ResourceStrings", error.StackTrace);
        Assert.Contains("ReportOffers", error.StackTrace);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheNotesConsignmentsAndBookingsReportsStopAtTheirHiddenNamesAndTheirChoiceFiltersLetAllThroughUntilAValueIsChosen(string kind) => Run(kind, provider => {
        foreach (Func<Warehouse.Business.Reporting.ReportQueryBase> make in new Func<Warehouse.Business.Reporting.ReportQueryBase>[] { () => new ReportCreditNotes(), () => new ReportDebitNotes(),
            () => new ReportConsignments(), () => new ReportConsignmentsFlow(), () => new ReportConsigneesDebt(), () => new ReportCrmActivities(), () => new ReportBookings(),
            () => new ReportBookingOccupancy(), () => new ReportBookingOccupancyPerMonth() })
            Assert.Contains("ResourceStrings", Record.Exception(() => make()).StackTrace);

        // the notes' payment type filter as they make it: "all" first, no condition until a type is chosen
        PaymentType card = new PaymentType { Name = "Card" }.CommitChanges();
        var byType = new Warehouse.Business.Reporting.FilterChoose<long>(false, true, PaymentType.GetAllFilters(), DataFilterLabel.PaymentMethodPayment, DataField.DocumentPaymentType) { InvalidValue = -1 };
        Assert.Equal((-1L, false), (byType.Value, byType.GetDataFilter().IsValid));
        byType.Value = card.Id;
        Assert.Equal((true, (object) card.Id), (byType.GetDataFilter().IsValid, byType.GetDataFilter().Values[0]));
        Assert.Contains("Card", byType.GetExplanation());
        // the bookings report's states of a stay, after "all"
        Assert.Equal(-1, Translator.GetAllBookingStatusFilters(true)[0].Key);
        Assert.Contains(Translator.GetAllBookingStatusFilters(false), c => c.Key == (int) BookingStatus.CheckedIn);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheSqlPiecesOfTheExtenderRunOnTheirDatabase(string kind) => Run(kind, provider => {
        long IsNumeric(string text) => provider.ExecuteScalar<long>("SELECT CASE WHEN " + provider.GetIsNumericStatement(text) + " THEN 1 ELSE 0 END");
        Assert.Equal(1, IsNumeric("'123'"));
        Assert.Equal(0, IsNumeric("'12a'"));
        Assert.Equal(0, IsNumeric("''"));
        Assert.Equal(42, provider.ExecuteScalar<long>("SELECT " + provider.GetCastAsLongStatement("'42'")));
        Assert.Equal("ab", provider.ExecuteScalar<string>("SELECT " + provider.GetConcatStatement("'a'", "'b'")));
        Assert.Equal(4, provider.ExecuteScalar<long>("SELECT " + provider.GetDaysDiff("'2024-03-05 10:00:00'", "'2024-03-01 23:00:00'")));
        Assert.Equal(new DateTime(2024, 3, 4), Convert.ToDateTime(provider.ExecuteScalar(
            "SELECT " + provider.GetDateFromDateTime(provider.GetAddMinutes("'2024-03-05 00:00:00'", -1)))));
        Assert.Equal(new DateTime(2024, 3, 1), Convert.ToDateTime(provider.ExecuteScalar("SELECT " + provider.GetDateWithYearAndMonthOnly("'2024-03-17'"))));

        string days = provider.GetDaysEnumerationTable("Day", new DateTime(2024, 2, 28), new DateTime(2024, 3, 1));
        Assert.Equal("2024-02-28,2024-02-29,2024-03-01", provider.ExecuteScalar<string>(
            "SELECT " + provider.GetGroupConcatStatement(provider.GetConcatStatement("Day", "''"), "','") + " FROM " + days + " days"));

        // a report's rows as objects: filtered, sorted and filtered by text as a list
        provider.ExecuteNonQuery("INSERT INTO objects (Name, Code) VALUES ('Hall', 'H'), ('Attic', 'A'), ('Cellar', 'C')");
        LazyListModel<Location> locations = provider.ExecuteDataQuery<Location>(
            new DataQuery(new DataFilter(DataFilterLogic.Include, DataField.LocationName) { Values = new object[] { "l" }, IsValid = true }),
            "SELECT ID AS Id, Name AS LocationName, Name FROM objects");
        IManageableListModel<Location> list = locations;
        list.Sort("Name", SortDirection.Ascending);
        Assert.Equal(new[] { "Cellar", "Hall" }, list.Select(l => l.Name));
        list.FilterProperties.Add("Name");
        list.SetFilter("cel");
        Assert.Equal(new[] { "Cellar" }, list.Select(l => l.Name));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheBookingProfileFindsTheLocationsOfItsTypesAndTheirCapacity(string kind) => Run(kind, provider => {
        var rooms = new LocationsTag { Name = "Rooms", Code = "R" };
        rooms.CommitChanges();
        Location room = new Location { Name = "101" }.CommitChanges();
        Location hall = new Location { Name = "Hall" }.CommitChanges();
        // each new database gives its rows the ids of the last one: the locations' cached properties go
        LocationsProperty.Cache.Remove(room.Id);
        LocationsProperty.Cache.Remove(hall.Id);
        LocationsTag.AttachToLocation(room.Id, rooms.Id, TagConnectionType.Default);
        LocationsTag.AttachToLocation(room.Id, rooms.Id, TagConnectionType.Default);

        var profile = new BookingProfile { Name = "Hotel" };
        profile.LocationTypesSettings = new List<LocationTypeSettings> { new LocationTypeSettings { TagId = rooms.Id, MaxAdults = 2 } };
        profile.CommitChanges();
        Assert.Contains(CustomConfig.Get("md"), c => System.Text.Encoding.UTF8.GetString(c.Data).Contains("Hotel"));

        Assert.Equal(new[] { room.Id }, profile.GetAllLocations().Select(l => l.Id));
        Assert.Equal(new[] { "Rooms" }, profile.GetAllLocationTypes().Select(t => t.Name));
        Assert.Equal(rooms.Id, profile.GetLocationType(room.Id));
        Assert.Equal(0, profile.GetLocationType(hall.Id));
        Assert.Equal(2, profile.GetLocationMaxAdultsCapacity(room.Id, null));
        Assert.Null(profile.GetLocationMaxAdultsCapacity(hall.Id, null));

        // the room's own capacity wins over its type's
        new LocationMaxCapacityProperty { LocationId = room.Id, IntValue = 3 }.CommitChanges();
        Assert.Equal(3, profile.GetLocationMaxAdultsCapacity(room.Id, null));
        Assert.Equal(1L, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM locationstags_locations"));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheBookingSettingsAreStoredAndTheOtherSettingsStopAtTheirHiddenNames(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        var first = (BookingConfiguration) new InMemoryConfigurationHolder().Addins[typeof(BookingConfiguration)];
        Assert.Equal(1, first.BookingProfileId);
        first.BookingProfileId = 5;
        var second = (BookingConfiguration) new InMemoryConfigurationHolder().Addins[typeof(BookingConfiguration)];
        Assert.Equal(5, second.BookingProfileId);
        Assert.Equal("5", provider.GetConfigurationByKey("BookingLayoutProfile"));

        // the part's own settings name what they store by hidden strings: the host leaves them out
        Assert.DoesNotContain(typeof(Configuration), new InMemoryConfigurationHolder().Addins.Keys);
        // so do the FiskalSer mapping's stored keys
        Assert.Contains("ResourceStrings", Record.Exception(() => FiskalSerExportMappingManager.Get()).StackTrace);
        // the CRM activities stay off without the feature word this installation was not given
        Assert.False(CrmActivityTypeManager.EnableCrmActivities);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheCurrencySwitchSwapsTheCurrenciesAndGoesOnFromTheStepItStoppedAt(string kind) => Run(kind, provider => {
        string userFolder = StoragePaths.UserAppDataFolder;
        StoragePaths.UserAppDataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "currency-switch-" + Guid.NewGuid().ToString("N"));
        try {
            Configuration.DataAccessExtenderType = null;
            new Currency { Code = "BGN", Name = "Lev", UnitName = "lev", MinorUnitName = "stotinka" }.CommitChanges();
            new Currency { Code = "EUR", Name = "Euro", UnitName = "euro", MinorUnitName = "cent", ExchangeRate = 2 }.CommitChanges();
            Assert.False(new CurrencySwitcher().IsStepCompleted(CurrencySwitcher.STEP_SWAP_CURRENCIES));

            // the swap is done and kept; the next step's statement names another schema's table, so the switch stops there
            var steps = new List<int>();
            Exception error = Record.Exception(() => new CurrencySwitcher().SwitchCurrencies(new System.Threading.ManualResetEvent(false),
                (step, count) => steps.Add(step), (percent, text) => { }, () => { }));
            Assert.Equal("CS_OperationFailed", error?.Message);
            Assert.Equal(new[] { 1, 2 }, steps);
            Currency primary = Currency.GetById(1), secondary = Currency.GetById(2);
            Assert.Equal(("Euro", "cent", 1.0), (primary.Name, primary.MinorUnitName, primary.ExchangeRate));
            Assert.Equal(("Lev", "stotinka", 0.5), (secondary.Name, secondary.MinorUnitName, secondary.ExchangeRate));

            // a new start goes on after the swap, with the rate it began with
            var resumed = new CurrencySwitcher();
            Assert.True(resumed.IsStepCompleted(CurrencySwitcher.STEP_SWAP_CURRENCIES));
            Assert.False(resumed.IsStepCompleted(CurrencySwitcher.STEP_UPDATE_OTHER_CURRENCIES));
            Assert.Equal(2, LocalConfig.GetDoubleValue(CurrencySwitcher.LC_SECONDARY_RATE, 0));
        } finally {
            StoragePaths.UserAppDataFolder = userFolder;
        }
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheCostRecalculationPricesTheRecipesFromTheirMaterialsAndStopsAtItsHiddenDateQuery(string kind) => Run(kind, provider => {
        Item flour = new Item { Name = "Flour", Cost = 2 }.CommitChanges();
        Item eggs = new Item { Name = "Eggs", Cost = 3 }.CommitChanges();
        Item cake = new Item { Name = "Cake" }.CommitChanges();
        var recipe = new ComplexRecipe();
        recipe.DetailsMat.Add(new ComplexRecipeDetail { ItemId = flour.Id, Quantity = 2 });
        recipe.DetailsMat.Add(new ComplexRecipeDetail { ItemId = eggs.Id, Quantity = 1 });
        recipe.DetailsProd.Add(new ComplexRecipeDetail { ItemId = cake.Id, Quantity = 2 });
        recipe.CommitChanges();

        new CostReCalculator().ReCalculateRecipesOnly();
        Assert.Equal(3.5, ComplexRecipe.GetById(recipe.Id).DetailsProd.Single().PriceIn, 6);
        flour.Cost = 5;
        flour.CommitChanges();
        new CostReCalculator().ReCalculateRecipesOnly();
        Assert.Equal(6.5, ComplexRecipe.GetById(recipe.Id).DetailsProd.Single().PriceIn, 6);
        Assert.Equal(0L, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM operations WHERE Sign <> 0"));

        // under the stock valuations it knows, the whole recalculation first asks for the first operation's date: a hidden statement
        BusinessDomain.AppConfiguration.ItemsManagementType = ItemsManagementType.WriteOffPrice;
        try {
            Assert.Contains("ResourceStrings", Record.Exception(() => new CostReCalculator().ReCalculate()).StackTrace);
        } finally {
            BusinessDomain.AppConfiguration.ItemsManagementType = ItemsManagementType.AveragePrice;
        }
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheCostRecalculationPricesARecipeWhoseMaterialIsMadeByARecipeListedAfterIt(string kind) => Run(kind, provider => {
        Item wheat = new Item { Name = "Wheat", Cost = 1 }.CommitChanges();
        Item flour = new Item { Name = "Flour", Cost = 2 }.CommitChanges();
        Item dough = new Item { Name = "Dough" }.CommitChanges();
        Item bread = new Item { Name = "Bread" }.CommitChanges();
        ComplexRecipe Recipe(Item material, Item product)
        {
            var recipe = new ComplexRecipe();
            recipe.DetailsMat.Add(new ComplexRecipeDetail { ItemId = material.Id, Quantity = 2 });
            recipe.DetailsProd.Add(new ComplexRecipeDetail { ItemId = product.Id, Quantity = 1 });
            recipe.CommitChanges();
            return recipe;
        }
        // the dough's and the bread's recipes come before the flour's, which makes the dough's material
        ComplexRecipe doughRecipe = Recipe(flour, dough);
        Recipe(dough, bread);
        Recipe(wheat, flour);
        flour.Cost = 5;
        flour.CommitChanges();

        new CostReCalculator().ReCalculateRecipesOnly();
        Assert.Equal(10, ComplexRecipe.GetById(doughRecipe.Id).DetailsProd.Single().PriceIn, 6);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheOperationTypesAreSavedWithTheirDetailsAndReadBackByTheirTypeThroughTheRegistry(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Partner partner = new Partner { Name = "Client" }.CommitChanges();
        var operations = new Func<Operation>[] {
            () => SaveWithDetail(new Offer(), partner.Id, 2), () => SaveWithDetail(new ProformaInvoice(), partner.Id, 3),
            () => SaveWithDetail(new SalesOrder(), partner.Id, 4), () => SaveWithDetail(new WarrantyCard(), partner.Id, 1) };
        foreach (Func<Operation> save in operations) {
            Operation saved = save();
            Operation read = Operation.GetById(saved.OperationType, saved.Id);
            Assert.IsType(saved.GetType(), read);
            Assert.Equal((partner.Id, 10.0 * saved.DetailsBase.Single().Quantity), (read.PartnerId, read.Total));
            Assert.Equal(saved.DetailsBase.Single().Quantity, read.DetailsBase.Single().Quantity);
        }
        // the orders, offers and cards move no stock, and their properties are kept under their number
        Assert.Equal(0L, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM operations WHERE Sign <> 0"));
        var offer = Offer.GetById(provider.ExecuteScalar<long>("SELECT Acct FROM operations WHERE OperType = @type", new DbParam("type", OperationType.Offer)));
        offer.LoadAllProperties();
        Assert.Equal("note", offer.Properties.Single(p => p.Key == "Ref").StringValue);
        Assert.Equal(OperationState.Active, offer.State);
        // a second save keeps the number and writes the lines anew
        offer.Details[0].Quantity = 5;
        offer.Commit();
        Assert.Equal(5, Offer.GetById(offer.Id).Details.Single().Quantity);
        Assert.Single(offer.Properties);
        Assert.Equal(offer.Id, Offer.GetAll(new DataQuery()).Single().Id);
        // a user locked to a location lists its offers only
        var elsewhere = new Offer { LocationId = 2 };
        elsewhere.Details.Add(new OfferDetail { ItemId = 1, Quantity = 1 });
        elsewhere.Commit();
        Assert.Equal(2, Offer.GetAll(new DataQuery()).Count());
        BusinessDomain.LoggedUser = new User { Id = 1, LockedLocationId = 2 };
        Assert.Equal(elsewhere.Id, Offer.GetAll(new DataQuery()).Single().Id);
        BusinessDomain.LoggedUser = null;
        Assert.Equal("Client", ProformaInvoice.GetAll(new DataQuery()).Single().PartnerName);

        // a warranty card takes a sold piece's serial number as its line's lot
        var card = new WarrantyCard { PartnerId = partner.Id };
        card.AppendDetail(new SaleDetail { ItemId = 1, Quantity = 1, SerialNumber = "SN-7" }, false);
        card.Commit();
        Assert.Equal("SN-7", ((WarrantyCard) Operation.GetById(OperationType.WarrantyCard, card.Id)).Details.Single().WarrantySerialNumber);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheDocumentsOfTheOperationsFindTheirFormProvidersAndStopAtTheLayoutsTheFirstCommitLacks(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Partner partner = new Partner { Name = "Client", BankAccount = "IBAN1" }.CommitChanges();
        var proforma = (ProformaInvoice) SaveWithDetail(new ProformaInvoice(), partner.Id, 3);
        var document = new Warehouse.AdvancedOperations.Business.Documents.ProformaInvoiceReceipt(proforma);
        Dictionary<string, object> fields = Warehouse.Business.Documents.CustomFormProvider.GetFormFields(document);
        Assert.Equal(("Client", "IBAN1", 30.0), (fields["recipientName"], fields["recipientBankAccount"], fields["total"]));
        Assert.Equal(proforma.GetFormattedOperationNumber(), fields["receiptNumber"]);
        // printed again in a currency worth two of the base one
        document.SetLocalization(2, 2);
        Assert.Equal(15.0, document.ReceiptDetails.Single().Total);

        // a write-off's document shows the purchase prices
        var writeOff = new WriteOff { PartnerId = partner.Id };
        writeOff.Details.Add(new WriteOffDetail { ItemId = 1, Quantity = 2, PriceIn = 1, PriceOut = 3 });
        BusinessDomain.LoggedUser = new User { Id = 1 };
        var writeOffDocument = new Warehouse.AdvancedOperations.Business.Documents.WriteOffReceipt(writeOff);
        Assert.Equal((1.0, 2.0), (writeOffDocument.ReceiptDetails.Single().Price, writeOffDocument.Total));
        // a user who may not see purchase prices values it at the sale prices
        BusinessDomain.LoggedUser = new User { Id = 1, HideItemsPurchasePrice = true };
        Assert.Equal(6.0, writeOff.Total);
        // the protocol of the core's waste shows the purchase prices to who may see them
        var waste = new Waste();
        waste.Details.Add(new Warehouse.Business.Operations.WasteDetail { ItemId = 1, Quantity = 2, PriceIn = 1, PriceOut = 3 });
        BusinessDomain.LoggedUser = new User { Id = 1 };
        var wasteProtocol = new Warehouse.AdvancedOperations.Business.Documents.WasteProtocol(waste);
        Assert.Equal((1.0, 2.0), (wasteProtocol.ProtocolDetails.Single().Price, wasteProtocol.ProtocolDetails.Single().Total));
        BusinessDomain.LoggedUser = null;

        foreach (Warehouse.Business.Documenting.DocumentBase printed in new Warehouse.Business.Documenting.DocumentBase[] { document,
            new Warehouse.AdvancedOperations.Business.Documents.OfferReceipt((Offer) SaveWithDetail(new Offer(), partner.Id, 1)), writeOffDocument, wasteProtocol,
            new Warehouse.AdvancedOperations.Business.Documents.PurchaseOrderReceipt((PurchaseOrder) SaveWithDetail(new PurchaseOrder(), partner.Id, 1)),
            new Warehouse.AdvancedOperations.Business.Documents.PromotionReceipt((Promotion) SaveWithDetail(new Promotion { Start = BusinessDomain.Today }, partner.Id, 1)) }) {
            Exception error = Record.Exception(() => Warehouse.Component.ComponentHelper.GetFormXmlRoot(printed, out var formProvider, useCache: false));
            Assert.IsType<NullReferenceException>(error);
            Assert.Contains(printed.GetType().Name + "FormProvider.GetFormRoot", error.StackTrace);
        }
        // the warranty card's form names its layout by a hidden string
        var card = new WarrantyCard { PartnerId = partner.Id };
        card.Details.Add(new WarrantyCardDetail { ItemId = 1, Quantity = 1, WarrantySerialNumber = "SN-9", Period = "24 months" });
        var cardDocument = new Warehouse.AdvancedOperations.Business.Documents.WarrantyCardDocument(card);
        Assert.Equal(("SN-9", "24 months"), (cardDocument.ReceiptDetails.Cast<Warehouse.AdvancedOperations.Business.Documents.WarrantyCardDocumentDetail>().Single().WarrantySerialNumber,
            cardDocument.ReceiptDetails.Cast<Warehouse.AdvancedOperations.Business.Documents.WarrantyCardDocumentDetail>().Single().WarrantyPeriod));
        Assert.Contains("ResourceStrings", Record.Exception(() => Warehouse.Component.ComponentHelper.GetFormXmlRoot(cardDocument, out _, useCache: false)).StackTrace);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AWriteOffTakesTheStockOutIsRefusedBeyondItAndProducesWhatIsMissingUnderAutomaticProduction(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Item flour = new Item { Name = "Flour", Cost = 2 }.CommitChanges();
        Item bread = new Item { Name = "Bread" }.CommitChanges();
        var purchase = new Purchase();
        purchase.Details.Add(new PurchaseDetail { ItemId = bread.Id, Quantity = 5, PriceIn = 1 });
        purchase.Details.Add(new PurchaseDetail { ItemId = flour.Id, Quantity = 10, PriceIn = 2 });
        purchase.Commit();
        WriteOff WriteOff(double quantity)
        {
            var writeOff = new WriteOff();
            writeOff.Details.Add(new WriteOffDetail { ItemId = bread.Id, ItemName = "Bread", Quantity = quantity, PriceIn = 1 });
            writeOff.Commit();
            return writeOff;
        }

        WriteOff saved = WriteOff(3);
        Assert.Equal(3, ((WriteOff) Operation.GetById(OperationType.WriteOff, saved.Id)).Details.Single().Quantity);
        Assert.Equal(2, Item.GetAvailability(bread.Id, Location.DefaultId));
        // beyond the stock it is refused and nothing of it stays
        var refused = Assert.Throws<InsufficientItemAvailabilityException>(() => WriteOff(4));
        Assert.Equal((bread.Id, "Bread"), (refused.ItemId, refused.ItemName));
        Assert.Equal(2, Item.GetAvailability(bread.Id, Location.DefaultId));

        // with automatic production the missing bread is made from its recipe first
        var recipe = new ComplexRecipe();
        recipe.DetailsMat.Add(new ComplexRecipeDetail { ItemId = flour.Id, Quantity = 1 });
        recipe.DetailsProd.Add(new ComplexRecipeDetail { ItemId = bread.Id, Quantity = 2 });
        recipe.CommitChanges();
        BusinessDomain.AppConfiguration.AutoProduction = true;
        try {
            WriteOff(6);
        } finally {
            BusinessDomain.AppConfiguration.AutoProduction = false;
        }
        Assert.Equal(0, Item.GetAvailability(bread.Id, Location.DefaultId), 6);
        Assert.Equal(8, Item.GetAvailability(flour.Id, Location.DefaultId), 6);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void APurchaseOrderStartsAtTheLastPurchasePriceMovesNoStockAndIsReadBackWithTheRunningPromotion(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Item milk = new Item { Name = "Milk", Cost = 1 }.CommitChanges();
        var purchase = new Purchase();
        purchase.Details.Add(new PurchaseDetail { ItemId = milk.Id, Quantity = 5, PriceIn = 3, Discount = 10 });
        purchase.Commit();

        var order = new PurchaseOrder();
        var line = new PurchaseOrderDetail();
        BusinessDomain.AppConfiguration.UseLastPurchasePriceByDefaultInPurchases = true;
        try {
            Assert.True(line.ItemEvaluate(new ItemEvaluateArgs { Item = milk, LocationId = Location.DefaultId, Operation = order }));
        } finally {
            BusinessDomain.AppConfiguration.UseLastPurchasePriceByDefaultInPurchases = false;
        }
        Assert.Equal((3.0, 10.0, 2.7), (line.OriginalPriceIn, line.Discount, line.PriceIn));
        // without the setting the line starts at the item's cost
        var atCost = new PurchaseOrderDetail();
        atCost.ItemEvaluate(new ItemEvaluateArgs { Item = milk, LocationId = Location.DefaultId });
        Assert.Equal(1.0, atCost.PriceIn);
        Assert.False(new PurchaseOrderDetail().ItemEvaluate(new ItemEvaluateArgs()));

        line.Quantity = 4;
        line.SetPropertyValue("Expiry", new DateTime(2027, 1, 1));
        order.Details.Add(line);
        order.Commit();
        // a line keeps the values given to it over a second save, which writes its row anew
        order.Commit();
        Assert.Equal("2027-01-01T00:00:00.0000000", PurchaseOrder.GetById(order.Id).Details.Single().GetStringPropertyValue("Expiry"));
        Assert.Equal(5, Item.GetAvailability(milk.Id, Location.DefaultId));

        // a promotion running at the location prices the order's line when it is read back
        var promotion = new Promotion { Start = BusinessDomain.Today.AddDays(-1), End = BusinessDomain.Today.AddDays(1) };
        promotion.Details.Add(new PromotionDetail { ItemId = milk.Id, Quantity = 1, PriceOut = 2.5 });
        promotion.Commit();
        var read = (PurchaseOrder) Operation.GetById(OperationType.PurchaseOrder, order.Id);
        Assert.Equal((4.0, 10.8), (read.Details.Single().Quantity, read.Total));
        Assert.Equal((promotion.Id, 2.5), (read.Details.Single().CurrentPromotion.Id, read.Details.Single().PriceOut));
        // an ended promotion prices nothing
        promotion.End = BusinessDomain.Today.AddDays(-1);
        promotion.Commit();
        Assert.Null(PurchaseOrder.GetById(order.Id).Details.Single().CurrentPromotion);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AConsignmentSaleMovesNoStockIsReadBackAsItsKindOfSaleAndStandsForASaleOfItsSoldLines(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        var committed = new List<long>();
        EventHandler<Sale<ConsignmentSaleDetail>> onCommitted = (sender, sale) => committed.Add(sale.Id);
        Sale<ConsignmentSaleDetail>.Committed += onCommitted;
        var consignment = new ConsignmentSale { PartnerId = 1 };
        try {
            consignment.Details.Add(new ConsignmentSaleDetail { ItemId = 1, Quantity = 2, PriceOut = 5 });
            consignment.Details.Add(new ConsignmentSaleDetail { ItemId = 2, Quantity = 0, PriceOut = 7 });
            consignment.Commit();
        } finally {
            Sale<ConsignmentSaleDetail>.Committed -= onCommitted;
        }
        Assert.Equal(new[] { consignment.Id }, committed);
        Assert.Equal(0L, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM operations WHERE Sign <> 0"));
        Assert.IsType<ConsignmentSale>(Sale<ConsignmentSaleDetail>.GetById(consignment.Id));
        Assert.Null(Sale<SaleDetail>.GetById(consignment.Id));
        var read = (ConsignmentSale) Operation.GetById(OperationType.ConsignmentSale, consignment.Id);
        // the sale it stands for has the sold lines only
        Sale sale = read.GetSale();
        Assert.Equal((OperationType.Sale, consignment.Id, 10.0), (sale.OperationType, sale.Id, sale.Total));
        Assert.Equal(1, sale.Details.Single().ItemId);
        var plain = new Sale();
        plain.Details.Add(new SaleDetail { ItemId = 1, Quantity = 1 });
        plain.Commit();
        Assert.IsType<Sale>(Sale<SaleDetail>.GetById(plain.Id));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ReturnsMoveTheStockBackPayInCashThroughTheCashBookAndAreReadBackByTheirType(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Partner partner = new Partner { Name = "Client" }.CommitChanges();
        PaymentType cash = new PaymentType { Name = "Cash", BaseType = BasePaymentType.Cash }.CommitChanges();
        Item tea = new Item { Name = "Tea" }.CommitChanges();
        var purchase = new Purchase();
        purchase.Details.Add(new PurchaseDetail { ItemId = tea.Id, Quantity = 5, PriceIn = 1 });
        purchase.Commit();

        // a customer brings 2 back and is paid 6 in cash
        var customerReturn = new Return { PartnerId = partner.Id };
        customerReturn.Details.Add(new ReturnDetail { ItemId = tea.Id, Quantity = 2, PriceOut = 3 });
        customerReturn.Payments.Add(new Payment { Quantity = 6, TypeId = (int) cash.Id, Mode = PaymentMode.Paid });
        customerReturn.Commit();
        Assert.Equal(7, Item.GetAvailability(tea.Id, Location.DefaultId));
        var read = (Return) Operation.GetById(OperationType.Return, customerReturn.Id);
        Assert.Equal((partner.Id, 6.0), (read.PartnerId, read.Total));
        Assert.Equal(customerReturn.Id, Payment.GetForOperation(read, PaymentMode.Paid).Single().OperationId);
        Assert.Equal((-1L, 6.0, (long) TurnoverType.RetailTrade, partner.Id), (provider.ExecuteScalar<long>("SELECT Sign FROM cashbook"),
            provider.ExecuteScalar<double>("SELECT Amount FROM cashbook"), provider.ExecuteScalar<long>("SELECT TurnoverType FROM cashbook"), provider.ExecuteScalar<long>("SELECT PartnerID FROM cashbook")));

        // the supplier takes 4 back, pays 4 in cash, and can take no more than the location holds
        var supplierReturn = new PurchaseReturn { PartnerId = partner.Id };
        supplierReturn.Details.Add(new PurchaseReturnDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 4, PriceIn = 1 });
        supplierReturn.Payments.Add(new Payment { Quantity = 4, TypeId = (int) cash.Id, Mode = PaymentMode.Paid });
        supplierReturn.Commit();
        Assert.Equal(3, Item.GetAvailability(tea.Id, Location.DefaultId));
        Assert.Equal(4.0, ((PurchaseReturn) Operation.GetById(OperationType.PurchaseReturn, supplierReturn.Id)).Total);
        Assert.Equal(1L, provider.ExecuteScalar<long>("SELECT Sign FROM cashbook WHERE TurnoverType = @type", new DbParam("type", TurnoverType.PurchaseReturn)));
        var tooMuch = new PurchaseReturn { PartnerId = partner.Id };
        tooMuch.Details.Add(new PurchaseReturnDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 4, PriceIn = 1 });
        Assert.Throws<InsufficientItemAvailabilityException>(() => tooMuch.Commit());
        Assert.Equal(2L, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM cashbook"));

        // their documents find their form providers and stop at their layouts, which are not shipped
        foreach (Warehouse.Business.Documenting.DocumentBase printed in new Warehouse.Business.Documenting.DocumentBase[] {
            new Warehouse.AdvancedOperations.Business.Documents.ReturnDocument(read), new Warehouse.AdvancedOperations.Business.Documents.PurchaseReturnDocument(supplierReturn) }) {
            Exception error = Record.Exception(() => Warehouse.Component.ComponentHelper.GetFormXmlRoot(printed, out var formProvider, useCache: false));
            Assert.IsType<NullReferenceException>(error);
            Assert.Contains("FormProvider.GetFormRoot", error.StackTrace);
        }
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void CreditAndDebitNotesMoveTheStockBookTheirCashAndTheirDocumentsAreNumberedListedAndAnnulled(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Partner partner = new Partner { Name = "Client" }.CommitChanges();
        PaymentType cash = new PaymentType { Name = "Cash", BaseType = BasePaymentType.Cash }.CommitChanges();
        Item tea = new Item { Name = "Tea" }.CommitChanges();
        var purchase = new Purchase();
        purchase.Details.Add(new PurchaseDetail { ItemId = tea.Id, Quantity = 5, PriceIn = 1 });
        purchase.Commit();

        var credit = new CreditNote { PartnerId = partner.Id };
        credit.Details.Add(new CreditNoteDetail { ItemId = tea.Id, Quantity = 1, PriceOut = 3 });
        credit.Payments.Add(new Payment { Quantity = 3, TypeId = (int) cash.Id, Mode = PaymentMode.Paid });
        credit.Commit();
        var debit = new DebitNote { PartnerId = partner.Id };
        debit.Details.Add(new DebitNoteDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 2, PriceOut = 4 });
        debit.Payments.Add(new Payment { Quantity = 8, TypeId = (int) cash.Id, Mode = PaymentMode.Paid });
        debit.Commit();
        Assert.Equal(4, Item.GetAvailability(tea.Id, Location.DefaultId));
        Assert.Equal(3.0, ((CreditNote) Operation.GetById(OperationType.CreditNote, credit.Id)).Total);
        Assert.Equal(8.0, ((DebitNote) Operation.GetById(OperationType.DebitNote, debit.Id)).Total);
        // the credit note pays out, the debit note takes in
        Assert.Equal((-1L, 1L), (provider.ExecuteScalar<long>("SELECT Sign FROM cashbook WHERE TurnoverType = @type", new DbParam("type", TurnoverType.CreditNote)),
            provider.ExecuteScalar<long>("SELECT Sign FROM cashbook WHERE TurnoverType = @type", new DbParam("type", TurnoverType.DebitNote))));

        var added = new List<Warehouse.Business.Documents.InvoiceBase>();
        Action<Warehouse.Business.Documents.InvoiceBase, Operation> onAdded = (document, operation) => added.Add(document);
        BusinessDomain.DocumentAdded += onAdded;
        var creditDocument = new Warehouse.AdvancedOperations.Business.Documents.CreditNoteDocument(credit);
        var debitDocument = new Warehouse.AdvancedOperations.Business.Documents.DebitNoteDocument(debit);
        try {
            creditDocument.CommitChanges();
            debitDocument.CommitChanges();
        } finally {
            BusinessDomain.DocumentAdded -= onAdded;
        }
        Assert.Equal(new Warehouse.Business.Documents.InvoiceBase[] { creditDocument, debitDocument }, added);
        Assert.Equal((1L, 3.0), (creditDocument.Number, creditDocument.Total));
        Assert.Equal(credit.Id, Warehouse.AdvancedOperations.Business.Documents.CreditNoteDocument.GetAllIssued(new DataQuery()).Single().OperationNumber);
        Assert.Equal(debit.Id, Warehouse.AdvancedOperations.Business.Documents.DebitNoteDocument.GetAllIssued(new DataQuery()).Single().OperationNumber);
        // a second document of the note's number is refused
        Assert.Throws<Warehouse.Business.Documents.InvoiceNumberInUseException>(() => new Warehouse.AdvancedOperations.Business.Documents.CreditNoteDocument(credit) { Number = 1 }.CommitChanges());
        BusinessDomain.LoggedUser = new User { Id = 1 };
        Warehouse.AdvancedOperations.Business.Documents.CreditNoteDocument.Annul(creditDocument.DocumentNumber, partner.Id, OperationType.CreditNote);
        BusinessDomain.LoggedUser = null;
        Assert.Empty(Warehouse.AdvancedOperations.Business.Documents.CreditNoteDocument.GetAllIssued(new DataQuery()));

        // the notes' forms are named by hidden strings
        foreach (Warehouse.Business.Documenting.DocumentBase printed in new Warehouse.Business.Documenting.DocumentBase[] { creditDocument, debitDocument })
            Assert.Contains("ResourceStrings", Record.Exception(() => Warehouse.Component.ComponentHelper.GetFormXmlRoot(printed, out _, useCache: false)).StackTrace);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AConsignmentReturnBringsTheGoodsBackWhileAConsignmentStopsAtItsHiddenAvailabilityStatement(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Item tea = new Item { Name = "Tea" }.CommitChanges();
        var consignmentReturn = new ConsignmentReturn { PartnerId = 1 };
        consignmentReturn.Details.Add(new ConsignmentReturnDetail { ItemId = tea.Id, Quantity = 2, PriceOut = 3 });
        consignmentReturn.Details.Add(new ConsignmentReturnDetail { ItemId = tea.Id, Quantity = 0, PriceOut = 3 });
        consignmentReturn.Commit();
        Assert.Equal(2, Item.GetAvailability(tea.Id, Location.DefaultId));
        var read = (ConsignmentReturn) Operation.GetById(OperationType.ConsignmentReturn, consignmentReturn.Id);
        Assert.Equal(6.0, read.Total);
        Assert.False(read.PricesEditable);
        // its protocol shows the returned lines only and finds its form provider, which lacks its layout
        var protocol = new Warehouse.AdvancedOperations.Business.Documents.ConsignmentReturnProtocol(read);
        Assert.Equal(2, protocol.ReceiptDetails.Single().Quantity);
        Assert.Contains("ConsignmentReturnProtocolFormProvider.GetFormRoot", Record.Exception(() => Warehouse.Component.ComponentHelper.GetFormXmlRoot(protocol, out _, useCache: false)).StackTrace);

        // a consignment checks the availability of each line by a hidden statement, and nothing of it stays
        var consignment = new Consignment { PartnerId = 1 };
        consignment.Details.Add(new ConsignmentDetail { ItemId = tea.Id, Quantity = 1, PriceOut = 3 });
        Assert.Contains("ResourceStrings", Record.Exception(() => consignment.Commit()).StackTrace);
        Assert.Equal(0L, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM operations WHERE OperType = @type", new DbParam("type", OperationType.Consignment)));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ACrmActivityOfAChosenTypeKeepsItsFieldValuesAndIsReadBackByItsType(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Partner partner = new Partner { Name = "Lead" }.CommitChanges();
        var visit = new DateTime(2026, 3, 4, 10, 30, 0);
        // the types are kept under a hidden key, so the test hands the activity its type as the page does once chosen
        var activity = new CrmActivity { PartnerId = partner.Id, ActivityTypeDefinition = new CrmActivityTypeDefinition { Name = "Visit" } };
        activity.SetFieldValue("subject", "Demo");
        activity.SetFieldValue("people", 3L);
        activity.SetFieldValue("people", 4L);
        activity.SetFieldValue("visit", visit);
        activity.Commit();

        var read = (CrmActivity) Operation.GetById(OperationType.CrmActivity, activity.Id);
        // an activity with no lines is saved with one line of quantity 1
        Assert.Equal((partner.Id, 1.0), (read.PartnerId, read.Details.Single().Quantity));
        Assert.Equal(("Demo", 4L, visit), (read.GetStringPropertyValue("subject"), read.GetIntPropertyValue("people"), read.GetDateTimePropertyValue("visit")));
        Assert.Single(OperationProperty.GetAll(OperationType.CrmActivity, activity.Id, key: "people"));

        // its document binds the type's fields under their labels, beside its mapped members
        var subject = new CrmActivityFieldDefinition { Id = Guid.NewGuid(), Label = "Subject" };
        read.ActivityTypeDefinition = new CrmActivityTypeDefinition { Name = "Visit" };
        read.ActivityTypeDefinition.Fields.Add(subject);
        read.SetFieldValue(subject.Id.ToString(), "Demo");
        var config = new CrmActivityDocumentConfig { TemplateName = "Visit report" };
        var document = new Warehouse.AdvancedOperations.Business.Documents.CrmActivityDocument(read, config);
        Dictionary<string, object> fields = Warehouse.Business.Documents.CustomFormProvider.GetFormFields(document);
        Assert.Equal(("Demo", "Lead"), (fields["Subject"], fields["recipientName"]));
        // the form of the document's template is the activity form, which is not shipped
        var formProvider = Warehouse.AdvancedOperations.Business.Documents.CrmActivityDynamicFormProvider.Create(config, read.ActivityTypeDefinition);
        Assert.Equal("Visit report", formProvider.FormName);
        Assert.IsType<NullReferenceException>(Record.Exception(() => formProvider.GetFormRoot()));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AnInvoiceIsDrawnUpForItsOperationsNumberedFoundByTheirNumberAndAnnulled(string kind) => Run(kind, provider => {
        Partner partner = new Partner { Name = "Client", TaxNumber = "BG1" }.CommitChanges();
        Sale Sell(double quantity, double price)
        {
            var sale = new Sale { PartnerId = partner.Id };
            sale.Details.Add(new SaleDetail { ItemId = 1, ItemName = "Tea", Quantity = quantity, PriceOut = price });
            sale.Commit();
            return sale;
        }
        Sale first = Sell(1, 2), second = Sell(3, 2);
        Warehouse.Business.Documents.InvoiceBase invoice = new Warehouse.Business.Documents.Invoice();
        invoice.LoadOperations(new[] { second, first }, true);
        Assert.Equal((1L, second.Id, partner.Id), (invoice.Number, invoice.OperationNumber, invoice.PartnerId.Value));
        Assert.Equal(("Client", "BG1", 8.0), (invoice.RecipientName, invoice.RecipientTaxNumber, invoice.Total));
        Assert.Equal(new[] { first.Id, second.Id }, invoice.GetAllOperations().Select(o => o.Id));
        // the lines of one item at one price are joined
        invoice.CombineSameItems(false, true);
        Assert.Equal((4.0, 8.0), (invoice.Details.Single().Quantity, invoice.Details.Single().Total));
        invoice.CommitChanges();

        string number = Warehouse.Business.Documents.InvoiceBase.GetFormattedDocumentNumber(1);
        Assert.Equal(number, Warehouse.Business.Documents.InvoiceBase.GetDocumentNumberForOperation(second.Id, partner.Id, DocumentType.Invoice, OperationType.Sale));
        Assert.Null(Warehouse.Business.Documents.InvoiceBase.GetDocumentNumberForOperation(second.Id, partner.Id, DocumentType.CreditNote, OperationType.Sale));
        Assert.Equal(1L, Warehouse.Business.Documents.InvoiceBase.GetLastDocumentNumber(second.Id, OperationType.Sale));
        var row = new SourceItemId(DbTable.Invoice) { [DataField.Id] = invoice.Id };
        Assert.Equal(OperationType.Sale, Warehouse.Business.Documents.InvoiceBase.GetOperationType(row));
        // the next issued invoice takes the next number
        Warehouse.Business.Documents.InvoiceBase next = new Warehouse.Business.Documents.Invoice();
        next.LoadOperations(new[] { Sell(1, 1) }, true);
        Assert.Equal(2L, next.Number);

        invoice.Annul();
        Assert.Null(Warehouse.Business.Documents.InvoiceBase.GetDocumentNumberForOperation(second.Id, partner.Id, DocumentType.Invoice, OperationType.Sale));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheFiskalSerFileHasAHeaderElevenRecordsAnActivityAndAFooterFilledFromTheMappedFields(string kind) => Run(kind, provider => {
        var field = new CrmActivityFieldDefinition { Id = Guid.NewGuid(), Label = "Issuer" };
        var type = new CrmActivityTypeDefinition { Name = "Service" };
        type.Fields.Add(field);
        var activity = new CrmActivity { ActivityTypeDefinition = type };
        activity.SetFieldValue(field.Id.ToString(), "Servis DOO");
        var mapping = new FiskalSerExportMapping();
        mapping.FieldLabelMappings[FiskalSerExportMapping.SiteName] = "issuer";
        var company = new CompanyRecord { Name = "Firma", Email = "office@firma.rs" };

        List<string> lines = FiskalSerFileWriter.GenerateLines(company, new List<CrmActivity> { activity, new CrmActivity { ActivityTypeDefinition = new CrmActivityTypeDefinition() } }, mapping,
            new DateTime(2026, 1, 1), new DateTime(2026, 1, 31));
        Assert.Equal(1 + 2 * 11 + 1, lines.Count);
        Assert.StartsWith("1", lines[0]);
        Assert.Contains("office@firma.rs", lines[0]);
        Assert.EndsWith("00000002", lines[0]);
        // the issuer's record of each activity: the mapped field's value, blank where its type has no such field
        Assert.Equal("4Servis DOO", lines[3].Substring(0, 11));
        Assert.Equal("4" + new string(' ', 10), lines[14].Substring(0, 11));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheCashOrdersShowTheCompanyAndWhatTheCashierTypedAndStopAtTheirLayouts(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        new CompanyRecord { Name = "Firma", IsDefault = true }.CommitChanges();
        var credit = new Warehouse.AdvancedOperations.Business.Documents.CreditCashOrder { For = "Fees", PutOn = "Ana", ID = "123" };
        var debit = new Warehouse.AdvancedOperations.Business.Documents.DebitCashOrder { For = "Refund", ReceivedBy = "Ivo" };
        Dictionary<string, object> fields = Warehouse.Business.Documents.CustomFormProvider.GetFormFields(credit);
        Assert.Equal(("Firma", "Fees", "Ana", "123"), (fields["company"], fields["for"], fields["putOn"], fields["id"]));
        fields = Warehouse.Business.Documents.CustomFormProvider.GetFormFields(debit);
        Assert.Equal(("Firma", "Refund", "Ivo"), (fields["company"], fields["for"], fields["receivedBy"]));
        // the debit order's layout is not shipped; the credit order's is named by a hidden string
        Exception error = Record.Exception(() => Warehouse.Component.ComponentHelper.GetFormXmlRoot(debit, out _, useCache: false));
        Assert.IsType<NullReferenceException>(error);
        Assert.Contains("DebitCashOrderFormProvider.GetFormRoot", error.StackTrace);
        Assert.Contains("ResourceStrings", Record.Exception(() => Warehouse.Component.ComponentHelper.GetFormXmlRoot(credit, out _, useCache: false)).StackTrace);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void APriceChangeSetsTheItemsPricesInItsGroupKeepsTheOldOnesAndPrintsThemOnItsProtocol(string kind) => Run(kind, provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Item tea = new Item { Name = "Tea", RetailPrice = 4, PriceGroup1 = 5 }.CommitChanges();
        var change = new PriceChange { PriceGroup = PriceGroup.PriceGroup1 };
        change.Details.Add(new PriceChangeDetail { ItemId = tea.Id, Quantity = 1, PriceOut = 6 });
        change.Commit();
        Item.Cache.Clear();
        Assert.Equal((4.0, 6.0), (Item.Cache.GetById(tea.Id).RetailPrice, Item.Cache.GetById(tea.Id).PriceGroup1));

        PriceChange read = PriceChange.GetById(change.Id);
        Assert.Equal(PriceGroup.PriceGroup1, read.PriceGroup);
        Assert.Equal((5.0, 6.0), (read.Details.Single().OldPrice, read.Details.Single().PriceOut));
        var protocol = new Warehouse.AdvancedOperations.Business.Documents.PriceChangeProtocol(read);
        Assert.Equal(Currency.GetPriceGroupName(PriceGroup.PriceGroup1), protocol.PriceGroup);
        Assert.Equal((Currency.ToString(5.0, PriceType.Sale), 6.0), (protocol.PriceChangeProtocolDetails.Single().OldPrice, protocol.PriceChangeProtocolDetails.Single().Price));
        // its form names its layout by a hidden string
        Assert.Contains("ResourceStrings", Record.Exception(() => Warehouse.Component.ComponentHelper.GetFormXmlRoot(protocol, out _, useCache: false)).StackTrace);
    });

    private static Operation SaveWithDetail<T>(OperationWithPropertiesBase<T> operation, long partnerId, double quantity) where T : OperationDetail, new()
    {
        operation.PartnerId = partnerId;
        operation.Details.Add(new T { ItemId = 1, Quantity = quantity, PriceOut = 10 });
        operation.Properties.Add(new OperationProperty { Key = "Ref", StringValue = "note" });
        operation.Commit();
        Assert.Equal(OperationState.Active, operation.State);
        return operation;
    }
}
