using System.IO;
using System.Text.RegularExpressions;
using Gtk;
using Warehouse.Business.Geometry;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Xunit;

namespace Warehouse.Tests
{
    public class DocumentingTests
    {
        static DocumentingTests ()
        {
            Application.Init ();
        }

        private static Form MakeForm (int lines)
        {
            var form = new Form ();
            for (int i = 0; i < lines; i++)
                form.Add (new TextBox { Text = "Line " + i, Style = { Height = 20 } });
            return form;
        }

        [Fact]
        public void FormPrintsItsPagesToAPdfFile ()
        {
            string file = Path.GetTempFileName ();
            Form form = MakeForm (30);
            form.PageHeight = 200;
            form.PrinterMargins = new MarginsI (10, 10, 10, 10);
            using (var print = new GtkFormPrintDocument (form)) {
                print.SetPrinterSettings (null);
                print.SetCustomPaperSize (300, 300, Unit.Points);
                print.SetCustomPageSize (300, 200);
                print.ExportFilename = file;
                Assert.Equal (PrintOperationResult.Apply, print.Run (PrintOperationAction.Export));
            }
            string pdf = File.ReadAllText (file);
            File.Delete (file);
            Assert.StartsWith ("%PDF", pdf);
            // 180 units of room a page hold 9 lines of 20: 30 lines take 4 pages
            Assert.Equal (4, Regex.Matches (pdf, @"/Type /Page\b").Count);
            Assert.Equal (4, form.GetPageRows ());
            Assert.Equal (600, form.AllocatedSize.HeightValue);
        }

        [Fact]
        public void ObjectTallerThanTheRoomLeftMovesToTheNextPageAndClonesKeepTheLayout ()
        {
            using (var surface = new Cairo.ImageSurface (Cairo.Format.ARGB32, 10, 10))
            using (var context = new Cairo.Context (surface))
            using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context))
            using (new DrawingProviderCairo (context, layout)) {
                Form form = MakeForm (3);
                ((TextBox) form.Children [1]).Style.Height = 50;
                form.PageWidth = 100;
                form.PageHeight = 60;
                Assert.Equal (3, form.GetPageRows ());

                var clone = (Form) form.Clone ();
                Assert.Equal (3, clone.Children.Count);
                Assert.Same (clone, ((TextBox) clone.Children [0]).Parent);
                Assert.Equal (3, clone.GetPageRows ());

                // a form that is changed counts its pages again once it is queued
                form.PageHeight = 200;
                Assert.Equal (3, form.GetPageRows ());
                form.QueueRedistributeDown ();
                form.QueueCalculateDown (true);
                Assert.Equal (1, form.GetPageRows ());
            }
            Assert.Null (DocumentHelper.DrawingProvider);
        }
    }
}
