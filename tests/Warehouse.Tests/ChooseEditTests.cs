using System;
using System.Linq;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The list dialogs of Warehouse.Presentation (ChooseEdit) over a SQLite database, driven through
    /// their own buttons; the dialogs they open are answered once they are shown.
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class ChooseEditTests
    {
        static ChooseEditTests ()
        {
            Application.Init ();
        }

        static T Find<T> (Widget widget, string name) where T : Widget
        {
            if (widget is T found && widget.Name == name)
                return found;
            return (widget as Container)?.Children.Select (child => Find<T> (child, name)).FirstOrDefault (w => w != null);
        }

        /// <summary>Answers the next dialog that is shown with <paramref name="answer"/>, from its own main loop.</summary>
        static void AnswerNext (Action<Dialog> answer)
        {
            EventHandler shown = null;
            shown = (sender, args) => {
                DialogBase.DialogShown -= shown;
                Dialog dialog = ((DialogBase) sender).DialogControl;
                GLib.Idle.Add (() => { answer (dialog); return false; });
            };
            DialogBase.DialogShown += shown;
        }

        static void FillProject (Dialog dialog, string code, string name)
        {
            Find<Entry> (dialog, "txtCode").Text = code;
            Find<Entry> (dialog, "txtName").Text = name;
            Find<Button> (dialog, "btnOK").Click ();
        }

        static string[] Names (ListView grid) => grid.Model.Cast<Proekt> ().Select (p => p.Name).ToArray ();

        [Fact]
        public void ProjectsAreListedAddedEditedAndDeletedThroughTheButtons ()
        {
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                new Proekt { Code = "P1", Name = "Shop fitting" }.CommitChanges ();
                using (var dialog = new ChooseEditProekt ()) {
                    ListView grid = Find<ListView> (dialog.DialogControl, "grid");
                    Assert.Equal (new[] { "Shop fitting" }, Names (grid));

                    AnswerNext (d => FillProject (d, "P2", "Stock"));
                    Find<Button> (dialog.DialogControl, "btnNew").Click ();
                    Assert.Equal (new[] { "Shop fitting", "Stock" }, Names (grid));
                    Assert.Equal ("Stock", Assert.Single (dialog.SelectedItems).Name);

                    AnswerNext (d => FillProject (d, "P2", "Stockroom"));
                    Find<Button> (dialog.DialogControl, "btnEdit").Click ();
                    Assert.Equal ("Stockroom", Proekt.GetByCode ("P2").Name);
                    Assert.Equal (new[] { "Shop fitting", "Stockroom" }, Names (grid));

                    AnswerNext (d => d.Respond (ResponseType.Ok));
                    Find<Button> (dialog.DialogControl, "btnDelete").Click ();
                    Assert.Null (Proekt.GetByCode ("P2"));
                    Assert.Equal (new[] { "Shop fitting" }, Names (grid));
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }

        [Fact]
        public void DeleteNeedsTheConfirmationAndPickingNeedsARow ()
        {
            DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
            try {
                new Proekt { Code = "P1", Name = "Shop fitting" }.CommitChanges ();
                using (var dialog = new ChooseEditProekt (true, "shop")) {
                    var responses = new System.Collections.Generic.List<ResponseType> ();
                    dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                    AnswerNext (d => d.Respond (ResponseType.Cancel));
                    Find<Button> (dialog.DialogControl, "btnDelete").Click ();
                    Assert.NotNull (Proekt.GetByCode ("P1"));

                    Button ok = Find<Button> (dialog.DialogControl, "btnOK");
                    Assert.True (ok.Visible);
                    Find<Entry> (dialog.DialogControl, "txtFilter").Text = "stock";
                    Assert.False (ok.Sensitive || Find<Button> (dialog.DialogControl, "btnDelete").Sensitive);
                    ok.Click ();
                    Assert.Empty (responses);

                    Find<Entry> (dialog.DialogControl, "txtFilter").Text = "fitting";
                    ok.Click ();
                    Assert.Equal (new[] { ResponseType.Ok }, responses.ToArray ());
                    Assert.Equal (new[] { "Shop fitting" }, dialog.SelectedEntitiesText);
                }
            } finally {
                ModulesDatabaseCollection.Drop (provider);
            }
        }
    }
}
