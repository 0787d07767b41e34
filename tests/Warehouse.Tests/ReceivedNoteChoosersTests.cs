using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Tests;
using Xunit;

/// <summary>025's choosers of received credit and debit notes (ChooseOperationBase) over a SQLite database.</summary>
[Collection("ModulesDatabase")]
public class ReceivedNoteChoosersTests
{
    [Fact]
    public void TheReceivedCreditNotesAreListedWithTheTotalOfThePickedOnesInTheChosenCurrency() => BusinessServicesTests.Run("SQLite", provider => {
        Application.Init();
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        // the add-in's settings are read off the program's provider; their stored keys are hidden, so the test gives their defaults
        BusinessDomain.AppConfiguration = new ConfigurationProvider();
        BusinessDomain.AppConfiguration.Addins[typeof(Warehouse.AdvancedOperations.Business.Configuration)] = new Warehouse.AdvancedOperations.Business.Configuration();
        Partner supplier = new Partner { Name = "Supplier" }.CommitChanges();
        new Currency { Code = "EUR", Name = "Euro", ExchangeRate = 2, SymbolFormat = "{0} EUR" }.CommitChanges();
        Warehouse.Business.Entities.Item tea = new Warehouse.Business.Entities.Item { Name = "Tea" }.CommitChanges();
        var purchase = new Purchase { PartnerId = supplier.Id };
        purchase.Details.Add(new PurchaseDetail { ItemId = tea.Id, Quantity = 5, PriceIn = 1 });
        purchase.Commit();
        var supplierReturn = new PurchaseReturn { PartnerId = supplier.Id };
        supplierReturn.Details.Add(new PurchaseReturnDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 4, PriceIn = 1 });
        supplierReturn.Commit();
        var note = new CreditNoteDocument(new List<PurchaseReturn> { supplierReturn });
        note.CommitChanges();

        // the chooser is internal to the program: made as its menu makes it, by its type
        var type = typeof(ChooseOperationBase<>).Assembly.GetType("ChooseCreditNoteDialog");
        using (var dialog = (ChooseOperationBase<CreditNoteDocument>) System.Activator.CreateInstance(type, DocumentChoiceType.Edit)) {
            dialog.DialogControl.Show();
            var grid = ChooseEditTests.Find<ListView>(dialog.DialogControl, "grid");
            Assert.Equal(new[] { note.Number }, grid.Model.Cast<CreditNoteDocument>().Select(d => d.Number));
            Assert.Equal(note.Number, dialog.SelectedItemId);
            // 4 in the base currency are 2 euros at the rate of 2
            var currencies = Currency.GetAll();
            ChooseEditTests.Find<ComboBox>(dialog.DialogControl, "cboCurrency").Active = currencies.FindIndex(c => c.Code == "EUR");
            Assert.Equal(string.Format("{0} EUR", Currency.ToString(2, PriceType.Purchase)), ChooseEditTests.Find<Label>(dialog.DialogControl, "lblTotal").Text);

            // the note annulled after the question is no longer listed
            BusinessDomain.LoggedUser = new User { Id = 1 };
            ChooseEditTests.AnswerNext(question => question.Respond(ResponseType.Yes));
            ChooseEditTests.Find<Button>(dialog.DialogControl, "btnAnnul").Click();
            Assert.Equal(0, grid.Model.Count);
            BusinessDomain.LoggedUser = null;
        }
        BusinessDomain.AppConfiguration.Addins.Remove(typeof(Warehouse.AdvancedOperations.Business.Configuration));
    });
}
