using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The fiscal manager (007) as the program joins it: its main menu item, its dialog, and the
    /// command panels of DeviceCommandRegistry run on the printer the device manager connects (the
    /// 021 driver on the stand-in fiscal printer). Every panel's error part and the dialog name
    /// their titles and layout by hidden strings, so no panel is made by its constructor: the tests
    /// run each panel's execute hook on an instance made without it, as the dialog's Execute does.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class FiscalManagerTests : UnlicensedTests
    {
        static DeviceManager Manager => BusinessDomain.DeviceManager;
        static readonly Assembly Library = typeof (BusinessDomain).Assembly;
        static readonly Type Launcher = Library.GetType ("MenuLauncher");
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public FiscalManagerTests ()
        {
            Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("fiscal-manager");
            Manager.DisconnectDevices ();
        }

        public override void Dispose ()
        {
            Manager.DisconnectDevices ();
            base.Dispose ();
        }

        static Dictionary<DeviceCommands, Type> Panels () =>
            (Dictionary<DeviceCommands, Type>) Library.GetType ("DeviceCommandRegistry").GetMethod ("GetCommandTypes").Invoke (null, null);

        /// <summary>Runs the panel registered for <paramref name="key"/> on the connected device as Execute does, with the command its constructor names.</summary>
        static object [] Execute (DeviceCommands key, DeviceCommands command, params object [] parameters)
        {
            Type type = Panels () [key];
            object panel = FormatterServices.GetUninitializedObject (type);
            GC.SuppressFinalize (panel);
            Library.GetType ("DeviceCommandTable").GetField ("command", Hidden).SetValue (panel, command);
            object target = Manager.SalesDataControllerDriver ?? Manager.CashReceiptPrinterDriver;
            MethodInfo handler = type.GetMethod ("CallObjectHandler", Hidden);
            Manager.TryDeviceCommand (() => {
                try {
                    handler.Invoke (panel, new [] { target, parameters });
                } catch (TargetInvocationException ex) {
                    ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
                }
            }, false, true);
            return parameters;
        }

        static double XReportTotal ()
        {
            Manager.CashReceiptPrinterDriver.DailyXReport (false, out _, out Dictionary<FiscalPrinterTaxGroup, double> amounts);
            return amounts.Values.Sum ();
        }

        [Fact]
        public void TheMenuItemOpensTheDialogOnlyWithAPrinterAndStopsAtTheHiddenNames ()
        {
            FrmMain main = new FrmMain ();
            IMenuLauncher launcher = AddinManager.GetExtensionObjects<IMenuLauncher> ("/Warehouse/Presentation/Menu").Single (l => l.GetType () == Launcher);
            // The item is put after a menu item named by a hidden string.
            Exception error = Assert.ThrowsAny<Exception> (() => launcher.Initialize (main));
            Assert.Contains ("ResourceStrings", error.StackTrace);
            Launcher.GetField ("mainForm", Hidden).SetValue (launcher, main);
            MethodInfo restrict = Launcher.GetMethod ("OnRestrictionsReloaded", Hidden);
            MethodInfo open = Launcher.GetMethod ("OnFiscalManagerActivated", Hidden);
            var deviceErrors = new List<HardwareErrorException> ();
            EventHandler<HandleHardwareErrorArgs> handler = (sender, args) => deviceErrors.Add (args.Exception);
            Manager.HardwareErrorMessage += handler;
            try {
                // No printer: the item is restricted (it is found by its hidden name) and the
                // dialog is not opened, the missing printer is a device error.
                error = Assert.Throws<TargetInvocationException> (() => restrict.Invoke (launcher, new object [] { null, EventArgs.Empty }));
                Assert.Contains ("ResourceStrings", error.InnerException.StackTrace);
                open.Invoke (null, new object [] { null, EventArgs.Empty });
                Assert.Single (deviceErrors);

                using (var printer = new FakeIclPrinter ()) {
                    DeviceManagerTests.AddDevice ("NarrowPaperDriver", DevicePurpose.CashReceiptPrinter, printer.PortSetting);
                    restrict.Invoke (launcher, new object [] { null, EventArgs.Empty });
                    // The dialog is made and stops at its layout's hidden name.
                    error = Assert.Throws<TargetInvocationException> (() => open.Invoke (null, new object [] { null, EventArgs.Empty }));
                    Assert.Contains ("FiscalManagerDialog", error.InnerException.StackTrace);
                    Assert.Contains ("ResourceStrings", error.InnerException.StackTrace);
                    Assert.Single (deviceErrors);
                }
                // The layout shipped for it holds every widget the dialog looks up.
                Type dialog = Library.GetType ("FiscalManagerDialog");
                var layout = new Glade.XML (Library, "FiscalManagerDialog.glade", null, null);
                Assert.All (dialog.GetFields (Hidden).Where (f => f.IsDefined (typeof (Glade.WidgetAttribute))), f => Assert.IsAssignableFrom (f.FieldType, layout.GetWidget (f.Name)));
            } finally {
                Manager.HardwareErrorMessage -= handler;
                main.Window.Destroy ();
            }
        }

        [Fact]
        public void EveryRegisteredCommandHasAPanelTheDialogCanMakeAndANameOrIsLeftOut ()
        {
            Type table = Library.GetType ("DeviceCommandTable");
            Assert.All (Panels ().Values, panel => {
                Assert.True (table.IsAssignableFrom (panel), panel.Name);
                Assert.NotNull (panel.GetConstructor (Type.EmptyTypes));
            });
            Assert.Equal ("Daily xreport", Translator.GetCommandName (DeviceCommands.DailyXReport));
            // The dialog leaves out a command of the driver that has no name.
            Assert.Throws<ArgumentOutOfRangeException> (() => Translator.GetCommandName ((DeviceCommands) 100000));
        }

        [Fact]
        public void TheNonFiscalTestDailyReportsAndCashStepRunOnTheConfiguredPrinterAndTheTestReceiptStopsAtTheLicenceLimit ()
        {
            using (var printer = new FakeIclPrinter ()) {
                DeviceManagerTests.AddDevice ("NarrowPaperDriver", DevicePurpose.CashReceiptPrinter, printer.PortSetting);

                // The non-fiscal test: seven lines of twenty letters, A to G.
                Execute (DeviceCommands.NonFiscalTest, DeviceCommands.FiscalNonFiscalPrintTest);
                Assert.Equal ("ABCDEFG".Select (c => new string (c, 20)), printer.NonFiscalLines.Select (line => line.Trim ()));

                // Four items at 0.01 to 0.04, quantities 1 to 4: unlicensed, the driver sells no
                // quantity over 2, so the receipt stops at the third item, unclosed.
                var limit = Assert.Throws<HardwareErrorException> (() => Execute (DeviceCommands.FiscalSaleTest, DeviceCommands.FiscalReceiptTest));
                Assert.Contains ("ClPrinterDriver", limit.StackTrace);
                Assert.Equal (0, printer.ReceiptNumber);
                Assert.Equal (0.05, XReportTotal (), 2);

                // The X report, then the Z report that closes the day.
                Execute (DeviceCommands.DailyReports, DeviceCommands.DailyReports);
                Assert.Equal (0, XReportTotal (), 2);

                // 111 put in and taken out again: the device takes both and the drawer ends as it was.
                Execute (DeviceCommands.RegisterCash, DeviceCommands.USNSale);
                Assert.Equal (0, printer.Cash, 2);
            }
        }

        [Fact]
        public void ACommandRunsTheDriverMethodTaggedWithItAndTheDevicesErrorReachesTheCaller ()
        {
            using (var printer = new FakeIclPrinter ()) {
                DeviceManagerTests.AddDevice ("NarrowPaperDriver", DevicePurpose.CashReceiptPrinter, printer.PortSetting);
                // The date panel runs SetDateTime, which the stand-in does not know.
                var error = Assert.Throws<HardwareErrorException> (() => Execute (DeviceCommands.ReceiptFooterSettings, DeviceCommands.SetDateTime, DateTime.Now));
                Assert.Equal (DeviceCommands.SetDateTime, error.Error.DeviceCommand);
                Assert.NotEmpty (Manager.CashReceiptPrinterDriver.LastErrorState.Errors);
            }
        }

        [Fact]
        public void AParameterIsCheckedAgainstItsTypeAndAnEmptyOneGoesAsNoValue ()
        {
            Type editor = Library.GetType ("TextSettingItem");
            object amount = Activator.CreateInstance (editor, typeof (double), "Amount");
            Entry entry = (Entry) ((HBox) editor.GetMethod ("GetContainer").Invoke (amount, null)).Children [0];
            bool Validate () => (bool) editor.GetMethod ("Validate").Invoke (amount, new object [] { true, true });

            entry.Text = "abc";
            Assert.False (Validate ());
            entry.Text = "12";
            Assert.True (Validate ());
            Assert.Equal (12d, editor.GetMethod ("GetValue").Invoke (amount, null));
            // The panel's check lets an empty setting through, and the command gets no value for it.
            entry.Text = string.Empty;
            Assert.True (Validate ());
            Assert.Null (editor.GetMethod ("GetValue").Invoke (amount, null));
        }
    }
}
