using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The customer displays of 021 on the stand-in display (FF clears, CR VT the upper line, CR VT LF
    /// the lower one): the line displays (SerialPrinterDriver on LineDisplayDriver and LineDisplayDriver2)
    /// and the VFD displays (GenericVFDDisplay on VFDDisplayBase and 030's CD5220DisplayEngine). Both name
    /// their models and settings by hidden strings, so the devices list leaves them out: the tests connect
    /// them themselves.
    /// </summary>
    public class CustomerDisplayDriverTests
    {
        static IExternalDisplayController Connect (string driverType, ConnectParametersCollection parameters)
        {
            var driver = (IExternalDisplayController) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (driverType), true);
            driver.Connect (parameters);
            return driver;
        }

        [Fact]
        public void ALineDisplayShowsItsLinesCutToTheLineWidthAndClears ()
        {
            using (var display = new FakeCustomerDisplay ()) {
                var driver = Connect ("SerialPrinterDriver", new ConnectParametersCollection {
                    [ConnectParameters.Port] = display.PortSetting,
                    [ConnectParameters.UseCustomLineWidth] = true, [ConnectParameters.CharsPerLine] = 12
                });
                try {
                    driver.Initialize ();
                    driver.DisplayUpperText ("Total");
                    driver.DisplayLowerText ("12.50 BGN to pay");
                    Eventually (() => display.Lower.Length > 0);
                    Assert.Equal ("Total", display.Upper);
                    Assert.Equal ("12.50 BGN to", display.Lower);

                    driver.DisplayClear ();
                    Eventually (() => display.Upper.Length == 0);
                    Assert.Equal ("", display.Upper + display.Lower);
                } finally {
                    driver.Disconnect ();
                }
            }
        }

        [Fact]
        public void AVfdDisplayShowsTheTotalOnItsLinesOfTheLogoLineWidth ()
        {
            using (var display = new FakeCustomerDisplay ()) {
                var driver = Connect ("Warehouse.Hardware.Obrarix.GenericVFDDisplay", new ConnectParametersCollection {
                    [ConnectParameters.Port] = display.PortSetting, [ConnectParameters.BaudRate] = 9600,
                    [ConnectParameters.PrintLogo] = true, [ConnectParameters.LineWidth] = 8
                });
                try {
                    driver.Initialize ();
                    driver.DisplayUpperText ("Total");
                    driver.DisplayLowerText ("12.50 BGN");
                    Eventually (() => display.Lower.Length >= 8);
                    Assert.Equal ("Total", display.Upper);
                    Assert.Equal ("12.50 BG", display.Lower);
                } finally {
                    driver.Disconnect ();
                }
            }
        }

        [Fact]
        public void TheCyrillicVfdDisplayShowsCyrillicTextInCodePage866 ()
        {
            using (var display = new FakeCustomerDisplay ()) {
                var driver = Connect ("Warehouse.Hardware.Obrarix.VFD600DGE", new ConnectParametersCollection { [ConnectParameters.Port] = display.PortSetting });
                try {
                    driver.Initialize ();
                    driver.DisplayUpperText ("Итого");
                    Eventually (() => display.Upper.Length >= 5);
                    Assert.Equal (new string (System.Text.Encoding.GetEncoding (866).GetBytes ("Итого").Select (b => (char) b).ToArray ()), display.Upper);
                } finally {
                    driver.Disconnect ();
                }
            }
        }

        static void Eventually (Func<bool> done)
        {
            for (int i = 0; i < 100 && !done (); i++)
                System.Threading.Thread.Sleep (20);
        }
    }
}
