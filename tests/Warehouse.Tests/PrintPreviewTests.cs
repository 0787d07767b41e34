using System.Linq;
using Gtk;
using Warehouse.Business.Geometry;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Xunit;

namespace Warehouse.Tests
{
	public class PrintPreviewTests
	{
		static PrintPreviewTests ()
		{
			Application.Init ();
		}

		private class ShownPreview : PrintPreview
		{
			public RectangleI [] Pages => visiblePages;
			public Cairo.ImageSurface Page (int page) => pageCache [page];
		}

		[Fact]
		public void ThePagesOfTheDocumentAreDrawnOneUnderAnother ()
		{
			var form = new Form { PageHeight = 200, PrinterMargins = new MarginsI (10, 10, 10, 10) };
			for (int i = 0; i < 30; i++)
				form.Add (new TextBox { Text = "Line " + i, Style = { Height = 20 } });
			var document = new GtkFormPrintDocument (form);
			document.SetCustomPaperSize (300, 300, Unit.Points);
			document.SetCustomPageSize (300, 200);
			document.SetDefaultMargins (0, 0, 0, 0, Unit.Points);
			var preview = new ShownPreview { Document = document };
			preview.PrintDocument (true);
			var window = new Window ("preview") { preview };
			window.SetDefaultSize (400, 300);
			window.ShowAll ();
			while (Application.EventsPending ())
				Application.RunIteration ();

			// 180 units of room a page hold 9 lines of 20: 30 lines take 4 pages, a point a pixel
			Assert.Equal (4, preview.Rows);
			Assert.True (preview.IsDocumentDrawn);
			Assert.Equal (new [] { 10, 220, 430, 640 }, preview.Pages.Select (p => p.Y));
			Assert.All (preview.Pages, p => Assert.Equal ((10, 300, 200), (p.X, p.Width, p.Height)));
			Cairo.ImageSurface page = preview.Page (0);
			page.Flush ();
			Assert.Contains (page.Data, b => b < 128);

			preview.StartPage = 3;
			Assert.Equal (1, preview.Rows);
			window.Destroy ();
		}
	}
}
