using System;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The Hub's offline mode over the replica mirror (AppAccessManager): the lost-connection
    /// message's handlers, the replica's status in the main window's status bar, the menus it
    /// unlocks on a replica and where each stops at its hidden names; the restriction rule it rests on.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class OfflineModeTests : UnlicensedTests
    {
        static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

        static OfflineModeTests ()
        {
            Application.Init ();
        }

        [Fact]
        public void TheLostConnectionMessageAsksItsHandlersAndUnlicensedTheHubOffersNoResync ()
        {
            database = PresentationTests.ConnectNewDatabase ("offline-lost");
            var shown = new System.Collections.Generic.List<MessageButtons> ();
            EventHandler answer = (sender, e) => {
                shown.Add (((Message) sender).Buttons);
                GLib.Idle.Add (() => { ((DialogBase) sender).DialogControl.Respond (ResponseType.Reject); return false; });
            };
            DialogBase.DialogShown += answer;
            try {
                Assert.False (PresentationDomain.ShowDatabaseConnectionLostMessage (new InvalidOperationException ()));
                Assert.Empty (shown);
                // the Hub's handler reads whether the database has a replica by a hidden key: logged, and the message is shown as it is
                Assert.True (PresentationDomain.ShowDatabaseConnectionLostMessage (new Exception ("read", new DbConnectionLostException ())));
            } finally {
                DialogBase.DialogShown -= answer;
            }
            Assert.Equal (MessageButtons.OK, Assert.Single (shown));
        }

        [Fact]
        public void TheReplicasStatusIsInTheStatusBarAndTheOfflineModeAndTheReplicasMenusStopAtTheirHiddenNames ()
        {
            database = PresentationTests.ConnectNewDatabase ("offline-mode");
            FrmMain main = new FrmMain ();
            try {
                Assert.Contains (RegisteredDialogsTests.Descendants (main.Window).OfType<Button> (), b => b.Relief == ReliefStyle.None && b.Visible);
                PresentationDomain.RefreshMainFormTitleAndStatusBar ();
            } finally {
                main.Window.Destroy ();
            }

            Type manager = warehouse.GetType ("AppAccessManager");
            var unlock = Assert.Throws<TargetInvocationException> (() => manager.GetMethod ("ApplyRestrictionsToMenus").Invoke (null, new object [] { null, EventArgs.Empty }));
            Assert.Contains ("StringResources", unlock.InnerException.StackTrace);
            var offline = Assert.Throws<TargetInvocationException> (() => manager.GetMethod ("TryLicensedLogin").Invoke (null, null));
            Assert.Contains ("StringResources", offline.InnerException.StackTrace);
        }

        [Fact]
        public void ARestrictionSetForAllReplacesTheDefaultLevelsOfTheNodeAndTheNodesUnderIt ()
        {
            var report = new RestrictionNode ("offlineReport", null);
            var menu = new RestrictionNode ("offlineMenu", null, report).RestrictByDefaultFor (UserLevel.Operator);
            report.RestrictByDefaultFor (UserLevel.Operator, UserLevel.Manager);
            BusinessDomain.RestrictionTree.Nodes.Add (menu);
            try {
                var manager = new User { UserLevel = UserLevel.Manager };
                Assert.False (BusinessDomain.RestrictionTree.HasAccess ("offlineReport", manager));

                menu.SetRestrictionForAll (UserRestrictionState.ReadWrite);
                Assert.True (BusinessDomain.RestrictionTree.HasAccess ("offlineReport", manager));
                Assert.True (BusinessDomain.RestrictionTree.HasAccess ("offlineMenu", new User { UserLevel = UserLevel.Operator }));

                report.SetRestrictionForAll (UserRestrictionState.Restricted);
                Assert.False (BusinessDomain.RestrictionTree.HasAccess ("offlineReport", new User { UserLevel = UserLevel.Owner }));
                Assert.True (BusinessDomain.RestrictionTree.HasAccess ("offlineMenu", manager));
            } finally {
                BusinessDomain.RestrictionTree.Nodes.Remove (menu);
            }
        }
    }
}
