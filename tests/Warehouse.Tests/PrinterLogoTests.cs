using System;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The logo upload of the ICL-type printers (ICLPrinter.SetGraphicalLogoBitmap, called by the
    /// Obrarix 20K driver SerialFiscalPrinterDriver7 and the two drivers on it), on a printer set up
    /// in the devices list and connected to the stand-in ICL printer.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class PrinterLogoTests : UnlicensedTests
    {
        public PrinterLogoTests ()
        {
            Gtk.Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("printerlogo");
        }

        static string Picture (int width, int height)
        {
            string file = Path.Combine (Path.GetTempPath (), $"logo-{width}x{height}-{Guid.NewGuid ():N}.png");
            using (var picture = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, width, height)) {
                picture.Fill (0x000000ff);
                picture.Save (file, "png");
            }
            return file;
        }

        [Fact]
        public void ALogoLargerThanThePrintersIsRefusedAndOneThatFitsStopsAtTheHiddenRowSeparator ()
        {
            using (var printer = new FakeIclPrinter ()) {
                Device device = DeviceManagerTests.AddDevice ("SerialFiscalPrinterDriver7", DevicePurpose.CashReceiptPrinter, printer.PortSetting);
                var driver = (CashReceiptPrinterBase<SerialDeviceConnector>) BusinessDomain.DeviceManager.ConnectDevice (device);
                string large = Picture (440, 10), fitting = Picture (400, 2);
                try {
                    Assert.Contains (DeviceCommands.SetGraphicalLogoBitmap, driver.SupportedCommands);
                    var refused = Assert.Throws<HardwareErrorException> (() => driver.SetGraphicalLogoBitmap (large));
                    Assert.Equal (DeviceCommands.SetGraphicalLogoBitmap, refused.Error.DeviceCommand);
                    Exception hidden = Record.Exception (() => driver.SetGraphicalLogoBitmap (fitting));
                    Assert.NotNull (hidden);
                    Assert.IsNotType<HardwareErrorException> (hidden);
                } finally {
                    BusinessDomain.DeviceManager.DisconnectDevice (driver);
                    File.Delete (large);
                    File.Delete (fitting);
                }
            }
        }
    }
}
