using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The Mercury-183 label scale (021's EthernetScaleDriver), connected by the device manager to the
    /// stand-in binary label scale and handed an item as the scale export does.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class EthernetScaleDriverTests : UnlicensedTests
    {
        public EthernetScaleDriverTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("binarylabelscale");
        }

        [Fact]
        public void AnItemHandedToTheScaleArrivesUnderItsPluWithItsPriceAndItsNameWrappedToTheLineWidth ()
        {
            using (var scale = new FakeBinaryLabelScale ()) {
                DriverInfo driver = DriverInfo.GetAll ().Single (d => d.Name == "EthernetScaleDriver");
                Device device = new Device {
                    Name = "Mercury scale", Driver = driver.DriverType.FullName, Purpose = DevicePurpose.ElectronicScale,
                    Parameters = {
                        [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = scale.Port,
                        [ConnectParameters.ItemTextCharsPerLine] = 10, [ConnectParameters.ItemTextLines] = 4,
                        [ConnectParameters.EncodingCodePage] = 1251
                    }
                }.CommitChanges ();
                var connected = (IElectronicScaleController) BusinessDomain.DeviceManager.ConnectDevice (device);
                try {
                    connected.SetItemInScale ("A-1234567", "Сирене бяло краве", 12.34, "2712345", "", null);
                } finally {
                    connected.Disconnect ();
                }

                Assert.Equal ("00001234", scale.Items ["034567"].Price);
                Assert.Equal (new [] { "Сирене", "бяло краве" }, scale.Items ["034567"].Lines);
            }
        }
    }
}
