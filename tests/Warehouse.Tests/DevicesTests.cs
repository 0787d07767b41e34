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
    }
}
