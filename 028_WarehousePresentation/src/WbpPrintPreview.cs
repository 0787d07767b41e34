using System;
using System.Xml.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Component.Printing;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The print preview page (FormHelper.PrintPreviewObject): the pages of a document on its print
	/// form, Print, and Document designer, which opens the designer registered at
	/// /Warehouse/Presentation/DocumentDesigner on the document's form. The preview is drawn anew
	/// each time the page comes back to the front, so a form saved in the designer shows.
	/// </summary>
	public class WbpPrintPreview : WbpBase
	{
		protected readonly DocumentBase document;
		private readonly string formName;
		private readonly string title;

		protected readonly Alignment algPrintPreview = new Alignment (0, 0, 1, 1);
		protected readonly PrintPreview previewControl = new PrintPreview { Name = "previewControl" };
		protected readonly VBox vboxControls = new VBox (false, 4);
		protected readonly Button btnPrint = new Button { Name = "btnPrint", Label = Translator.GetString ("Print") };
		protected readonly Button btnDocumentDesigner = new Button { Name = "btnDocumentDesigner", Label = Translator.GetString ("Document designer") };
		/// <summary>The printer the pages go to: the installed printers, <see cref="DefaultPrinter"/> chosen first.</summary>
		protected readonly ComboBox cboPrinter = ComboBox.NewText ();
		protected readonly Button btnExport = new Button { Name = "btnExport", Label = Translator.GetString ("Export") };
		readonly RadioButton rbnPortrait = new RadioButton (Translator.GetString ("Portrait"));
		readonly RadioButton rbnLandscape;
		/// <summary>How the pages lie, as the orientation buttons show it (<see cref="SetOrientationButtons"/>).</summary>
		protected PaperOrientation paperOrientation;

		/// <summary>The preview of a page that lays its own form out (GetPrintDocument) on a document of none.</summary>
		protected WbpPrintPreview () : this (null)
		{
		}

		public WbpPrintPreview (DocumentBase document, string formName = null, string title = null)
		{
			this.document = document;
			this.formName = formName;
			this.title = title;
			rbnLandscape = new RadioButton (rbnPortrait, Translator.GetString ("Landscape"));
			InitializeForm ();
			UpdatePreview (true);
		}

		/// <summary>The printer chosen first; the system's default one unless a page has its own.</summary>
		public virtual string DefaultPrinter => PrinterHelper.GetDefaultPrinterName ();

		/// <summary>The print document the preview shows.</summary>
		protected GtkFormPrintDocument PrintDocument => previewControl.Document;

		/// <summary>Builds the page: the preview, the printer and orientation choices and the buttons.</summary>
		protected virtual void InitializeForm ()
		{
			foreach (string printer in PrinterHelper.GetAllInstalledPrinters ())
				cboPrinter.AppendText (printer);
			cboPrinter.SetSelection (DefaultPrinter);
			cboPrinter.Changed += (sender, e) => OnPrinterChanged ();
			rbnPortrait.Toggled += (sender, e) => {
				paperOrientation = rbnPortrait.Active ? PaperOrientation.Portrait : PaperOrientation.Landscape;
				OnOrientationChanged ();
			};
			btnExport.Clicked += btnExport_Clicked;
			vboxControls.PackStart (cboPrinter, false, false, 0);
			vboxControls.PackStart (rbnPortrait, false, false, 0);
			vboxControls.PackStart (rbnLandscape, false, false, 0);
			vboxControls.PackStart (btnExport, false, false, 0);

			btnPrint.Clicked += btnPrint_Clicked;
			btnDocumentDesigner.Clicked += btnDocumentDesigner_Clicked;
			vboxControls.PackStart (btnPrint, false, false, 0);
			vboxControls.PackStart (btnDocumentDesigner, false, false, 0);

			algPrintPreview.Add (previewControl);
			var box = new HBox (false, 4);
			box.PackStart (algPrintPreview, true, true, 0);
			box.PackStart (vboxControls, false, false, 4);
			Add (box);
			box.ShowAll ();
			btnDocumentDesigner.Visible = PresentationDomain.DocumentDesigner != null;
		}

		/// <summary>Shows <see cref="paperOrientation"/> on the orientation buttons.</summary>
		protected void SetOrientationButtons ()
		{
			(paperOrientation == PaperOrientation.Landscape || paperOrientation == PaperOrientation.LandscapeReversed ? rbnLandscape : rbnPortrait).Active = true;
		}

		/// <summary>Called when another orientation is chosen; the preview is drawn again.</summary>
		protected virtual void OnOrientationChanged ()
		{
			UpdatePreview (false);
		}

		/// <summary>Called when another printer is chosen.</summary>
		protected virtual void OnPrinterChanged ()
		{
			PrintDocument?.SetPrinterSettings (cboPrinter.ActiveText);
		}

		/// <summary>Saves the pages to a PDF file the user chooses.</summary>
		protected virtual void btnExport_Clicked (object o, EventArgs e)
		{
			string file;
			if (PrintDocument == null || !PresentationDomain.OSIntegration.ChooseFileForSave (Translator.GetString ("Export"), null, PageTitle + ".pdf", out file,
				new Warehouse.Presentation.OS.FileChooserFilter { Name = "PDF", FileMasks = new [] { "*.pdf" } }))
				return;
			PrintDocument.ExportFilename = file;
			PrintDocument.Run (PrintOperationAction.Export);
		}

		public override string PageTitle
		{
			get { return title ?? document.Name ?? Translator.GetString ("Print preview"); }
		}

		/// <summary>The document on its form: the form registered under the page's form name, else the document's own.</summary>
		protected virtual GtkFormPrintDocument GetPrintDocument (string templateName = null)
		{
			CustomFormProvider provider = null;
			XElement root = formName != null && ComponentHelper.AddonForms.TryGetValue (formName, out provider) ? provider.GetFormRoot () : null;
			return new GtkFormPrintDocument (ComponentHelper.LoadForm (document, root, provider)) { JobName = PageTitle };
		}

		/// <summary>Shows the document's pages; with <paramref name="reload"/> its form is loaded again first.</summary>
		protected void UpdatePreview (bool reload)
		{
			if (reload || previewControl.Document == null) {
				previewControl.Document?.Dispose ();
				previewControl.Document = GetPrintDocument ();
			}
			previewControl.PrintDocument (reload);
		}

		public override void OnSwitchToThisPage ()
		{
			base.OnSwitchToThisPage ();
			UpdatePreview (true);
		}

		protected virtual void btnPrint_Clicked (object o, EventArgs e)
		{
			using (GtkFormPrintDocument print = GetPrintDocument ())
				print.Run (PrintOperationAction.PrintDialog);
		}

		protected virtual void btnDocumentDesigner_Clicked (object o, EventArgs e)
		{
			PresentationDomain.MainForm.AddNewPage (PresentationDomain.DocumentDesigner.GetPage (document));
		}

		protected override void OnPageClose ()
		{
			previewControl.Document?.Dispose ();
			base.OnPageClose ();
		}
	}
}
