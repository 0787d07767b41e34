using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Stubs;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The devices kept in the database, chosen in the Devices list, and the device manager that
    /// connects them by purpose through their drivers (the 021 drivers as the add-in host gives them)
    /// to the stand-in devices on loopback sockets.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class DeviceManagerTests : UnlicensedTests
    {
        static DeviceManager Manager => BusinessDomain.DeviceManager;

        public DeviceManagerTests ()
        {
            Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("devices");
            Manager.DisconnectDevices ();
        }

        public override void Dispose ()
        {
            Manager.DisconnectDevices ();
            base.Dispose ();
        }

        static string DriverOf (string name) => DriverInfo.GetAll ().SingleOrDefault (d => d.Name == name)?.DriverType.FullName ?? name;

        internal static Device AddDevice (string driver, DevicePurpose purpose, string port)
        {
            Device device = new Device {
                Name = driver, Driver = DriverOf (driver), Purpose = purpose,
                Parameters = { [ConnectParameters.Port] = port }
            }.CommitChanges ();
            Manager.DisconnectDevices ();
            return device;
        }

        /// <summary>The stand-ins take what a driver wrote a moment later.</summary>
        static void Eventually (Func<bool> done)
        {
            for (int i = 0; i < 100 && !done (); i++)
                System.Threading.Thread.Sleep (20);
        }

        static Sale Bread (int lines)
        {
            var sale = new Sale ();
            for (int i = 0; i < lines; i++)
                sale.Details.Add (new SaleDetail { ItemCode = "B" + i, ItemName = "Bread", MUnitName = "pcs", Quantity = 2, PriceOut = 1.5 });
            return sale;
        }

        [Fact]
        public void ADeviceAddedInTheDevicesListIsKeptWithItsDriverModelPurposeAndPort ()
        {
            using (var dialog = new ChooseEditDevice ()) {
                AnswerNext (d => {
                    Find<Entry> (d, "txtName").Text = "Counter printer";
                    Find<ComboBox> (d, "cboDriver").SetSelection (DriverOf ("NarrowPaperDriver"));
                    Assert.Equal ("9600", Find<Entry> (d, "txtBaudRate").Text);
                    Find<ComboBox> (d, "cboModel").SetSelection (1);
                    Find<CheckButton> (d, "chkCashReceiptPrinter").Active = true;
                    Find<Entry> (d, "txtPort").Text = "/dev/ttyS1";
                    Find<Button> (d, "btnOK").Click ();
                });
                Find<Button> (dialog.DialogControl, "btnNew").Click ();
                Assert.Equal (new [] { "Counter printer" }, dialog.SelectedEntitiesText);
            }

            CustomConfig row = Assert.Single (CustomConfig.Get ("Devices", string.Empty));
            Device stored = Device.GetById (long.Parse (row.Key));
            Assert.Equal ((DriverOf ("NarrowPaperDriver"), "FP-101SCG", "1.0", DevicePurpose.CashReceiptPrinter), (stored.Driver, stored.Manufacturer, stored.Model, stored.Purpose));
            Assert.Equal ("/dev/ttyS1", stored.GetParameters () [ConnectParameters.Port]);
            Assert.Equal (9600, stored.GetParameters () [ConnectParameters.BaudRate]);
            Assert.True (stored.IsActive);
            Assert.True (BusinessDomain.AppConfiguration.FiscalPrinterEnabled);
        }

        [Fact]
        public void ASaleIsFinishedWithItsFiscalReceiptOnThePrinterAndAnErrorIsRetriedOnceThePrinterIsOn ()
        {
            int port;
            using (var off = new FakeIclPrinter ())
                port = off.Port;
            AddDevice ("NarrowPaperDriver", DevicePurpose.CashReceiptPrinter, "socket://127.0.0.1:" + port);
            FakeIclPrinter printer = null;
            var errors = new List<HardwareErrorException> ();
            EventHandler<HandleHardwareErrorArgs> retryOnce = (sender, args) => {
                errors.Add (args.Exception);
                printer = new FakeIclPrinter (port);
                args.Response = new HardwareErrorResponse { Retry = true };
            };
            Manager.HardwareErrorMessage += retryOnce;
            try {
                var options = new FinalizeOperationOptions { Sale = Bread (2), Action = FinalizeAction.PrintFiscal };
                Assert.True (Manager.TryReceiptPrinterCommand (response => Manager.FinalizeOperation (options)));
                Assert.Single (errors);

                Manager.CashReceiptPrinterDriver.DailyZReport (true, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts);
                Assert.Equal (6, amounts [FiscalPrinterTaxGroup.A], 2);
            } finally {
                Manager.HardwareErrorMessage -= retryOnce;
                Manager.DisconnectDevices ();
                printer?.Dispose ();
            }
        }

        [Fact]
        public void TheCashDeskPrintsTheReceiptOfTheSaleItIsGivenSilently ()
        {
            using (var printer = new FakeIclPrinter ()) {
                AddDevice ("NarrowPaperDriver", DevicePurpose.CashReceiptPrinter, printer.PortSetting);
                int shown = 0;
                EventHandler<ProgressStartEventArgs> count = (sender, args) => shown++;
                Manager.ReceiptPrintStart += count;
                try {
                    Manager.FinalizeOperation (new FinalizeOperationOptions {
                        Sale = Bread (1), CashReceiptSale = Bread (2), SilentMode = true, Action = FinalizeAction.PrintReceiptFromCashDesk
                    });
                    Assert.Equal (1, printer.ReceiptNumber);
                    Assert.Equal (0, shown);
                    Manager.CashReceiptPrinterDriver.DailyXReport (false, out _, out Dictionary<FiscalPrinterTaxGroup, double> amounts);
                    Assert.Equal (6, amounts.Values.Sum (), 2);
                } finally {
                    Manager.ReceiptPrintStart -= count;
                }
            }
        }

        // The network kitchen printers (on KitchenPrinterDriver<T>) print only with a licence.
        [Fact]
        public void AKitchenPrinterOnTheNetworkRefusesTheOrderWithoutALicence ()
        {
            using (var kitchen = new FakeKitchenPrinter ()) {
                new Device {
                    Name = "Kitchen", Driver = DriverOf ("EthernetTextDriver"), Purpose = DevicePurpose.KitchenPrinter,
                    Parameters = { [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = kitchen.Port }
                }.CommitChanges ();
                Manager.DisconnectDevices ();
                var error = Assert.Throws<HardwareErrorException> (() =>
                    Manager.FinalizeOperation (new FinalizeOperationOptions { Sale = Bread (1), Action = FinalizeAction.PrintKitchen }));
                Assert.Equal (HardwareErrorSeverity.AccessError, error.Error.Severity);
                Assert.Empty (kitchen.Tickets);
            }
        }

        [Fact]
        public void AReceiptLeftOpenOnThePrinterIsCancelled ()
        {
            using (var device = new FakeIclPrinter ()) {
                AddDevice ("NarrowPaperDriver", DevicePurpose.CashReceiptPrinter, device.PortSetting);
                ICashReceiptPrinterController printer = Manager.CashReceiptPrinterDriver;
                printer.OpenFiscal ();
                printer.AddItem ("1", "Bread", 1, "pcs", 1, 0, 0, FiscalPrinterTaxGroup.A);
                bool annulled = false;
                Manager.CancelFiscalReceipt (ref annulled);
                printer.GetFiscalReceiptStatus (false, out bool open, out _, out _, out _);
                Assert.False (open);
            }
        }

        [Fact]
        public void WithNoPrinterSetUpAFiscalReceiptIsADeviceErrorThatIsNotRetriedUnasked ()
        {
            AddDevice ("Warehouse.Missing.Driver", DevicePurpose.CashReceiptPrinter, "/dev/ttyS1");
            Assert.Null (Manager.CashReceiptPrinterDriver);
            var options = new FinalizeOperationOptions { Sale = Bread (1), Action = FinalizeAction.PrintFiscal };
            Assert.Throws<HardwareErrorException> (() => Manager.FinalizeOperation (options));
            Assert.False (Manager.TryReceiptPrinterCommand (response => Manager.FinalizeOperation (options)));
        }

        [Fact]
        public void TheWeightIsReadFromTheScale ()
        {
            using (var scale = new FakeScale { Weight = 1.25 }) {
                AddDevice ("SerialScaleDriver4", DevicePurpose.ElectronicScale, scale.PortSetting);
                Assert.True (Manager.ElectronicScaleConnected);
                Assert.Equal (1.25, Manager.GetWeightFromElectronicScale (), 3);
            }
        }

        [Fact]
        public void TheTotalAndThePaymentAreShownOnTheCustomerDisplay ()
        {
            using (var display = new FakeCustomerDisplay ()) {
                AddDevice ("ExtendedSerialDriver", DevicePurpose.ExternalDisplay, display.PortSetting);
                Manager.DisplayTotal (12.5);
                string total = Currency.ToString (12.5, PriceType.Sale), change = Currency.ToString (7.5, PriceType.Sale);
                Eventually (() => display.Lower.EndsWith (total));
                Assert.Equal ("Total", display.Upper);
                Assert.EndsWith (total, display.Lower);

                Manager.DisplayPayment (12.5, 20);
                Eventually (() => display.Lower.EndsWith (change));
                Assert.EndsWith (change, display.Lower);
            }
        }

        [Fact]
        public void TheJanisLineDisplayShowsTheTotalAndTheLatvianLettersOfItsTable ()
        {
            using (var display = new FakeCustomerDisplay ()) {
                AddDevice ("Cp866PrinterDriver", DevicePurpose.ExternalDisplay, display.PortSetting);
                Manager.DisplayTotal (12.5);
                Eventually (() => display.Upper == "Total");
                Assert.Equal ("Total", display.Upper);

                // Code page 866 has no Latvian letters: the display takes them from its Baltic table (775).
                Manager.ExternalDisplayDriver.DisplayClear ();
                Manager.ExternalDisplayDriver.DisplayUpperText ("Kopā");
                Eventually (() => display.Upper.Length == 4);
                Assert.Equal ("Kop\u0083", display.Upper);
            }
        }

        [Fact]
        public void TheJanisRegisterShowsTheTotalOnItsOwnDisplay ()
        {
            using (var register = new FakeIclPrinter ()) {
                // set up in Edit > Devices, the display type left at the one the driver declares
                using (var dialog = new ChooseEditDevice ()) {
                    AnswerNext (d => {
                        Find<Entry> (d, "txtName").Text = "Janis";
                        Find<ComboBox> (d, "cboDriver").SetSelection (DriverOf ("SerialFiscalPrinterDriver9"));
                        Assert.Equal ("Janis", Find<Entry> (d, "txtExternalDisplayType").Text);
                        Find<CheckButton> (d, "chkExternalDisplay").Active = true;
                        Find<Entry> (d, "txtPort").Text = "socket://127.0.0.1:" + register.Port;
                        Find<Button> (d, "btnOK").Click ();
                    });
                    Find<Button> (dialog.DialogControl, "btnNew").Click ();
                }
                Manager.DisconnectDevices ();
                Manager.DisplayTotal (12.5);
                Eventually (() => register.Display [1].Trim ().Length > 0);
                Assert.Equal ("Total", register.Display [0].Trim ());
                Assert.EndsWith (Currency.ToString (12.5, PriceType.Sale), register.Display [1].Trim ());
            }
        }

        [Fact]
        public void TheShtrihPrinterSetUpInTheDevicesListClosesTheDayAndStopsTheSaleAtItsHiddenOperatorPrefix ()
        {
            // the Shtrih-M Vyzov TFFD-1.0 driver of ShtrihM.cs, on the framed protocol of ICLPrinter
            using (var printer = new FakeIclPrinter ()) {
                using (var dialog = new ChooseEditDevice ()) {
                    AnswerNext (d => {
                        Find<Entry> (d, "txtName").Text = "Shtrih";
                        Find<ComboBox> (d, "cboDriver").SetSelection (DriverOf ("SerialAnnulDriver"));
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
                Assert.ThrowsAny<Exception> (() => Manager.FinalizeOperation (new FinalizeOperationOptions { Sale = Bread (1), Action = FinalizeAction.PrintFiscal }));
                Assert.Equal (0, printer.ReceiptNumber);
            }
        }

        [Fact]
        public void AKitchenOrderIsPrintedOnEachKitchenPrinter ()
        {
            using (var kitchen = new FakeKitchenPrinter ()) {
                AddDevice ("EscPosKitchenPrinter", DevicePurpose.KitchenPrinter, kitchen.PortSetting);
                Manager.FinalizeOperation (new FinalizeOperationOptions { Sale = Bread (1), KitchenTitle = "Table 4", Action = FinalizeAction.PrintKitchen });
                Eventually (() => kitchen.Tickets.Length > 0);
                string [] ticket = Assert.Single (kitchen.Tickets);
                Assert.Equal (new [] { "Table 4", "2 x Bread" }, ticket);

                // With no title of its own, an order is titled by its kind.
                Manager.FinalizeOperation (new FinalizeOperationOptions { Sale = Bread (1), KitchenOrderTitle = ReceiptTitleType.KitchenOrderDeletion, Action = FinalizeAction.PrintKitchen });
                Eventually (() => kitchen.Tickets.Length > 1);
                Assert.Equal (new [] { "DELETED ORDER", "2 x Bread" }, kitchen.Tickets [1]);
            }
        }
    }
}
