using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The dialogs and pages of Warehouse.Presentation, built from their layouts and driven
    /// through their own handlers.
    /// </summary>
    public class PresentationTests
    {
        static PresentationTests ()
        {
            Application.Init ();
        }

        static T Find<T> (Widget widget, string name) where T : Widget
        {
            if (widget is T found && widget.Name == name)
                return found;
            return (widget as Container)?.Children.Select (child => Find<T> (child, name)).FirstOrDefault (w => w != null);
        }

        [Fact]
        public void ChooseCatalogAnswersOkWithTheTrimmedCatalog ()
        {
            using (var dialog = new ChooseCatalog ("  Main  ")) {
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Assert.Equal ("Catalog:", Find<Label> (dialog.DialogControl, "lblCatalog").Text);
                Assert.Equal ("Main", dialog.Catalog);

                Find<Entry> (dialog.DialogControl, "txtCatalog").Text = " Shop 2 ";
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Find<Button> (dialog.DialogControl, "btnCancel").Click ();
                Assert.Equal (new [] { ResponseType.Ok, ResponseType.Cancel }, responses.ToArray ());
                Assert.Equal ("Shop 2", dialog.Catalog);
            }
        }

        [Fact]
        public void MessageShowsTheAskedButtonsAndRemembersTheChoice ()
        {
            using (var dialog = new MessageYesNoRemember ("Title", null, "Print it?", null)) {
                Button [] buttons = dialog.DialogControl.ActionArea.Children.OfType<Button> ().OrderBy (b => b.Name).ToArray ();
                Assert.Equal (new [] { "No", "Yes" }, buttons.Select (b => b.Name).ToArray ());
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Assert.False (dialog.RememberChoice);
                Find<CheckButton> (dialog.DialogControl, "GtkCheckButton").Active = true;
                buttons [1].Click ();
                Assert.Equal (new [] { ResponseType.Yes }, responses.ToArray ());
                Assert.True (dialog.RememberChoice);

                dialog.Buttons = Business.MessageButtons.OKCancel;
                Assert.Equal (new [] { "Cancel", "Ok" }, dialog.DialogControl.ActionArea.Children.Select (b => b.Name).OrderBy (n => n).ToArray ());
                Assert.False (Find<CheckButton> (dialog.DialogControl, "GtkCheckButton").Visible);
            }
        }
    
        [Fact]
        public void ChooseDateTimeAnswersTheDayAtTheSetTimeAndRejectsWithoutADay ()
        {
            if (BusinessDomain.AppConfiguration == null)
                BusinessDomain.InitAppConfiguration ();
            var responses = new List<ResponseType> ();
            using (var dialog = new ChooseDateTime ("Valid until", new DateTime (2026, 3, 5, 8, 0, 0))) {
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Assert.Equal (BusinessDomain.GetFormattedDate (new DateTime (2026, 3, 5)), Find<Entry> (dialog.DialogControl, "txtDate").Text);
                Find<SpinButton> (dialog.DialogControl, "spbHours").Value = 14;
                Find<SpinButton> (dialog.DialogControl, "spbMinutes").Value = 30;
                Find<SpinButton> (dialog.DialogControl, "spbSeconds").Value = 0;
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Equal (new DateTime (2026, 3, 5, 14, 30, 0), dialog.Date);
            }
            using (var dialog = new ChooseDateTime ("Valid until", DateTime.MinValue)) {
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
            }
            Assert.Equal (new [] { ResponseType.Ok, ResponseType.Reject }, responses.ToArray ());
        }
    }
}
