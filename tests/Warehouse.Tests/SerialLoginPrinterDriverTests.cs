using System;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 021's serial printer with an operator login (SerialFiscalPrinterDriver): its models and
    /// commands are hidden strings, so the devices list leaves it out and the test connects it
    /// itself. Connecting wakes the printer with pairs of 0x55; with no ready answer the wake-up
    /// fails as a port fault, and the driver closes its port and stops at the hidden message.
    /// </summary>
    public class SerialLoginPrinterDriverTests
    {
        [Fact]
        public void ConnectWakesThePrinterWithPairsOf0x55AndClosesThePortWhenItDoesNotAnswer ()
        {
            using (var device = new FakeLoginPrinter ()) {
                var driver = (DriverBase<SerialDeviceConnector>) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("SerialFiscalPrinterDriver"), true);
                Assert.Throws<NullReferenceException> (() => driver.Connect (new ConnectParametersCollection {
                    [ConnectParameters.Port] = device.PortSetting, [ConnectParameters.Password] = "0123456789"
                }));
                Assert.True (device.WakeUps >= 2 && device.WakeUps % 2 == 0, device.WakeUps.ToString ());
                Assert.Empty (device.Frames);
                Assert.False (driver.Connector.IsConnected);
            }
        }
    }
}
