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
}
