using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The servers add-in's lists (002): the label templates (ItemChooserDialog, which stops at a
    /// hidden string before its New can open SheetEditDialog), and the ESL tags with their templates (ItemPropertyChooseDialog), driven
    /// through their own buttons.
    /// </summary>
    public class LabelAndTagChooserTests : UnlicensedTests
    {
        static readonly Type labels = typeof (BusinessDomain).Assembly.GetType ("LabelTemplate");

        static readonly Type tags = typeof (BusinessDomain).Assembly.GetType ("EslTagServer");

        static DialogBase Open (string dialog) => (DialogBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (dialog), true);

        [Fact]
        public void TheLabelTemplatesListStopsAtTheHiddenLabelOfItsNewButton ()
        {
            database = PresentationTests.ConnectNewDatabase ("label-chooser");
            var stop = Assert.Throws<System.Reflection.TargetInvocationException> (() => Open ("ItemChooserDialog"));
            Assert.Contains ("StringResolver.Lookup", stop.InnerException.StackTrace);
        }

        [Fact]
        public void TheTagsAreListedFromTheirStampsAndADeletedOneLosesItsStamp ()
        {
            database = PresentationTests.ConnectNewDatabase ("tag-chooser");
            tags.GetMethod ("SaveTagStamps").Invoke (null, new object [] { new Dictionary<string, long> { ["AA:BB:CC:00:11:22"] = 5 } });
            using (DialogBase dialog = Open ("ItemPropertyChooseDialog")) {
                ListView grid = ChooseEditTests.Find<ListView> (dialog.DialogControl, "grid");
                Assert.Equal (1, grid.Model.Count);
                Assert.Equal ("AA:BB:CC:00:11:22", grid.ColumnController ["Name"].ListCell.GetValue (0));
                ((Warehouse.Data.Model.IFilterable) grid.Model).SetFilter ("CC:00");
                Assert.Equal (1, grid.Model.Count);

                ChooseEditTests.AnswerNext (d => d.Respond (ResponseType.Ok));
                ChooseEditTests.Find<Button> (dialog.DialogControl, "btnDelete").Click ();
                Assert.Empty ((Dictionary<string, long>) tags.GetMethod ("LoadTagStamps").Invoke (null, null));
                Assert.Equal (0, grid.Model.Count);
            }
        }
    }
}
