using System;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 021's printers driven through their maker's COM driver (OleCashReceiptPrinter: the NDIS-B06-L
    /// on a COM port number): listed with their settings; on a system with no such COM driver
    /// registered, connecting is refused with a critical hardware error and the printer takes no command.
    /// </summary>
    public class ComPrinterDriverTests
    {
        [Fact]
        public void TheComPrinterIsListedAndRefusesToConnectWithoutItsComDriver ()
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            DriverInfo listed = DriverInfo.GetByType ("SerialPortDriver5");
            Assert.Equal ("NDIS-B06-L", listed.SupportedDevices.Single ().Model);
            Assert.True ((listed.Purposes & DevicePurpose.CashReceiptPrinter) != 0);

            var printer = (ICashReceiptPrinterController) Activator.CreateInstance (listed.DriverType, true);
            var error = Assert.Throws<HardwareErrorException> (() => printer.Connect (new ConnectParametersCollection { [ConnectParameters.Port] = "COM3", [ConnectParameters.BaudRate] = 9600 }));
            Assert.Equal (HardwareErrorSeverity.Critical, error.Error.Severity);
            Assert.Throws<HardwareErrorException> (() => printer.OpenFiscal ());
        }
    }
}
