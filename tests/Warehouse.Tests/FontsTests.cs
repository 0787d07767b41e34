using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Gtk;
using Warehouse.Business.Geometry;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Xunit;

namespace Warehouse.Tests
{
    public class FontsTests
    {
        static FontsTests ()
        {
            Application.Init ();
        }

        // Draws through the Pango provider and keeps the width each drawn text measures in the font it is drawn with.
        private class MeasuredText : IDrawingProvider
        {
            public IDrawingProvider Pango;
            public readonly List<double> Widths = new List<double> ();
            public SizeD MeasureString (string text, ObjectFont font) => Pango.MeasureString (text, font);
            public void DrawString (RectangleD rect, string text, Warehouse.Component.ColorD color, ObjectFont font, TextTrimming trimming, HorizontalAlignment alignment, bool wrap, bool clip)
            {
                Widths.Add (Pango.MeasureString (text, font).Width);
                Pango.DrawString (rect, text, color, font, trimming, alignment, wrap, clip);
            }
        }

        [Fact]
        public void TemplateFontIsDrawnAndSavedBackUnchanged ()
        {
            var root = XElement.Parse (@"<Form formName='Invoice'><VBox style='width:100%'>
                <TextBox text='Invoice No.' font='Sans Bold 10'/><TextBox text='Invoice No.'/><TextBox text='Invoice No.' font='size:10'/>
              </VBox></Form>");
            using (var surface = new Cairo.ImageSurface (Cairo.Format.ARGB32, 300, 100))
            using (var context = new Cairo.Context (surface))
            using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context))
            using (var cairo = new DrawingProviderCairo (context, layout)) {
                var measured = new MeasuredText { Pango = cairo };
                DocumentHelper.DrawingProvider = measured;
                Form form = DocumentHelper.FormObjectCreator.CreateForm (root, new BindableFieldsContainer ());
                form.PageWidth = 300;
                form.PageHeight = 100;
                form.Draw (0, new PointD ());
                // the bold 10 pt text is wider than the default font's; the other form of the attribute still reads
                Assert.Equal (3, measured.Widths.Count);
                Assert.True (measured.Widths [0] > measured.Widths [1]);
                Assert.Equal (measured.Widths [1], measured.Widths [2]);

                List<XElement> saved = form.GetXmlElement ().Descendants ("TextBox").ToList ();
                Assert.Equal ("Sans Bold 10", (string) saved [0].Attribute ("font"));
                Assert.Null (saved [1].Attribute ("font"));
                Assert.Null (saved [2].Attribute ("font"));
            }
            Assert.Null (DocumentHelper.DrawingProvider);
        }
    }
}
