using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The label scales of 021 on ConnectorDriverBase (030), connected by the device manager to the
    /// stand-in label scale on a loopback socket and handed an item as the scale export does.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class LabelScaleTests : UnlicensedTests
    {
        public LabelScaleTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("labelscales");
        }

        [Fact]
        public void AnItemHandedToTheLabelScaleIsKeptUnderItsPluWithItsPriceAndText ()
        {
            using (var scale = new FakeLabelScale ()) {
                DriverInfo driver = DriverInfo.GetAll ().Single (d => d.Name == "EthernetPrinterDriver6");
                Assert.True (driver.IsElectronicScaleProgrammingDriver);
                Device device = new Device {
                    Name = "Label scale", Driver = driver.DriverType.FullName, Purpose = DevicePurpose.ElectronicScale,
                    Parameters = { [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = scale.Port }
                }.CommitChanges ();
                var connected = (IElectronicScaleController) BusinessDomain.DeviceManager.ConnectDevice (device);
                try {
                    connected.SetItemInScale ("1", "Cheese", 12.34, "1234567", "14.12`2026", null);
                } finally {
                    connected.Disconnect ();
                }

                Assert.Equal (("1234", "Cheese\nИзгот: 14.12\n2026"), scale.Items ["1234567"]);
            }
        }
    }
}
