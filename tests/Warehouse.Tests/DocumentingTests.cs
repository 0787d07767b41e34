using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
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

        // Measures every character 10 wide and every line 10 high, and keeps what is drawn where.
        private class DrawnText : IDrawingProvider
        {
            public readonly List<(RectangleD rect, string text)> Drawn = new List<(RectangleD, string)> ();
            public SizeD MeasureString (string text, ObjectFont font) => new SizeD (10 * text.Length, 10 * text.Split ('\n').Length);
            public void DrawString (RectangleD rect, string text, Warehouse.Component.ColorD color, ObjectFont font, TextTrimming trimming, HorizontalAlignment alignment, bool wrap, bool clip) => Drawn.Add ((rect, text));
        }

        [Fact]
        public void TemplateFormShowsItsFieldsWithHeaderAndFooterOnEveryPage ()
        {
            var root = XElement.Parse (@"<Form formName='Invoice'>
                <Section type='PageHeader'><TextBox sourceField='title' style='height:20'/></Section>
                <Section style='vpadding:5'><TextBox sourceField='total' sourceFormat='totalFormat' style='hpadding:3'/></Section>
                <Section type='PageBreak'/>
                <Section><HBox><TextBox text='left'/><TextBox text='right' style='width:50'/></HBox></Section>
                <Section type='PageFooter'><TextBox sourceFormat='pageFormat' sourceField='%CurrentPage%'/></Section>
              </Form>");
            var fields = new BindableFieldsContainer { ["title"] = "Invoice 7", ["total"] = 12, ["totalFormat"] = "Total: {0}", ["pageFormat"] = "Page {0}" };
            var drawn = new DrawnText ();
            DocumentHelper.DrawingProvider = drawn;
            try {
                Form form = DocumentHelper.FormObjectCreator.CreateForm (root, fields);
                form.PageWidth = 200;
                form.PageHeight = 100;
                Assert.Equal ("Invoice", form.FormName);
                Assert.Equal (2, form.GetPageRows ());

                form.Draw (0, new PointD ());
                Assert.Equal (new [] { "Invoice 7", "Total: 12", "Page 1" }, drawn.Drawn.ConvertAll (d => d.text));
                // the body's text box sits under the header, inside its section's and its own paddings
                Assert.Equal (3, drawn.Drawn [1].rect.X);
                Assert.Equal (25, drawn.Drawn [1].rect.Y);
                // the footer sits at the bottom of the page
                Assert.Equal (90, drawn.Drawn [2].rect.Y);

                drawn.Drawn.Clear ();
                form.Draw (1, new PointD ());
                Assert.Equal (new [] { "Invoice 7", "left", "right", "Page 2" }, drawn.Drawn.ConvertAll (d => d.text));
                // the box without a width takes what the fixed one leaves
                Assert.Equal (150, drawn.Drawn [1].rect.Width);
                Assert.Equal (150, drawn.Drawn [2].rect.X);

                // a text box bound to other values has the form laid out again
                Assert.Equal (30, form.AllocatedSize.HeightValue);
                var total = (TextBox) ((Section) form.Children [0]).Children [0];
                total.RefreshBoundFields (new BindableFieldsContainer (fields) { ["total"] = "1\n2\n3" });
                Assert.Equal (2, form.GetPageRows ());
                Assert.Equal (50, form.AllocatedSize.HeightValue);
            } finally {
                DocumentHelper.DrawingProvider = null;
            }
        }
    }
}
