using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Component.Documenting;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix.PrintServer;
using Warehouse.Presentation;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The add-ins the host makes: the print server's settings and licence
    /// consumer, the Obrarix picture resources, the label templates and the FP-101SCG fiscal
    /// printer driver; then the rules they rest on.
    /// </summary>
    public class AddinHostTests : UnlicensedTests
    {
        static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

        [Fact]
        public void ThePrintServerSettingsStartAtTheirDefaultsAndAreReadBackFromTheDatabase ()
        {
            database = PresentationTests.ConnectNewDatabase ("addinhost-printserver");
            var first = (PrintServerConfiguration) new InMemoryConfigurationHolder ().Addins [typeof (PrintServerConfiguration)];
            Assert.False (first.PrintServerEnabled);
            Assert.Equal ("1", first.PrintServerLogicalAddress);
            Assert.Equal (3, first.PrintServerPollInterval);

            first.PrintServerEnabled = true;
            first.PrintServerLogicalAddress = "7";
            first.PrintServerPollInterval = 10;

            var second = (PrintServerConfiguration) new InMemoryConfigurationHolder ().Addins [typeof (PrintServerConfiguration)];
            Assert.True (second.PrintServerEnabled);
            Assert.Equal ("7", second.PrintServerLogicalAddress);
            Assert.Equal (10, second.PrintServerPollInterval);
            Assert.Equal ("10", BusinessDomain.DataAccessProvider.GetConfigurationByKey ("PrintServerPollInterval"));
        }

        [Fact]
        public void ThePrintServerIsAmongTheLicenceConsumersAndNotLicensedWithoutALicence ()
        {
            ILicenseConsumer consumer = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "LicenseConsumerInfo");
            consumer.Reinit ();
            Assert.Equal (LicenseConsumerStatus.Invalid, consumer.Status);
            Assert.Same (consumer, typeof (PrintServerConfiguration).GetMethod ("GetLicenseConsumer", BindingFlags.Static | BindingFlags.NonPublic).Invoke (null, null));
        }

        [Fact]
        public void TheStartOffersTheObrarixPicturesToTheFormsPictures ()
        {
            foreach (IStartupLauncher launcher in AddinManager.GetExtensionObjects<IStartupLauncher> ("/Warehouse/Presentation/StartUp", false)
                .Where (l => l.GetType ().Name == "PictureResourcesLauncher"))
                launcher.Launch (status => { });

            Assert.Contains ("Warehouse.Presentation.Resources.Hardware.Obrarix.", Picture.ResourceSources);
            Assert.Contains ("Warehouse.Presentation.Resources.Hardware.Obrarix.signatureP.", Picture.ResourceSources);
        }

        [Fact]
        public void ALabelTemplateIsStoredInTheDatabaseAndFoundByItsNameAfterTheCacheIsDropped ()
        {
            database = PresentationTests.ConnectNewDatabase ("addinhost-labels");
            Type labels = warehouse.GetType ("LabelTemplate");
            // the templates an earlier test read from its own database are still cached
            labels.GetMethod ("InvalidateCache").Invoke (null, null);
            object template = Activator.CreateInstance (labels);
            labels.GetProperty ("Name").SetValue (template, "Shelf");
            labels.GetProperty ("PixelWidth").SetValue (template, 400);
            labels.GetMethod ("CommitChanges").Invoke (template, null);
            labels.GetMethod ("InvalidateCache").Invoke (null, null);

            object stored = labels.GetMethod ("FindByName").Invoke (null, new object [] { "Shelf" });
            Assert.Equal (400, labels.GetProperty ("PixelWidth").GetValue (stored));
            Assert.Equal (128, labels.GetProperty ("PixelHeight").GetValue (stored));
            Assert.Null (labels.GetMethod ("FindByName").Invoke (null, new object [] { "shelf" }));

            labels.GetMethod ("Delete").Invoke (stored, null);
            labels.GetMethod ("InvalidateCache").Invoke (null, null);
            Assert.Empty ((System.Collections.IEnumerable) labels.GetMethod ("GetAll").Invoke (null, null));
        }

        // The FP-101SCG driver sits on the CL printer licence wrapper: without a licence a receipt
        // takes five items, each below a price of 10 and a quantity of 3.
        [Fact]
        public void TheFp101PrinterIsListedAndSellsWithinTheUnlicensedLimits ()
        {
            IAddinDriver listed = AddinManager.GetExtensionObjects<IAddinDriver> ("/Warehouse/Business/Drivers", false)
                .Single (d => d.GetType ().Name == "NarrowPaperDriver");
            Assert.Equal (new [] { "1.0SCG", "1.0" }, listed.GetSupportedDevices ().Select (i => i.Model));
            var printer = (ICashReceiptPrinterController) listed;
            using (var device = new FakeIclPrinter ()) {
                printer.Connect (new ConnectParametersCollection { { ConnectParameters.Port, "socket://127.0.0.1:" + device.Port } });
                printer.Initialize ();
                try {
                    printer.OpenFiscal ();
                    Assert.Throws<HardwareErrorException> (() => printer.AddItem ("1", "Cheese", 1, "pcs", 10, 0, 0, FiscalPrinterTaxGroup.A));
                    Assert.Throws<HardwareErrorException> (() => printer.AddItem ("2", "Apples", 3, "kg", 1, 0, 0, FiscalPrinterTaxGroup.A));
                    for (int i = 0; i < 5; i++)
                        printer.AddItem ("3", "Bread", 2, "pcs", 1.5, 0, 0, FiscalPrinterTaxGroup.A);
                    var sixth = Assert.Throws<HardwareErrorException> (() => printer.AddItem ("3", "Bread", 1, "pcs", 1.5, 0, 0, FiscalPrinterTaxGroup.A));
                    Assert.Equal ("Exceeded Fiscal printer attempts count", sixth.Error.Errors.Single ());

                    printer.GetFiscalReceiptStatus (true, out bool opened, out int lines, out double amount, out _);
                    Assert.True (opened);
                    Assert.Equal (5, lines);
                    Assert.Equal (15, amount, 2);
                } finally {
                    ((IDisposable) printer).Dispose ();
                }
            }
        }

        [Fact]
        public void AConfigurationAddinWhoseSettingsFailToLoadIsLeftOutAndTheOthersLoad ()
        {
            // the kiosk's settings name their stored keys by hidden strings
            var config = new InMemoryConfigurationHolder ();
            Assert.DoesNotContain (warehouse.GetType ("KioskConfiguration"), config.Addins.Keys);
            Assert.Contains (typeof (PrintServerConfiguration), config.Addins.Keys);
        }
    }
}
