using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Warehouse.Stubs;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The Shtrih-M Vyzov TFFD-1.0 driver of 021 (ShtrihM.cs, on the framed protocol of ICLPrinter),
    /// unlicensed, set up in Edit > Devices and connected by the device manager to the stand-in printer.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class ShtrihDriverTests : UnlicensedTests
    {
        static DeviceManager Manager => BusinessDomain.DeviceManager;

        public ShtrihDriverTests ()
        {
            Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("icldrivers");
            Manager.DisconnectDevices ();
        }

        public override void Dispose ()
        {
            Manager.DisconnectDevices ();
            base.Dispose ();
        }

        static Sale Bread ()
        {
            var sale = new Sale ();
            sale.Details.Add (new SaleDetail { ItemCode = "B1", ItemName = "Bread", MUnitName = "pcs", Quantity = 2, PriceOut = 1.5 });
            return sale;
        }

        [Fact]
        public void TheShtrihPrinterSetUpInTheDevicesListClosesTheDayAndStopsTheSaleAtItsHiddenOperatorPrefix ()
        {
            using (var printer = new FakeIclPrinter ()) {
                using (var dialog = new ChooseEditDevice ()) {
                    AnswerNext (d => {
                        Find<Entry> (d, "txtName").Text = "Shtrih";
                        Find<ComboBox> (d, "cboDriver").SetSelection (DriverInfo.GetAll ().Single (i => i.Name == "SerialAnnulDriver").DriverType.FullName);
                        Find<CheckButton> (d, "chkCashReceiptPrinter").Active = true;
                        Find<Entry> (d, "txtPort").Text = "socket://127.0.0.1:" + printer.Port;
                        Find<Button> (d, "btnOK").Click ();
                    });
                    Find<Button> (dialog.DialogControl, "btnNew").Click ();
                }
                Manager.DisconnectDevices ();

                // the day is closed on the printer through the driver the list keeps
                Manager.CashReceiptPrinterDriver.DailyZReport (true, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts);
                Assert.Equal ("0001", closure);
                Assert.Equal (0, amounts [FiscalPrinterTaxGroup.A]);

                // a receipt opens with the operator's hidden prefix, so the sale stops before the printer
                Assert.ThrowsAny<System.Exception> (() => Manager.FinalizeOperation (new FinalizeOperationOptions { Sale = Bread (), Action = FinalizeAction.PrintFiscal }));
                Assert.Equal (0, printer.ReceiptNumber);
            }
        }
    }
}
