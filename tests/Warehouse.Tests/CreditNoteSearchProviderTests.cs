using System;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Search;
using Xunit;

/// <summary>025's search of credit notes, which the main menu's print credit notes entry hands to the search box; it goes by the notes' numbers.</summary>
[Collection("ModulesDatabase")]
public class CreditNoteSearchProviderTests
{
    [Fact]
    public void ATermIsLookedForInTheSavedCreditNotesWhichStopAtTheHiddenQuery() => BusinessServicesTests.Run("SQLite", provider => {
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        Partner partner = new Partner { Name = "Client" }.CommitChanges();
        var purchase = new Warehouse.Business.Operations.Purchase();
        purchase.Details.Add(new Warehouse.Business.Operations.PurchaseDetail { ItemId = 1, Quantity = 5, PriceIn = 1 });
        purchase.Commit();
        var credit = new CreditNote { PartnerId = partner.Id };
        credit.Details.Add(new CreditNoteDetail { ItemId = 1, Quantity = 1, PriceOut = 3 });
        credit.Commit();
        var search = (SearchProviderBase) Activator.CreateInstance(typeof(BusinessDomain).Assembly.GetType("CreditNoteSearchProvider"));

        Assert.Empty(search.Search(" ", 10));
        // the credit notes' query is a hidden string of the add-in, which the program does not ship
        Exception stop = Record.Exception(() => search.Search(credit.FormattedOperationNumber, 10));
        Assert.Contains("DataAccessExtender.GetAllCreditNotes", stop.StackTrace);
    });
}
