using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>Gtk lives on one thread: these tests run alone, after the others.</summary>
    [CollectionDefinition ("Presentation", DisableParallelization = true)]
    public class PresentationCollection
    {
    }

    /// <summary>
    /// The dialogs and pages of Warehouse.Presentation, built from their layouts and driven
    /// through their own handlers.
    /// </summary>
    [Collection ("Presentation")]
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
    }
}
