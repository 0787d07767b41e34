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
		protected readonly Button btnPrint;
		protected readonly Button btnDocumentDesigner;

		public WbpPrintPreview (DocumentBase document, string formName = null, string title = null)
		{
			this.document = document;
			this.formName = formName;
			this.title = title;

			btnPrint = new Button { Name = "btnPrint", Label = Translator.GetString ("Print") };
			btnPrint.Clicked += btnPrint_Clicked;
			btnDocumentDesigner = new Button { Name = "btnDocumentDesigner", Label = Translator.GetString ("Document designer") };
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

			UpdatePreview (true);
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
