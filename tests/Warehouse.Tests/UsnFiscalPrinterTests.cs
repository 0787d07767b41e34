using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The USN printers of 021 (FiscalSerialDriver on FiscalPrinterDriver5, Driver.Fiscal.Obrarix.cs) on the
    /// stand-in printer, and 007's USN test receipts on them. The driver names its models and settings by hidden
    /// strings, so the devices list leaves it out: the tests connect it themselves (its Connect initializes it).
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class UsnFiscalPrinterTests : UnlicensedTests
    {
        static readonly Assembly Library = typeof (BusinessDomain).Assembly;

        static ICashReceiptPrinterController Connect (FakeUsnPrinter printer)
        {
            var driver = (ICashReceiptPrinterController) Activator.CreateInstance (Library.GetType ("FiscalSerialDriver"), true);
            driver.Connect (new ConnectParametersCollection {
                [ConnectParameters.Port] = printer.PortSetting, [ConnectParameters.DeviceCommandPrefix] = printer.Prefix
            });
            return driver;
        }

        /// <summary>Runs a 007 command panel's execute hook on the driver, as the fiscal manager's Execute does.</summary>
        static void Execute (string panelType, object driver)
        {
            Type type = Library.GetType (panelType);
            object panel = FormatterServices.GetUninitializedObject (type);
            GC.SuppressFinalize (panel);
            BusinessDomain.DeviceManager.TryDeviceCommand (() => {
                try {
                    type.GetMethod ("CallObjectHandler", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (panel, new [] { driver, new object [0] });
                } catch (TargetInvocationException ex) {
                    ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
                }
            });
        }

        [Fact]
        public void AUsnSaleAndAReturnReachThePrinterUnderTheirNumbers ()
        {
            using (var printer = new FakeUsnPrinter ("1")) {
                ICashReceiptPrinterController driver = Connect (printer);
                try {
                    driver.OpenFiscalUSNSale ("USN-0001");
                    driver.AddItem ("B1", "Bread", 2, "pcs", 1.5, 20, 0, FiscalPrinterTaxGroup.A);
                    driver.Payment (3, BasePaymentType.Cash);
                    driver.CloseFiscal (out _);

                    driver.OpenFiscalUSNReturn ("USN-0002", "USN-0001", new DateTime (2026, 12, 14), "FM01");
                    driver.AddItem ("B1", "Bread", 1, "pcs", 1.5, 20, 0, FiscalPrinterTaxGroup.B);
                    driver.Payment (1.5, BasePaymentType.Cash);
                    driver.CloseFiscal (out _);

                    Assert.Null (printer.Open);
                    Assert.Equal (2, printer.Closed.Count);
                    // Quantity in thousandths, price in hundredths, then '1', the tax index, "00" and the name.
                    Assert.Equal (new [] { "USN-00012000\x1F" + "150" + "11" + "00Bread" }, printer.Closed [0].Lines);
                    Assert.Equal (new [] { "00000000300" }, printer.Closed [0].Payments);
                    Assert.False (printer.Closed [0].Return);
                    Assert.True (printer.Closed [1].Return);
                    // The original receipt's date goes out as yyMMdd, the form the protocol takes for dates.
                    Assert.EndsWith ("0USN-0001\x1F" + "261214" + "FM01", printer.Closed [1].Header);
                    Assert.Equal (new [] { "USN-00021000\x1F" + "150" + "12" + "00Bread" }, printer.Closed [1].Lines);
                } finally {
                    BusinessDomain.DeviceManager.DisconnectDevice (driver);
                }
            }
        }

        [Fact]
        public void The007UsnTestReceiptsReadTheSerialNumberAndStopAtTheLicenceLimitOrAHiddenName ()
        {
            using (var printer = new FakeUsnPrinter ()) {
                ICashReceiptPrinterController driver = Connect (printer);
                try {
                    // FiscalUsnTestCommand opens a USN sale under the serial number and sells ten: unlicensed,
                    // the driver sells no quantity over 2, so nothing reaches the printer.
                    var limit = Assert.Throws<HardwareErrorException> (() => Execute ("FiscalUsnTestCommand", driver));
                    Assert.Equal ("DevicesUnlicensedErrorItemQuantity", limit.Error.Errors [0]);
                    Assert.Null (printer.Open);

                    // FiscalSaleCommand and TaxGroupSaleCommand name their sale number and items by hidden strings.
                    foreach (string panel in new [] { "FiscalSaleCommand", "TaxGroupSaleCommand" }) {
                        Exception hidden = Assert.ThrowsAny<Exception> (() => Execute (panel, driver));
                        Assert.IsNotType<HardwareErrorException> (hidden);
                    }
                    Assert.Empty (printer.Closed);
                } finally {
                    BusinessDomain.DeviceManager.DisconnectDevice (driver);
                }
            }
        }
    }
}
