using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Xunit;

namespace Warehouse.Tests
{
    // The add-in engine hooks every assembly load while it starts, so it starts with no other test running.
    [CollectionDefinition ("AddinHost", DisableParallelization = true)]
    public class AddinHostCollection
    {
    }

    [Collection ("AddinHost")]
    public class DevicesTests
    {
        // Mono's serial port sets the modem lines when it opens, which a pseudo-terminal refuses,
        // so a fake serial device can't stand in here; the test stops at what the host reads.
        [Fact]
        public void AddinHostListsTheSerialCustomerDisplayDriverWithItsModelsAndSettings ()
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins-" + System.Guid.NewGuid ()));

            IAddinDriver driver = AddinManager.GetExtensionObjects<IAddinDriver> ("/Warehouse/Business/Drivers")
                .Single (d => d.GetSupportedDevices ().Any (i => i.Model == "EAMp rev 3.03.03"));

            Assert.IsAssignableFrom<IExternalDisplayController> (driver);
            Assert.Equal (3, driver.GetSupportedDevices ().Length);
            Assert.Equal (9600, driver.GetAttributes () ["Default baud rate"]);
            Assert.Equal (20, ((IExternalDisplayController) driver).DisplayCharsPerLine);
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
    }
}
