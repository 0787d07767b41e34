using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Tests;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

/// <summary>The launcher's reprint entries: the operations picked in a chooser printed through FormHelper.PrintSelectedOperations.</summary>
[Collection("ModulesDatabase")]
public class OperationReprintTests
{
    [Fact]
    public void TheWastesPickedInTheChooserArePrintedWithTheirLinesInTheMultiplePrintDialog() => BusinessServicesTests.Run("SQLite", provider => {
        Application.Init();
        BusinessDomain.LoggedUser = new Warehouse.Business.Entities.User { Id = 1, Name = "Owner" };
        // the add-in's settings (the print dialog's language) with their defaults: their stored keys are hidden
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        BusinessDomain.AppConfiguration = new ConfigurationProvider();
        BusinessDomain.AppConfiguration.Addins[typeof(Warehouse.AdvancedOperations.Business.Configuration)] = new Warehouse.AdvancedOperations.Business.Configuration();
        var waste = new Waste { LocationId = 1 };
        waste.Details.Add(new WasteDetail { ItemId = new Item { Name = "Milk" }.CommitChanges().Id, ItemName = "Milk", Quantity = 1 });
        waste.Commit();

        // the chooser and the print dialog are internal to the program: made by their type, as the launcher's reprint entry makes them
        Type chooserType = typeof(FormHelper).Assembly.GetType("WasteChoiceDialog");
        Type dialogType = typeof(FormHelper).Assembly.GetType("PrintMultipleWasteReceiptsDialog");
        using (var chooser = (Choose<Waste>) Activator.CreateInstance(chooserType, DocumentChoiceType.Print)) {
            chooser.DialogControl.Show();
            Assert.Equal(new[] { waste.Id }, ChooseEditTests.Find<ListView>(chooser.DialogControl, "grid").Model.Cast<Waste>().Select(w => w.Id));
            Assert.Equal(new[] { waste.Id }, chooser.SelectedItems.Select(w => w.Id));
            Document[] printed = null;
            string title = null;
            ChooseEditTests.AnswerNext(dialog => { title = dialog.Title; dialog.Respond(ResponseType.Cancel); });
            Assert.True(FormHelper.PrintSelectedOperations(chooser, w => new Warehouse.AdvancedOperations.Business.Documents.WasteProtocol(w), "Error", docs => {
                printed = docs;
                return (DialogBase) Activator.CreateInstance(dialogType, new object[] { docs });
            }));
            Assert.Equal("PrintMultiplePrintLabelTitle", title);
            Assert.Equal("Milk", ((Warehouse.AdvancedOperations.Business.Documents.WasteProtocol) printed.Single()).ProtocolDetails.Single().ItemName);
        }
        BusinessDomain.LoggedUser = null;
        BusinessDomain.AppConfiguration.Addins.Remove(typeof(Warehouse.AdvancedOperations.Business.Configuration));
    });
}
