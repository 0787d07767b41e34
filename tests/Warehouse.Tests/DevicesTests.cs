using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    public class DevicesTests
    {
        // Mono's serial port sets the modem lines when it opens, which a pseudo-terminal refuses,
        // so a fake serial device can't stand in here; the test stops at what the host reads.
        [Fact]
        public void AddinHostListsTheDriversWithTheirModelsAndSettings ()
        {
            string registry = Path.Combine (Path.GetTempPath (), "warehouse-tests-addins-" + Guid.NewGuid ());
            BusinessDomain.InitAddins (registry);
            try {
                // Drivers whose names are hidden strings fail to list them, as no string resource
                // ships; the host logs such a driver and goes on.
                DeviceInfo [] Listed (IAddinDriver driver)
                {
                    try {
                        return driver.GetSupportedDevices ();
                    } catch (NullReferenceException) {
                        return new DeviceInfo [0];
                    }
                }

                IAddinDriver [] drivers = AddinManager.GetExtensionObjects<IAddinDriver> ("/Warehouse/Business/Drivers");
                string [] models = drivers.SelectMany (Listed).Select (i => i.Model).ToArray ();
                Assert.Contains ("Obrarix OD-3", models);
                Assert.Contains ("OBRARIX Omni", models);
                Assert.Contains ("Fiscal memory and printer", models);
                Assert.Contains ("OBRARIX", models);
                Assert.Contains ("SerialPrinterNarrow", models);
                Assert.Contains ("POS-58T", models);
                // The ISL-type USN printer, the ICL-type network screen, the Sam4s printer and the Zeka-type virtual printer.
                Assert.Contains ("Mini-FPT-GL", models);
                Assert.Contains ("Obrarix Virtual USB", models);
                Assert.Contains ("EthernetScreen", models);
                Assert.Contains ("Bcd.Srpski", models);
                // The ESC/POS receipt printers on FiscalPrinterBase4 and the ICL-type ШБВ on LicensedPrinterDriver2.
                Assert.Contains ("Mini-FPT-12", models);
                Assert.Contains ("ШБВ-", models);

                IAddinDriver display = drivers.Single (d => Listed (d).Any (i => i.Model == "EAMp rev 3.03.03"));
                Assert.Equal (3, display.GetSupportedDevices ().Length);
                Assert.Equal (9600, display.GetAttributes () ["Default baud rate"]);
                Assert.Equal (20, ((IExternalDisplayController) display).DisplayCharsPerLine);
            } finally {
                // Another test may have started the host first, on its own registry.
                if (Directory.Exists (registry)) {
                    AddinManager.Shutdown ();
                    Directory.Delete (registry, true);
                }
            }
        }

        // The drivers retry on TimeoutException and give up on IOException, as a serial port
        // reports them; a device on the network must fail the same way.
        [Fact]
        public void EthernetConnectorTimesOutWhenTheDeviceIsSilentAndGoesOnAfterwards ()
        {
            var device = new TcpListener (IPAddress.Loopback, 0);
            device.Start ();
            var connector = new EthernetDeviceConnector {
                NetworkAddress = "127.0.0.1", NetworkPort = ((IPEndPoint) device.LocalEndpoint).Port, ReadTimeout = 200
            };
            connector.Connect ();
            try {
                using (TcpClient peer = device.AcceptTcpClient ()) {
                    Assert.Throws<TimeoutException> (() => connector.ReceiveByte ());

                    Assert.True (connector.SendMessage (new byte [] { 0x05 }));
                    NetworkStream stream = peer.GetStream ();
                    int asked = stream.ReadByte ();
                    stream.WriteByte ((byte) (asked + 1));
                    Assert.Equal (0x06, connector.ReceiveByte ());

                    peer.Close ();
                    Assert.Throws<IOException> (() => connector.ReceiveByte ());
                }
            } finally {
                connector.Disconnect ();
                device.Stop ();
            }
        }

        // The Bimco scale base (031) has no model class, so a plain model stands for it.
        private class BimcoModel : Warehouse.Hardware.Daisy.BimcoScale
        {
            public override void Connect (ConnectParametersCollection parameters) { }
        }

        [Fact]
        public void ABimcoScaleThatHasNotAnsweredWeighsNothing ()
        {
            new BimcoModel ().GetWeight (out double weight);
            Assert.Equal (0, weight);
        }

        // The fiscal printer drivers all derive from ICLPrinter<T> through licence wrappers that
        // wait for the licence classes, so a plain model on the ethernet connector stands for them.
        private class IclModel : ICLPrinter<EthernetDeviceConnector>
        {
            public override void Connect (ConnectParametersCollection parameters)
            {
                Connector.SetNetworkAddress (parameters);
                Connector.SetNetworkPort (parameters);
                base.Connect (parameters);
            }
        }

        private static IclModel ConnectTo (FakeIclPrinter device)
        {
            var printer = new IclModel ();
            printer.Connect (new ConnectParametersCollection {
                { ConnectParameters.NetworkAddress, "127.0.0.1" }, { ConnectParameters.NetworkPort, device.Port }
            });
            return printer;
        }

        [Fact]
        public void IclPrinterSellsPaysClosesAndReportsTheDay ()
        {
            using (var device = new FakeIclPrinter ()) {
                IclModel printer = ConnectTo (device);
                try {
                    printer.OpenFiscal ();
                    printer.AddItem ("1", "Bread", 2, "pcs", 1.5, 0, 0, FiscalPrinterTaxGroup.A);
                    printer.AddItem ("2", "Milk", 1, "l", 2, 0, 10, FiscalPrinterTaxGroup.B);
                    printer.GetFiscalReceiptStatus (true, out bool opened, out int lines, out double amount, out double paid);
                    Assert.True (opened);
                    Assert.Equal (2, lines);
                    Assert.Equal (4.8, amount, 2);
                    Assert.Equal (4.8, printer.Balance, 2);
                    Assert.Contains ("fiscal-receipt-open", printer.LastErrorState.Information);

                    printer.Payment (10, BasePaymentType.Cash);
                    printer.CloseFiscal (out string number);
                    Assert.Equal ("1", number);
                    printer.GetFiscalReceiptStatus (false, out opened, out lines, out amount, out paid);
                    Assert.False (opened);

                    printer.DailyZReport (true, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts);
                    Assert.Equal ("0001", closure);
                    Assert.Equal (3, amounts [FiscalPrinterTaxGroup.A], 2);
                    Assert.Equal (1.8, amounts [FiscalPrinterTaxGroup.B], 2);
                } finally {
                    printer.Disconnect ();
                }
            }
        }

        [Fact]
        public void TheNarrowPrinterSendsCyrillicTextInTheMikTable ()
        {
            using (var device = new FakeIclPrinter ()) {
                var printer = (ICashReceiptPrinterController) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("NarrowPrinterDriver"), true);
                printer.Connect (new ConnectParametersCollection { [ConnectParameters.Port] = device.PortSetting, [ConnectParameters.Password] = "0000" });
                try {
                    printer.OpenNonFiscal (false);
                    printer.PrintTextNonFiscal ("Хляб 1");
                    Assert.StartsWith ("\u0095\u00ab\u00bf\u00a1 1", device.NonFiscalLines.Single ());
                } finally {
                    printer.Disconnect ();
                }
            }
        }

        // The ISL-type printer base (033) has no model class, so a plain model stands for it; the
        // address is what a model's Connect would set.
        private class IslModel : Warehouse.Hardware.Generic.ISLPrinter
        {
            public IslModel () { logicalAddress = "01"; }
        }

        [Fact]
        public void AnIslPrinterThatIsNotConnectedFailsTheSaleInsteadOfSkippingIt ()
        {
            var error = Assert.Throws<HardwareErrorException> (() => new IslModel ().AddItem ("1", "Bread", 1, "pcs", 1.5, 0, 0, FiscalPrinterTaxGroup.A));
            Assert.Equal (HardwareErrorSeverity.Fatal, error.Error.Severity);
        }

        [Fact]
        public void IclPrinterResendsABrokenAnswerAndStopsOnTheStatusErrors ()
        {
            using (var device = new FakeIclPrinter ()) {
                IclModel printer = ConnectTo (device);
                try {
                    device.CorruptNextAnswer = true;
                    printer.OpenFiscal ();
                    printer.AddItem ("1", "Bread", 1, "pcs", 1, 0, 0, FiscalPrinterTaxGroup.A);

                    var error = Assert.Throws<HardwareErrorException> (() => printer.CloseFiscal (out string number));
                    Assert.Contains ("command-not-permitted", error.Error.Errors);
                    Assert.Equal (DeviceCommands.CloseFiscal, error.Error.DeviceCommand);

                    error = Assert.Throws<HardwareErrorException> (() => printer.PrintDuplicate ());
                    Assert.Contains ("invalid-command", error.Error.Errors);

                    printer.CancelFiscalOperation (out bool annulled);
                    printer.GetFiscalReceiptStatus (false, out bool opened, out int lines, out double amount, out double paid);
                    Assert.False (opened);
                    Assert.Equal (0, device.Rejected);
                } finally {
                    printer.Disconnect ();
                }
            }
        }
    }
}
