using System;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 021's serial driver of the POSTEK WP638DT (ErrorHandlingSerialDriver), which opens its port
    /// itself: listed with its serial settings, connected to a stand-in on its port setting, and a
    /// port that cannot be opened turned into a hardware error with the port closed.
    /// </summary>
    public class ErrorHandlingSerialDriverTests
    {
        [Fact]
        public void ItIsListedOpensItsPortAndReportsAPortThatCannotBeOpened ()
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
            DriverInfo listed = DriverInfo.GetByType ("ErrorHandlingSerialDriver");
            Assert.Equal ("POSTEK WP638DT", listed.SupportedDevices.Single ().ToString ());
            Assert.Equal (typeof (SerialDeviceConnector), listed.ConnectorType);

            var driver = (DriverBase<SerialDeviceConnector>) Activator.CreateInstance (listed.DriverType, true);
            using (var device = new FakeKitchenPrinter ()) {
                driver.Connect (new ConnectParametersCollection { [ConnectParameters.Port] = device.PortSetting });
                Assert.True (driver.Connector.IsConnected);
                driver.Disconnect ();
            }

            var error = Assert.Throws<HardwareErrorException> (() => driver.Connect (new ConnectParametersCollection { [ConnectParameters.Port] = "/dev/null" }));
            Assert.Contains ("device-not-connected", error.Message);
            Assert.False (driver.Connector.IsConnected);
        }
    }
}
