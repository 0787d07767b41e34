using System;
using System.Collections.Generic;
using Cairo;
using Gtk;
using Warehouse.Business.Geometry;
using PointD = Warehouse.Business.Geometry.PointD;

namespace Warehouse.Component.Printing
{
	/// <summary>
	/// Shows the pages of a print document on screen, one under another from StartPage on, each
	/// the size of the printable area of the document's paper. The pages are drawn once into
	/// pageCache, until the document is printed again.
	/// </summary>
	public class PrintPreview : EventBox
	{
		private const int PageGap = 10;

		private GtkFormPrintDocument document;
		private int startPage;
		private int pages;

		protected readonly ScrolledWindow scrollWindow;
		protected readonly Adjustment myVAdjustment = new Adjustment (0, 0, 1, 1, 1, 1);
		protected readonly DrawingArea drawingArea = new DrawingArea ();
		/// <summary>The pages drawn so far, by their number.</summary>
		protected readonly Dictionary<int, ImageSurface> pageCache = new Dictionary<int, ImageSurface> ();
		/// <summary>Where the pages shown were last drawn, in the drawing area.</summary>
		protected RectangleI [] visiblePages;

		public virtual GtkFormPrintDocument Document
		{
			get { return document; }
			set
			{
				document = value;
				pages = 0;
				ClearPageCache ();
				QueueDraw ();
			}
		}

		/// <summary>The pages shown side by side.</summary>
		public int Columns => document?.PageColumns ?? 1;

		/// <summary>The rows of pages shown: all the pages from StartPage on.</summary>
		public int Rows => Math.Max ((pages - startPage + Columns - 1) / Columns, 1);

		public int StartPage
		{
			get { return startPage; }
			set
			{
				startPage = Math.Max (Math.Min (value, pages - 1), 0);
				UpdateSize ();
			}
		}

		/// <summary>Screen pixels to one unit of the form.</summary>
		public double FormZoomX => document == null || document.FormToPrint.PageWidth <= 0 ? 1 : PrintableWidth / document.FormToPrint.PageWidth;

		public double FormZoomY => FormZoomX;

		/// <summary>The scale the form is shown at: screen pixels to one unit of the form.</summary>
		public double Zoom => FormZoomX;

		/// <summary>Whether the pages have been drawn on the screen since the document was last printed.</summary>
		public bool IsDocumentDrawn => pageCache.Count > 0;

		private double PrintableWidth => document.DefaultPageSetup.GetPageWidth (Unit.Points);

		private double PrintableHeight => document.DefaultPageSetup.GetPageHeight (Unit.Points);

		public PrintPreview ()
		{
			drawingArea.AddEvents ((int) (Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask | Gdk.EventMask.PointerMotionMask));
			drawingArea.ExposeEvent += OnDrawingAreaExposeEvent;
			scrollWindow = new ScrolledWindow (null, myVAdjustment) { HscrollbarPolicy = PolicyType.Automatic, VscrollbarPolicy = PolicyType.Automatic };
			scrollWindow.AddWithViewport (drawingArea);
			Add (scrollWindow);
			ShowAll ();
		}

		/// <summary>
		/// Draws the pages again; with <paramref name="reprint"/> the form is first laid out anew
		/// (its objects or data changed).
		/// </summary>
		public void PrintDocument (bool reprint)
		{
			if (document == null)
				return;

			if (reprint || pages == 0) {
				document.FormToPrint.QueueCalculateDown (true);
				document.FormToPrint.QueueAllocateDown (true);
				using (var surface = new ImageSurface (Format.Rgb24, 1, 1))
				using (var context = new Context (surface))
				using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context))
				using (new DrawingProviderCairo (context, layout))
					pages = document.LayOut (PrintableWidth, PrintableHeight);
				startPage = Math.Max (Math.Min (startPage, pages - 1), 0);
			}
			ClearPageCache ();
			UpdateSize ();
		}

		private int PageWidth => (int) Math.Ceiling (document.FormToPrint.PageWidth * FormZoomX);

		private int PageHeight => (int) Math.Ceiling (document.FormToPrint.PageHeight * FormZoomY);

		private void UpdateSize ()
		{
			if (document != null && pages > 0)
				drawingArea.SetSizeRequest (PageGap + Columns * (PageWidth + PageGap), PageGap + Rows * (PageHeight + PageGap));
			QueueDraw ();
		}

		private void ClearPageCache ()
		{
			foreach (ImageSurface surface in pageCache.Values)
				surface.Dispose ();
			pageCache.Clear ();
		}

		private ImageSurface GetPage (int page)
		{
			if (pageCache.TryGetValue (page, out ImageSurface surface))
				return surface;

			surface = new ImageSurface (Format.Rgb24, PageWidth, PageHeight);
			using (var context = new Context (surface)) {
				context.SetSourceRGB (1, 1, 1);
				context.Paint ();
				context.Scale (FormZoomX, FormZoomY);
				using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context))
				using (new DrawingProviderCairo (context, layout))
					document.FormToPrint.Draw (page, new PointD ());
			}
			return pageCache [page] = surface;
		}

		protected virtual void OnDrawingAreaExposeEvent (object o, ExposeEventArgs args)
		{
			if (document == null || pages == 0) {
				visiblePages = new RectangleI [0];
				return;
			}

			var shown = new List<RectangleI> ();
			using (Context context = Gdk.CairoHelper.Create (args.Event.Window)) {
				for (int page = startPage; page < pages; page++) {
					int index = page - startPage;
					var rect = new RectangleI {
						X = PageGap + index % Columns * (PageWidth + PageGap),
						Y = PageGap + index / Columns * (PageHeight + PageGap),
						Width = PageWidth,
						Height = PageHeight
					};
					shown.Add (rect);
					context.SetSourceSurface (GetPage (page), rect.X, rect.Y);
					context.Paint ();
					context.SetSourceRGB (0.5, 0.5, 0.5);
					context.LineWidth = 1;
					context.Rectangle (rect.X - 0.5, rect.Y - 0.5, rect.Width + 1, rect.Height + 1);
					context.Stroke ();
				}
			}
			visiblePages = shown.ToArray ();
		}

		protected override void OnDestroyed ()
		{
			ClearPageCache ();
			base.OnDestroyed ();
		}
	}
}
