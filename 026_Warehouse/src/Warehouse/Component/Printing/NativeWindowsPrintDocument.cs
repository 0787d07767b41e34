// Stand-in: Windows' own print document (the Win32 printing API) is a host API that this Linux/Mono
// build lacks. This class keeps its members and hands the form to GTK's printing with the same
// printer, paper and page sizes, so that a caller that asks for native printing still prints.
using Gtk;
using Warehouse.Component.Documenting;

namespace Warehouse.Component.Printing
{
	public class NativeWindowsPrintDocument
	{
		private readonly Form form;

		/// <summary>The printer to print on; null prints on the system's default printer.</summary>
		public string PrinterName { get; set; }

		/// <summary>True prints on the whole paper, without the printer's own margins.</summary>
		public bool UseFullPage { get; set; }

		/// <summary>The paper's width in pixels; null keeps the printer's paper width.</summary>
		public int? CustomPaperWidth { get; set; }

		public int CustomPaperHeight { get; set; }

		/// <summary>The width, in the form's units, that one printed page holds.</summary>
		public int CustomPageWidth { get; set; }

		public NativeWindowsPrintDocument (Form form)
		{
			this.form = form;
		}

		public void Print ()
		{
			using (GtkFormPrintDocument document = new GtkFormPrintDocument (form)) {
				document.SetPrinterSettings (PrinterName);
				document.UseFullPage = UseFullPage;
				if (CustomPaperWidth.HasValue)
					document.SetCustomPaperSize (CustomPaperWidth.Value, CustomPaperHeight, Unit.Pixel);
				else
					document.SetCustomPaperHeight (CustomPaperHeight, Unit.Pixel);
				document.SetCustomPageSize (CustomPageWidth, CustomPaperHeight);
				document.Run (PrintOperationAction.Print);
			}
		}
	}
}
