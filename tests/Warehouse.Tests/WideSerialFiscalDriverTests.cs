using System;
using System.Linq;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 021's wide-head serial fiscal printer (WideSerialFiscalDriver, on the Zeka-type protocol of
    /// UsnFiscalPrinter2) on the stand-in printer. Its models and settings are hidden strings, so the
    /// devices list leaves it out and the test connects it itself.
    /// </summary>
    public class WideSerialFiscalDriverTests
    {
        [Fact]
        public void ItsConnectStopsAtTheHiddenLocalizationCheckAndAStatusReadWakesThePrinterAndSendsItsFrameThenStopsAtTheHiddenLogText ()
        {
            using (var printer = new FakeZekaPrinter ()) {
                var driver = (IConnectableDevice) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("WideSerialFiscalDriver"), true);
                Exception error = Record.Exception (() => driver.Connect (new ConnectParametersCollection {
                    [ConnectParameters.Port] = printer.PortSetting, [ConnectParameters.BaudRate] = 115200, [ConnectParameters.VATNumber] = "BG123", [ConnectParameters.CashReceiptPrinterItemName] = "1", [ConnectParameters.CashReceiptPrinterCashDrawerOpeningEnabled] = false
                }));
                try {
                    Assert.True (error != null && printer.Frames.Length == 0, error?.ToString ());
                    Assert.NotNull (Record.Exception (() => ((ICashReceiptPrinterController) driver).GetStatus ()));
                    // The stand-in reads the frame on its own thread, which may lag the driver's failure under load.
                    System.Threading.SpinWait.SpinUntil (() => printer.Frames.Length > 0, 5000);
                    byte [] frame = printer.Frames.Single ();
                    Assert.Equal (new byte [] { 0x02, 0x23, 32 }, frame.Take (3));
                } finally {
                    driver.Disconnect ();
                }
            }
        }
    }
}
