using System;
using System.Linq;
using System.Reflection;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The access control of 025: its settings dialog, the start-up launcher that starts the monitor
    /// once a workstation is initialized, and the monitor that sends the users of a finished sale to
    /// the access controllers, which the licence keeps off while the program is unlicensed.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class AccessControlTests : UnlicensedTests
    {
        static readonly Assembly program = typeof (BusinessDomain).Assembly;

        static object Settings => BusinessDomain.AppConfiguration.Addins [program.GetType ("AccessControlConfiguration")];

        static object Setting (string name) => Settings.GetType ().GetProperty (name).GetValue (Settings);

        static object MonitorTimer => program.GetType ("AccessControlMonitor").GetField ("accessControlTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue (null);

        static void StopMonitor () => program.GetType ("AccessControlMonitor").GetMethod ("Stop").Invoke (null, null);

        /// <summary>Keeps the handlers of BusinessDomain's start-up events; the action it gives puts them back, so a launcher's handlers end with its test.</summary>
        internal static System.Action KeepDomainEvents ()
        {
            FieldInfo [] events = new [] { "ChangingDatabase", "WorkstationInitialized", "Deinitialized" }
                .Select (name => typeof (BusinessDomain).GetField (name, BindingFlags.NonPublic | BindingFlags.Static)).ToArray ();
            object [] kept = events.Select (e => e.GetValue (null)).ToArray ();
            return () => {
                for (int i = 0; i < events.Length; i++)
                    events [i].SetValue (null, kept [i]);
            };
        }

        public AccessControlTests ()
        {
            Application.Init ();
            database = PresentationTests.ConnectNewDatabase ("accesscontrol");
        }

        public override void Dispose ()
        {
            StopMonitor ();
            base.Dispose ();
        }

        [Fact]
        public void TheSetupDialogKeepsTheAddressAndIntervalAndStartsTheMonitorAfterTheLicenceNotice ()
        {
            var dialog = (DialogBase) Activator.CreateInstance (program.GetType ("AccessControlManagerSetupDialog"), true);
            bool noticeShown = false;
            AnswerNext (d => {
                Assert.False (Find<Entry> (d, "txtLogicalAddress").Sensitive);
                Find<CheckButton> (d, "chkEnable").Active = true;
                Assert.True (Find<Entry> (d, "txtLogicalAddress").Sensitive);
                Find<Entry> (d, "txtLogicalAddress").Text = "12";
                Find<ComboBox> (d, "cboScanInterval").SetSelection (600);
                AnswerNext (notice => { noticeShown = true; notice.Respond (ResponseType.Ok); });
                Find<Button> (d, "btnOK").Click ();
            });
            Assert.Equal (ResponseType.Ok, dialog.Run ());
            dialog.Dispose ();

            Assert.True (noticeShown);
            Assert.Equal ((true, 12L, 600), ((bool) Setting ("AccessControlManagerEnabled"), (long) Setting ("AccessControlManagerLogicalAddress"), (int) Setting ("AccessControlManagerPollInterval")));
            Assert.NotNull (MonitorTimer);
        }

        [Fact]
        public void TheStartupStartsTheMonitorWhenEnabledAndUnlicensedAFinishedSaleSendsNoCard ()
        {
            Settings.GetType ().GetProperty ("AccessControlManagerEnabled").SetValue (Settings, true);
            System.Action restore = KeepDomainEvents ();
            try {
                LaunchAndFinishASale ();
            } finally {
                restore ();
            }
        }

        void LaunchAndFinishASale ()
        {
            IStartupLauncher launcher = AddinManager.GetExtensionObjects<IStartupLauncher> ("/Warehouse/Presentation/StartUp").Single (l => l.GetType ().Name == "StartupLauncher2");
            launcher.Launch (null);
            Assert.True (BusinessDomain.OnDatabaseConnected ());
            Assert.NotNull (MonitorTimer);

            bool scanAsked = false;
            EventHandler shown = (sender, args) => scanAsked = true;
            DialogBase.DialogShown += shown;
            try {
                var sale = new Sale ();
                var detail = new SaleDetail { ItemCode = "C1", ItemName = "Pool pass", Quantity = 1, PriceOut = 5 };
                detail.SetPropertyValue ("AccessControlUsersToCardReader", null);
                sale.Details.Add (detail);
                BusinessDomain.DeviceManager.FinalizeOperation (new FinalizeOperationOptions { Sale = sale, Action = FinalizeAction.SendUsersToCardReader });
            } finally {
                DialogBase.DialogShown -= shown;
            }
            Assert.False (scanAsked);

            Settings.GetType ().GetProperty ("AccessControlManagerEnabled").SetValue (Settings, false);
            Assert.True (BusinessDomain.OnDatabaseConnected ());
            Assert.Null (MonitorTimer);
        }
    }
}
