using Gtk;
using Warehouse.Business.Geometry;
using Warehouse.Component.Documenting;

namespace Warehouse.Component.Printing
{
	/// <summary>
	/// Prints a form through Gtk's print operation, to a printer or, with
	/// PrintOperationAction.Export, to the PDF file ExportFilename names.
	/// </summary>
	public class GtkFormPrintDocument : PrintOperation
	{
		private double customPageWidth;
		private double customPageHeight;

		public Form FormToPrint { get; set; }

		public GtkFormPrintDocument (Form form)
		{
			FormToPrint = form;
			DefaultPageSetup = new PageSetup ();
		}

		/// <summary>Prints to the named printer; null keeps the default one.</summary>
		public void SetPrinterSettings (string printer)
		{
			if (PrintSettings == null)
				PrintSettings = new PrintSettings ();
			if (printer != null)
				PrintSettings.Printer = printer;
		}

		/// <summary>Sets the paper's size; GTK has no paper size in pixels, so a pixel is taken as the point it prints as.</summary>
		public void SetCustomPaperSize (double width, double height, Unit unit)
		{
			PageSetup setup = DefaultPageSetup;
			setup.PaperSize = new PaperSize ("custom", "custom", width, height, unit == Unit.Pixel ? Unit.Points : unit);
			DefaultPageSetup = setup;
		}

		/// <summary>Keeps the paper's width and sets its height.</summary>
		public void SetCustomPaperHeight (double height, Unit unit)
		{
			SetCustomPaperSize (DefaultPageSetup.GetPaperWidth (unit == Unit.Pixel ? Unit.Points : unit), height, unit);
		}

		/// <summary>The size, in the form's own units, that one printed page holds; the page is scaled to the paper.</summary>
		public void SetCustomPageSize (double width, double height)
		{
			customPageWidth = width;
			customPageHeight = height;
		}

		public void SetDefaultMargins (double left, double right, double top, double bottom, Unit unit = Unit.Pixel)
		{
			PageSetup setup = DefaultPageSetup;
			setup.SetLeftMargin (left, unit);
			setup.SetRightMargin (right, unit);
			setup.SetTopMargin (top, unit);
			setup.SetBottomMargin (bottom, unit);
			DefaultPageSetup = setup;
		}

		public PrintOperationResult Run (PrintOperationAction action)
		{
			return Run (action, null);
		}

		private static bool IsSet (double size) => size > 0 && size < float.MaxValue;

		/// <summary>True once the form is laid out on pages of a known size.</summary>
		public bool DrawingScaleIsValid { get; private set; }

		/// <summary>How many pages the form takes side by side: its objects never go past the page's width.</summary>
		public int PageColumns => 1;

		/// <summary>Lays the form out on the printed page and counts its pages.</summary>
		protected override void OnBeginPrint (PrintContext context)
		{
			base.OnBeginPrint (context);
			// the context's wrapper is released here, not later by the finalizer on its own thread
			using (Cairo.Context cairo = context.CairoContext)
			using (Pango.Layout layout = context.CreatePangoLayout ())
			using (new DrawingProviderCairo (cairo, layout))
				NPages = LayOut (context.Width, context.Height);
		}

		/// <summary>
		/// Lays the form out on pages of the printable width and height given, unless the form or
		/// SetCustomPageSize sets its own, and returns how many pages it takes. The form's text is
		/// measured by the drawing provider in use.
		/// </summary>
		public int LayOut (double width, double height)
		{
			if (IsSet (customPageWidth)) {
				FormToPrint.PageWidth = (float) customPageWidth;
				FormToPrint.PageHeight = (float) customPageHeight;
			}
			if (!IsSet (FormToPrint.PageWidth))
				FormToPrint.PageWidth = (float) width;
			if (!IsSet (FormToPrint.PageHeight))
				FormToPrint.PageHeight = (float) (height * FormToPrint.PageWidth / width);
			DrawingScaleIsValid = true;
			return FormToPrint.GetPageRows ();
		}

		protected override void OnDrawPage (PrintContext context, int pageNr)
		{
			base.OnDrawPage (context, pageNr);
			using (Cairo.Context cairo = context.CairoContext) {
				double scale = context.Width / FormToPrint.PageWidth;
				cairo.Scale (scale, scale);
				using (Pango.Layout layout = context.CreatePangoLayout ())
				using (new DrawingProviderCairo (cairo, layout))
					FormToPrint.Draw (pageNr, new PointD ());
			}
		}
	}
}
