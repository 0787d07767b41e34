using System;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Tests;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

/// <summary>025's transformation source chooser (TransformationSourceDialog on ChooseOperationBase) over a SQLite database, as the main menu's "transform" entry opens it.</summary>
[Collection("ModulesDatabase")]
public class TransformationSourceDialogTests
{
    static ChooseOperationBase<object> Open()
    {
        Application.Init();
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
        // the add-in's settings are read off the program's provider; their stored keys are hidden, so the test gives their defaults
        BusinessDomain.AppConfiguration = new ConfigurationProvider();
        var settings = new Configuration();
        // the type it was last left on; the setting's setter reads a hidden key
        typeof(Configuration).GetField("lastTransformationSourceType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, OperationType.Sale);
        BusinessDomain.AppConfiguration.Addins[typeof(Configuration)] = settings;
        var type = typeof(ChooseOperationBase<>).Assembly.GetType("TransformationSourceDialog");
        var dialog = (ChooseOperationBase<object>) Activator.CreateInstance(type, true);
        dialog.DialogControl.Show();
        return dialog;
    }

    /// <summary>Picks the type in the Type list; what fails in the list's handler (the program's GTK loop logs it) is returned.</summary>
    static Exception ChooseType(ChooseOperationBase<object> dialog, OperationType operationType)
    {
        var combo = (ComboBox) dialog.GetType().GetField("GComboFilterOperationType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
        Exception failed = null;
        GLib.UnhandledExceptionHandler caught = args => { failed = ((Exception) args.ExceptionObject).GetBaseException(); args.ExitApplication = false; };
        GLib.ExceptionManager.UnhandledException += caught;
        try {
            combo.Active = Configuration.AllTransformableOperations.ToList().FindIndex(pair => pair.Key == operationType);
        } finally {
            GLib.ExceptionManager.UnhandledException -= caught;
        }
        return failed;
    }

    static string Text(Widget widget) => widget is Label label ? label.Text + " " :
        (widget as Container)?.Children.Aggregate("", (text, child) => text + Text(child)) ?? "";

    [Fact]
    public void TheDocumentsOfTheChosenTypeArePickedAndHandedToTheTargetChooser() => BusinessServicesTests.Run("SQLite", provider => {
        Sale sale = RelatedDocumentsTests.SavedSale();
        var purchase = new Purchase { PartnerId = sale.PartnerId };
        purchase.Details.Add(new PurchaseDetail { ItemId = sale.Details[0].ItemId, ItemName = "Tea", Quantity = 2, PriceIn = 5 });
        purchase.Commit();
        new Currency { Code = "EUR", Name = "Euro", ExchangeRate = 2, SymbolFormat = "{0} EUR" }.CommitChanges();
        using (var dialog = Open()) {
            // it starts on the type it was last left on: sales by default
            ListView grid = ChooseEditTests.Find<ListView>(dialog.DialogControl, "grid");
            Assert.Equal(new[] { sale.Id }, grid.Model.Cast<Operation>().Select(o => o.Id));

            // the purchases are listed; keeping the type stops at the setting's hidden key
            Assert.Contains("ResourceStrings", ChooseType(dialog, OperationType.Purchase).StackTrace);
            Assert.Equal(new[] { purchase.Id }, grid.Model.Cast<Operation>().Select(o => o.Id));
            Assert.Contains(grid.ColumnController, column => column.Name == "PartnerName");
            // the preview follows the type, and shows the focused purchase
            Assert.IsType<PreviewPurchase>(typeof(ChooseOperationBase<object>).GetField("preview", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog));

            // the picked purchase's 10 are 5 euros at the rate of 2
            var currencies = Currency.GetAll();
            ChooseEditTests.Find<ComboBox>(dialog.DialogControl, "cboCurrency").Active = currencies.FindIndex(c => c.Code == "EUR");
            Assert.Equal(string.Format("{0} EUR", Currency.ToString(5, PriceType.SaleTotal)), ChooseEditTests.Find<Label>(dialog.DialogControl, "lblTotal").Text);
            Assert.Equal(10, purchase.TotalPlusVAT);

            // unlicensed, one document goes through after the upgrade notice
            ResponseType response = ResponseType.None;
            dialog.DialogControl.Response += (o, args) => response = args.ResponseId;
            ChooseEditTests.AnswerNext(notice => notice.Respond(ResponseType.Ok));
            ChooseEditTests.Find<Button>(dialog.DialogControl, "btnOK").Click();
            Assert.Equal(ResponseType.Ok, response);

            // as the menu does: the picked operations go to the target chooser
            Operation[] sources = dialog.SelectedItems.Cast<Operation>().ToArray();
            Assert.Equal(new[] { purchase.Id }, sources.Select(o => o.Id));
            using (var target = (DialogBase) Activator.CreateInstance(typeof(ChooseOperationBase<>).Assembly.GetType("ChooseTargetOperationDialog"), new object[] { sources })) {
                target.DialogControl.Show();
                var targets = (ListView) target.GetType().GetField("listView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
                Assert.True(targets.Model.Count > 0);
            }
        }
        BusinessDomain.AppConfiguration.Addins.Remove(typeof(Configuration));
    });

    [Fact]
    public void SeveralDocumentsNeedALicenceAndATypeItDoesNotReadIsRefused() => BusinessServicesTests.Run("SQLite", provider => {
        RelatedDocumentsTests.SavedSale();
        RelatedDocumentsTests.SavedSale();
        using (var dialog = Open()) {
            ListView grid = ChooseEditTests.Find<ListView>(dialog.DialogControl, "grid");
            grid.Selection.Select(0);
            grid.Selection.Select(1);
            ResponseType response = ResponseType.None;
            dialog.DialogControl.Response += (o, args) => response = args.ResponseId;
            string notice = null;
            ChooseEditTests.AnswerNext(shown => { notice = Text(shown); shown.Respond(ResponseType.Ok); });
            ChooseEditTests.Find<Button>(dialog.DialogControl, "btnOK").Click();
            Assert.Equal(ResponseType.None, response);
            Assert.Contains("Select a single document to use this feature.", notice);

            // the type list offers a stock transfer, which the chooser does not read
            Assert.IsType<ArgumentOutOfRangeException>(ChooseType(dialog, OperationType.StockTransfer));
        }
        BusinessDomain.AppConfiguration.Addins.Remove(typeof(Configuration));
    });
}
