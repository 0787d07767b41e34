using System;
using System.Collections.Generic;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 025's delete period dialog (ManagementDialog): its layout and defaults, the checks
    /// before anything is deleted, and the database copy (DatabaseCloner) and period closing
    /// (PeriodCloser) it runs, which stop at their given SQL on another schema's tables.
    /// </summary>
    public class DeletePeriodDialogTests : UnlicensedTests
    {
        static DeletePeriodDialogTests ()
        {
            Application.Init ();
        }

        static T Field<T> (object owner, string name) =>
            (T) owner.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (owner);

        static void ClickOk (DialogBase dialog) =>
            dialog.GetType ().GetMethod ("btnOK_Clicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (dialog, new object [] { null, EventArgs.Empty });

        [Fact]
        public void TheDialogRefusesANonOwnerAndATakenCopyNameAndStopsAtTheCopysAndTheClosingsOtherSchema ()
        {
            database = PresentationTests.ConnectNewDatabase ("delete-period");
            // the copy reports its progress from its worker: this thread is the one that draws it
            Warehouse.Component.ComponentHelper.SetUIThread ();
            var shown = new List<string> ();
            EventHandler answer = (sender, e) => {
                shown.Add (typeof (Message).GetField ("lblMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (sender) is Label label ? label.Text : sender.GetType ().Name);
                GLib.Idle.Add (() => { ((DialogBase) sender).DialogControl.Respond (ResponseType.Ok); return false; });
            };
            DialogBase.DialogShown += answer;
            BusinessDomain.LoggedUser = new User { Id = 1, UserLevel = UserLevel.Operator };
            try {
                using (var dialog = (DialogBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("ManagementDialog"))) {
                    Entry date = Field<Entry> (dialog, "txtDate");
                    Entry copyName = Field<Entry> (dialog, "txtCopyDatabaseName");
                    CheckButton copy = Field<CheckButton> (dialog, "chkCopyTheDeletedPeriod");
                    Assert.Equal (BusinessDomain.GetFormattedDate (BusinessDomain.Today.AddYears (-1)), date.Text);
                    Assert.Equal (BusinessDomain.DataAccessProvider.Database + "_" + BusinessDomain.Today.AddYears (-1).Year, copyName.Text);
                    Assert.False (Field<Alignment> (dialog, "algCopyTheDeletedPeriod").Visible);
                    copy.Active = true;
                    Assert.True (Field<Alignment> (dialog, "algCopyTheDeletedPeriod").Visible);

                    ClickOk (dialog);
                    Assert.Contains ("owner privileges", Assert.Single (shown));

                    BusinessDomain.LoggedUser = new User { Id = 1, UserLevel = UserLevel.Owner };
                    BusinessDomain.DataAccessProvider.CreateEmptyDatabase ("period_taken");
                    copyName.Text = "period_taken";
                    ClickOk (dialog);
                    Assert.Contains ("already exists", shown [1]);
                    Assert.True (Field<Button> (dialog, "btnOK").Visible);

                    // the copy stops at its given SQL Server statements (a temporary table made by SELECT TOP 0 ... INTO)
                    copyName.Text = "period_copy";
                    ClickOk (dialog);
                    Assert.Equal ("Exporting stopped.", shown [2]);

                    // without the copy the closing runs and stops at 015's given SQL; the controls come back
                    copy.Active = false;
                    ClickOk (dialog);
                    Assert.StartsWith ("Period deletion could not be completed.", shown [3]);
                    Assert.True (date.Sensitive);
                    Assert.True (Field<Button> (dialog, "btnOK").Visible);
                    Assert.Contains ("Period deletion has been started", string.Join ("|", BusinessDomain.DataAccessProvider.ExecuteList<string> ("SELECT Message FROM applicationlog")));
                }
            } finally {
                DialogBase.DialogShown -= answer;
                BusinessDomain.LoggedUser = null;
            }
        }
    }
}
