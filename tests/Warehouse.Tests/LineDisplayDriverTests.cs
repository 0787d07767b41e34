using System;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The line displays of 021 (LineDisplayDriver on LineDisplayDriver2: FF clears, CR VT the upper
    /// line, CR VT LF the lower one) on the stand-in display. SerialPrinterDriver names its model and
    /// settings by hidden strings, so the devices list leaves it out: the test connects it itself.
    /// </summary>
    public class LineDisplayDriverTests
    {
        [Fact]
        public void TheLinesAreShownCutToTheLineWidthAndCleared ()
        {
            using (var display = new FakeCustomerDisplay ()) {
                var driver = (IExternalDisplayController) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("SerialPrinterDriver"), true);
                driver.Connect (new ConnectParametersCollection {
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

        static void Eventually (Func<bool> done)
        {
            for (int i = 0; i < 100 && !done (); i++)
                System.Threading.Thread.Sleep (20);
        }
    }
}
