using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Search;
using Xunit;

/// <summary>
/// The advanced operations' search providers, which the main menu's entries hand to the search
/// box: a saved document found by its partner or its number, described with its total; a partner found
/// by its name.
/// </summary>
[Collection("ModulesDatabase")]
public class SearchProvidersTests
{
    private static SearchProviderBase Create(string type) =>
        (SearchProviderBase) Activator.CreateInstance(typeof(BusinessDomain).Assembly.GetType(type));

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ADocumentSearchFindsASavedDocumentByItsPartnerOrNumberAndDescribesItsTotal(string kind) => BusinessServicesTests.Run(kind, provider => {
        new Partner { Name = "Cash" }.CommitChanges(); // the system partner, whom the partner search leaves out
        Partner partner = new Partner { Name = "Client" }.CommitChanges();
        var order = new Offer { PartnerId = partner.Id };
        order.Details.Add(new OfferDetail { ItemId = 1, Quantity = 2, PriceOut = 10 });
        order.Commit();
        SearchProviderBase search = Create("OfferSearchProvider2");

        Assert.Empty(search.Search(" ", 10));
        Assert.Empty(search.Search("supplier", 10));
        SearchResult found = Assert.Single(search.Search("CLIENT", 10));
        Assert.Contains(order.FormattedOperationNumber, found.Text);
        Assert.Single(search.Search(order.FormattedOperationNumber, 10));
        string[] description = found.GetDescription();
        Assert.Equal(Currency.ToString(order.TotalPlusVAT, order.TotalsPriceType), description[1]);
        Assert.Equal("Client", description[7]);

        // the waste search takes document numbers only
        var waste = new Warehouse.Business.Operations.Waste { PartnerId = partner.Id };
        waste.Details.Add(new Warehouse.Business.Operations.WasteDetail { ItemId = 1, Quantity = 1 });
        waste.Commit();
        Assert.Empty(Create("WasteSearchProvider2").Search("client", 10));
        Assert.Contains(waste.FormattedOperationNumber, Assert.Single(Create("WasteSearchProvider2").Search(waste.Id.ToString(), 10)).Text);

        // a found partner offers to start a new offer made out to it
        partner.Bulstat = "BG123";
        partner.CommitChanges();
        Assert.Empty(Create("PartnerSearchProvider6").Search("cash", 10));
        SearchResult client = Assert.Single(Create("PartnerSearchProvider6").Search("clie", 10));
        Assert.Equal(new[] { "Name", "Client", "UIC", "BG123" }, client.GetDescription().Skip(2).Take(4));

        // the return search's partner list: a found partner's result is captioned by a hidden string
        Assert.Empty(Create("PartnerSearchProvider3").Search("supplier", 10));
        Assert.Contains("PartnerSearchProvider3.GetReturnOperationSearchResult", Record.Exception(() => Create("PartnerSearchProvider3").Search("CASH", 10)).StackTrace);
    });

    // the write-off searches (the launcher's WriteOffSearchProvider2 too) and the sales order search read their documents through 015's given statements (SQL Server syntax), where they stop
    [Fact]
    public void TheWriteOffAndSalesOrderSearchesStopInTheirGivenStatements() => BusinessServicesTests.Run("SQLite", provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Assert.Empty(Create("Warehouse.AdvancedOperations.WriteOffSearchProvider").Search("bread", 10)); // numbers only
        Assert.Contains("syntax error", Record.Exception(() => Create("Warehouse.AdvancedOperations.WriteOffSearchProvider").Search("1", 10)).Message);
        Assert.Empty(Create("WriteOffSearchProvider2").Search("bread", 10));
        Assert.Contains("syntax error", Record.Exception(() => Create("WriteOffSearchProvider2").Search("1", 10)).Message);
        Assert.Contains("syntax error", Record.Exception(() => Create("SalesOrderSearchProvider").Search("client", 10)).Message);
    });
}
