using System;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 021's ICL-type fiscal printers that were written for another version's setting keys (the
    /// Viki Tango, the MunaIT and VLADISLAV registers, the POST-KASSA printer), each through its own
    /// Connect on the stand-in printer, unlicensed.
    /// </summary>
    public class IclPrinterDriverTests
    {
        private static ICashReceiptPrinterController Create (string type)
        {
            return (ICashReceiptPrinterController) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (type), true);
        }

        [Theory]
        [InlineData ("SerialFiscalPrinterDriver11", "Viki Tango USB", true)]
        [InlineData ("SerialPosDisplayDriver", "MunaIT Pim", true)]
        [InlineData ("Cp866DeviceAddinDriver", "Частный принтер «ПОСТ*КАССА-55-РК»", true)]
        [InlineData ("EthernetFiscalDriver2", "MunaIT EasyPoS/Fina Money FE/MyFP/FVG", true)]
        // its base's receipt opening reads a hidden string
        [InlineData ("SerialFiscalDriver5", "VLADISLAV", false)]
        public void EachPrinterIsListedAndSellsAReceiptOnTheStandIn (string type, string model, bool opensReceipts)
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            DriverInfo listed = DriverInfo.GetByType (type);
            Assert.Contains (model, listed.SupportedDevices.Select (d => d.ToString ()).Single ());
            Assert.True ((listed.Purposes & DevicePurpose.CashReceiptPrinter) != 0);
            using (var device = new FakeIclPrinter ()) {
                ICashReceiptPrinterController printer = Create (type);
                printer.Connect (new ConnectParametersCollection {
                    [ConnectParameters.Port] = device.PortSetting, [ConnectParameters.Password] = "0000",
                    [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = device.Port
                });
                try {
                    printer.Initialize ();
                    if (!opensReceipts) {
                        Assert.Throws<NullReferenceException> (() => printer.OpenFiscal ());
                        return;
                    }
                    printer.OpenFiscal ();
                    printer.AddItem ("1", "Bread", 2, "pcs", 1.5, 0, 0, FiscalPrinterTaxGroup.A);
                    printer.Payment (5, BasePaymentType.Cash);
                    printer.CloseFiscal (out string number);
                    Assert.Equal ("1", number);
                    Assert.Equal (1, device.ReceiptNumber);
                } finally {
                    printer.Disconnect ();
                }
            }
        }

        // Unlicensed, the POST-KASSA printer's wrapper takes five lines a receipt; the sixth stops
        // before it reaches the printer, at its hidden message.
        [Fact]
        public void ThePostKassaPrinterTakesFiveLinesAReceiptUnlicensed ()
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            using (var device = new FakeIclPrinter ()) {
                ICashReceiptPrinterController printer = Create ("Cp866DeviceAddinDriver");
                printer.Connect (new ConnectParametersCollection { [ConnectParameters.Port] = device.PortSetting, [ConnectParameters.Password] = "0000" });
                try {
                    printer.Initialize ();
                    printer.OpenFiscal ();
                    for (int i = 0; i < 5; i++)
                        printer.AddItem ("1", "Bread", 1, "pcs", 1, 0, 0, FiscalPrinterTaxGroup.A);
                    Assert.Throws<NullReferenceException> (() => printer.AddItem ("1", "Bread", 1, "pcs", 1, 0, 0, FiscalPrinterTaxGroup.A));
                    printer.GetFiscalReceiptStatus (true, out bool opened, out int lines, out double amount, out double paid);
                    Assert.Equal (5, lines);
                } finally {
                    printer.Disconnect ();
                }
            }
        }
    }
}
