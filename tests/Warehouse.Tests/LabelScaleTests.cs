using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Warehouse.Stubs;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The label scales of 021 on ConnectorDriverBase (030) and ElectronicScaleBase, connected to the
    /// stand-in label scales on loopback sockets and handed an item as the scale export does.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class LabelScaleTests : UnlicensedTests
    {
        public LabelScaleTests ()
        {
            Application.Init ();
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
                    connected.SetItemInScale ("1", "Cheese", 12.34, "42", "", null);
                } finally {
                    connected.Disconnect ();
                }

                Assert.Equal (("1234", "Cheese\nИзгот: 14.12\n2026"), scale.Items ["1234567"]);
                // a PLU shorter than seven characters is kept whole
                Assert.Equal ("1234", scale.Items ["42"].Price);
            }
        }

        /// <summary>The Mercury-183 scale (EthernetScaleDriver), set up in Edit > Devices.</summary>
        [Fact]
        public void AnItemHandedToTheBinaryLabelScaleArrivesWithItsNameWrappedToTheLineWidthInItsCodePage ()
        {
            using (var scale = new FakeBinaryLabelScale ())
            using (var dialog = new ChooseEditDevice ()) {
                AnswerNext (d => {
                    Find<Entry> (d, "txtName").Text = "Mercury scale";
                    Find<ComboBox> (d, "cboDriver").SetSelection (DriverInfo.GetAll ().Single (i => i.Name == "EthernetScaleDriver").DriverType.FullName);
                    Assert.Equal ("30", Find<Entry> (d, "txtItemTextCharsPerLine").Text);
                    Assert.Equal ("1251", Find<Entry> (d, "txtEncodingCodePage").Text);
                    Find<Entry> (d, "txtItemTextCharsPerLine").Text = "10";
                    Find<CheckButton> (d, "chkElectronicScale").Active = true;
                    Find<Entry> (d, "txtNetworkAddress").Text = "127.0.0.1";
                    Assert.Equal ("2100", Find<Entry> (d, "txtNetworkPort").Text);
                    Find<Entry> (d, "txtNetworkPort").Text = scale.Port.ToString ();
                    Find<Button> (d, "btnOK").Click ();
                });
                Find<Button> (dialog.DialogControl, "btnNew").Click ();

                var connected = (IElectronicScaleController) BusinessDomain.DeviceManager.ConnectDevice (Device.GetAll ().Single (d => d.Name == "Mercury scale"));
                try {
                    connected.SetItemInScale ("A-1234567", "Сирене бяло краве", 12.34, "2712345", "", null);
                } finally {
                    connected.Disconnect ();
                }

                Assert.Equal ("00001234", scale.Items ["034567"].Price);
                Assert.Equal (new [] { "Сирене", "бяло краве" }, scale.Items ["034567"].Lines);
            }
        }

        /// <summary>The Obrarix Scale 1.0 (EthernetScaleDriver6) on UDP; its settings are hidden strings, so the devices list leaves it out and the test connects it itself.</summary>
        [Fact]
        public void AnItemHandedToTheUdpLabelScaleArrivesUnderItsPlu ()
        {
            using (var scale = new FakeUdpLabelScale ()) {
                var driver = (IElectronicScaleController) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("EthernetScaleDriver6"), true);
                driver.Connect (new ConnectParametersCollection { [ConnectParameters.NetworkAddress] = "127.0.0.1", [ConnectParameters.NetworkPort] = scale.Port });
                try {
                    driver.SetItemInScale ("P-17", "Cheese", 12.34, "2101234", "", null);
                } finally {
                    driver.Disconnect ();
                }

                Assert.Equal ((1234, "Cheese", 1234), scale.Items [17]);
            }
        }
    }
}
