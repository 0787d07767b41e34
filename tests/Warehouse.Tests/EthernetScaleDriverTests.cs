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
    /// The Mercury-183 label scale (021's EthernetScaleDriver), set up in Edit > Devices, connected by the
    /// device manager to the stand-in binary label scale and handed an item as the scale export does.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class EthernetScaleDriverTests : UnlicensedTests
    {
        public EthernetScaleDriverTests ()
        {
            Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("binarylabelscale");
        }

        [Fact]
        public void AnItemHandedToTheScaleArrivesUnderItsPluWithItsPriceAndItsNameWrappedToTheLineWidth ()
        {
            using (var scale = new FakeBinaryLabelScale ())
            using (var dialog = new ChooseEditDevice ()) {
                AnswerNext (d => {
                    Find<Entry> (d, "txtName").Text = "Mercury scale";
                    Find<ComboBox> (d, "cboDriver").SetSelection (DriverInfo.GetAll ().Single (i => i.Name == "EthernetScaleDriver").DriverType.FullName);
                    Assert.Equal ("30", Find<Entry> (d, "txtItemTextCharsPerLine").Text);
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
                    connected.SetItemInScale ("A-1234567", "White cow cheese", 12.34, "2712345", "", null);
                } finally {
                    connected.Disconnect ();
                }

                Assert.Equal ("00001234", scale.Items ["034567"].Price);
                Assert.Equal (new [] { "White cow", "cheese" }, scale.Items ["034567"].Lines);
            }
        }
    }
}
