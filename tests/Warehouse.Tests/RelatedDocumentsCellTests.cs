using System;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.AdvancedOperations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Tests;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

/// <summary>
/// 025's related documents column (RelatedDocumentsCell, added to the operation choosers by the
/// customizer at /Warehouse/Presentation/OperationChoose/Customizer) and the chooser of an
/// operation's related documents it opens (OperationChooser), over a SQLite database.
/// </summary>
[Collection("ModulesDatabase")]
public class RelatedDocumentsCellTests
{
    static void InitAddins()
    {
        Application.Init();
        BusinessDomain.InitAddins(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "advanced-operations-addins"));
    }

    /// <summary>The text the cell shows for the row once its background look-up is done (the text shown meanwhile is a hidden string).</summary>
    static string Shown(Cell cell, int row)
    {
        DateTime end = DateTime.Now.AddSeconds(20);
        while (true) {
            cell.BindCell(row);
            try {
                return cell.ObjectToString(new CellPosition(0, row), null);
            } catch (Exception) when (DateTime.Now < end) {
                System.Threading.Thread.Sleep(50);
                Application.RunIteration(false);
            }
        }
    }

    [Fact]
    public void TheOperationChoosersShowTheArrowOfTheRelatedDocumentsAndTheirTooltip() => BusinessServicesTests.Run("SQLite", provider => {
        Sale source = RelatedDocumentsTests.SavedSale(), target = RelatedDocumentsTests.SavedSale(), alone = RelatedDocumentsTests.SavedSale();
        RelatedDocumentsTests.Transform(source, target);
        InitAddins();
        using (var chooser = new ChooseSale(DocumentChoiceType.Edit)) {
            chooser.DialogControl.Show();
            ListView grid = ChooseEditTests.Find<ListView>(chooser.DialogControl, "grid");
            Column related = grid.ColumnController[0];
            Assert.IsType(typeof(ChooseOperationBase<>).Assembly.GetType("RelatedDocumentsCell"), related.ListCell);

            // hidden at first; the header's column menu shows it
            Assert.False(related.Visible);
            CheckMenuItem item = Assert.Single(grid.ShowColumnMenu().Children.OfType<CheckMenuItem>());
            item.Active = true;
            Assert.True(related.Visible);

            var rows = grid.Model.Cast<Sale>().Select(s => s.Id).ToList();
            Assert.Equal(RelatedDocumentsHelper.GetArrowString(TransformationDirection.Child), Shown(related.ListCell, rows.IndexOf(source.Id)));
            Assert.Equal(RelatedDocumentsHelper.GetArrowString(TransformationDirection.Source), Shown(related.ListCell, rows.IndexOf(target.Id)));
            Assert.Equal(string.Empty, Shown(related.ListCell, rows.IndexOf(alone.Id)));

            // the pointer over a sale with none shows nothing; over the arrow, the tooltip's header stops at its hidden text
            MethodInfo enter = typeof(Cell).GetMethod("RaiseLinkButtonEnter", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo tooltip = related.ListCell.GetType().GetField("tooltip", BindingFlags.NonPublic | BindingFlags.Instance);
            enter.Invoke(related.ListCell, new object[] { new CellPosition(0, rows.IndexOf(alone.Id)) });
            Assert.Null(tooltip.GetValue(related.ListCell));
            var stopped = Assert.Throws<TargetInvocationException>(() => enter.Invoke(related.ListCell, new object[] { new CellPosition(0, rows.IndexOf(source.Id)) }));
            Assert.Contains("OperationTooltip.SetHeader", stopped.InnerException.StackTrace);
            ((Widget) tooltip.GetValue(related.ListCell)).Destroy();
        }
    });

    [Fact]
    public void TheRelatedDocumentsChooserListsWhatATransformationMadeTheOperationFromAndInto() => BusinessServicesTests.Run("SQLite", provider => {
        Sale first = RelatedDocumentsTests.SavedSale(), second = RelatedDocumentsTests.SavedSale(), third = RelatedDocumentsTests.SavedSale();
        RelatedDocumentsTests.Transform(first, second);
        RelatedDocumentsTests.Transform(second, third);
        InitAddins();
        // made as the related documents cell makes it, for the operation clicked
        var source = new SourceItemId(DbTable.Operation) { { DataField.OperationType, OperationType.Sale }, { DataField.OperationNumber, second.Id } };
        using (var chooser = (ChooseOperationBase<object>) Activator.CreateInstance(typeof(ChooseOperationBase<>).Assembly.GetType("OperationChooser"), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { source }, null)) {
            chooser.DialogControl.Show();
            Assert.Contains(Operation.GetFormattedOperationNumber(second.Id), chooser.DialogControl.Title);
            ListView grid = ChooseEditTests.Find<ListView>(chooser.DialogControl, "grid");
            Assert.Equal(new[] { (first.Id, TransformationDirection.Source), (third.Id, TransformationDirection.Child) },
                grid.Model.Cast<OperationWrapper>().Select(o => (o.Id, o.TransformationDirection)));
            // a browser: nothing to confirm or annul
            Assert.False(ChooseEditTests.Find<Button>(chooser.DialogControl, "btnOK").Visible);
            Assert.False(ChooseEditTests.Find<Button>(chooser.DialogControl, "btnAnnul").Visible);
        }
    });
}
