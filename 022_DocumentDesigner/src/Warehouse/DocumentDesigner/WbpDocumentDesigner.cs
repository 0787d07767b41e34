using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Gtk;
using ICSharpCode.SharpZipLib.Zip;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;

namespace Warehouse.DocumentDesigner
{
	/// <summary>
	/// The work-book page that designs a document's print form (DocumentDesignerAddin gives it at
	/// /Warehouse/Presentation/DocumentDesigner): the form of the document's template is made in design
	/// mode (DesignScope) and drawn on the page. Save writes it back as the document's template file;
	/// Export packs it with its attachments into a template file, Import loads one.
	/// </summary>
	public class WbpDocumentDesigner : WbpBase
	{
		/// <summary>The kind of template a document's package holds.</summary>
		public const string DocumentTemplateType = "DocumentTemplate";

		private const string TemplateEntry = ".xml";
		private const string AttachmentsFolder = "attachments/";

		private readonly DocumentBase document;
		private readonly DrawingArea drawingArea;
		protected readonly Button btnSave;
		protected readonly Button btnExport;
		protected readonly Button btnImport;

		public Form DocumentForm { get; private set; }

		protected WbpDocumentDesigner (DocumentBase document)
		{
			this.document = document;
			btnSave = new Button { Name = "btnSave", Label = Translator.GetString ("Save") };
			btnExport = new Button { Name = "btnExport", Label = Translator.GetString ("Export") };
			btnImport = new Button { Name = "btnImport", Label = Translator.GetString ("Import") };
			btnSave.Clicked += btnSave_Clicked;
			btnExport.Clicked += btnExport_Clicked;
			btnImport.Clicked += btnImport_Clicked;
			var buttons = new HButtonBox { Layout = ButtonBoxStyle.Start, Spacing = 4 };
			buttons.PackStart (btnSave, false, false, 0);
			buttons.PackStart (btnExport, false, false, 0);
			buttons.PackStart (btnImport, false, false, 0);

			drawingArea = new DrawingArea { Name = "designSurface" };
			drawingArea.ExposeEvent += DrawingAreaExposeEvent;
			var scroll = new ScrolledWindow ();
			scroll.AddWithViewport (drawingArea);
			var box = new Gtk.VBox (false, 4);
			box.PackStart (buttons, false, false, 0);
			box.PackStart (scroll, true, true, 0);
			Add (box);
			box.ShowAll ();

			// A page that designs a form of its own (the label designer) has no document and loads its form itself.
			if (document != null)
				using (new DesignScope ())
					LoadForm (ComponentHelper.LoadForm (document), null);
		}

		public static WbpDocumentDesigner Create (DocumentBase document)
		{
			return new WbpDocumentDesigner (document);
		}

		public override string PageTitle
		{
			get { return Translator.GetString ("Document designer") + ": " + document.Name; }
		}

		/// <summary>The file the document's template is kept in: its own, or its file name in its templates folder.</summary>
		public string TemplateFile
		{
			get
			{
				string folder = document.BaseFolder ?? BusinessDomain.AppConfiguration.DocumentTemplatesFolder;
				return document.TemplateFile ?? System.IO.Path.Combine (string.IsNullOrEmpty (folder) ? StoragePaths.CustomDocumentsFolder : folder, document.FileName);
			}
		}

		/// <summary>Puts the form in the design, with the attachments that came with it, if any.</summary>
		public void LoadForm (Form form, List<FormAttachment> attachments)
		{
			if (attachments != null) {
				form.Attachments.Clear ();
				form.Attachments.AddRange (attachments);
			}
			DocumentForm = form;
			drawingArea.QueueDraw ();
		}

		/// <summary>Writes the designed form back as the document's template.</summary>
		public void SaveTemplate ()
		{
			string file = TemplateFile;
			Directory.CreateDirectory (System.IO.Path.GetDirectoryName (System.IO.Path.GetFullPath (file)));
			DocumentForm.GetXmlElement ().Save (file);
			document.TemplateFile = file;
		}

		protected virtual void btnSave_Clicked (object o, EventArgs e)
		{
			try {
				SaveTemplate ();
			} catch (Exception ex) {
				MessageError.ShowDialog (Translator.GetString ("Error saving the template"), ErrorSeverity.Error, ex);
			}
		}

		protected virtual void btnExport_Clicked (object o, EventArgs e)
		{
			var filter = new FileChooserFilter { Name = Translator.GetString ("Template files"), FileMasks = new [] { "*.template" } };
			if (!PresentationDomain.OSIntegration.ChooseFileForSave (Translator.GetString ("Save designer template"), DocumentDesignerConfig.Addin.LastDocumentTemplateExportFolder, document.FormName, out string file, filter))
				return;

			DocumentDesignerConfig.Addin.LastDocumentTemplateExportFolder = System.IO.Path.GetDirectoryName (file);

			try {
				PackageTemplate (DocumentForm.GetXmlElement (), file, DocumentForm.Attachments.Select (a => a.Key));
			} catch (Exception ex) {
				MessageError.ShowDialog (Translator.GetString ("Error exporting the template"), ErrorSeverity.Error, ex);
			}
		}

		protected virtual void btnImport_Clicked (object o, EventArgs e)
		{
			var filter = new FileChooserFilter { Name = Translator.GetString ("Template files"), FileMasks = new [] { "*.template" } };
			if (!PresentationDomain.OSIntegration.ChooseFileForOpen (Translator.GetString ("Import designer template"), DocumentDesignerConfig.Addin.LastDocumentTemplateImportFolder, out string file, filter))
				return;

			DocumentDesignerConfig.Addin.LastDocumentTemplateImportFolder = System.IO.Path.GetDirectoryName (file);

			try {
				ImportTemplate (file);
			} catch (Exception ex) {
				MessageError.ShowDialog (Translator.GetString ("Error loading the template"), ErrorSeverity.Error, ex);
			}
		}

		/// <summary>Loads the document template the package holds into the design; false when it holds another kind.</summary>
		public bool ImportTemplate (string file)
		{
			XElement template = UnpackageTemplate (out List<FormAttachment> attachments, file, DocumentTemplateType);
			if (template == null)
				return false;

			using (new DesignScope ())
				LoadForm (DocumentHelper.FormObjectCreator.CreateForm (template, document), attachments);
			return true;
		}

		/// <summary>
		/// Writes a template package: a zip holding the template as "&lt;kind&gt;.xml" and the form's
		/// attachments named by <paramref name="attachmentKeys"/> under "attachments/".
		/// </summary>
		public void PackageTemplate (XElement template, string file, IEnumerable<string> attachmentKeys, string templateType = DocumentTemplateType)
		{
			var keys = new HashSet<string> (attachmentKeys);
			using (var zip = new ZipOutputStream (File.Create (file))) {
				zip.PutNextEntry (new ZipEntry (templateType + TemplateEntry));
				template.Save (zip);
				foreach (FormAttachment attachment in DocumentForm.Attachments.Where (a => keys.Contains (a.Key))) {
					zip.PutNextEntry (new ZipEntry (AttachmentsFolder + attachment.Key));
					zip.Write (attachment.Data, 0, attachment.Data.Length);
				}
			}
		}

		/// <summary>
		/// Reads a template package that PackageTemplate wrote: the template of the kind
		/// <paramref name="templateType"/> and its attachments; null when the package holds no template of that kind.
		/// </summary>
		public static XElement UnpackageTemplate (out List<FormAttachment> attachments, string file, string templateType)
		{
			attachments = new List<FormAttachment> ();
			using (var zip = new ZipFile (file)) {
				ZipEntry entry = zip.GetEntry (templateType + TemplateEntry);
				if (entry == null)
					return null;

				XElement template;
				using (Stream stream = zip.GetInputStream (entry))
					template = XElement.Load (stream);
				foreach (ZipEntry attachment in zip.Cast<ZipEntry> ().Where (a => a.IsFile && a.Name.StartsWith (AttachmentsFolder, StringComparison.Ordinal)))
					using (Stream stream = zip.GetInputStream (attachment))
					using (var data = new MemoryStream ()) {
						stream.CopyTo (data);
						string key = attachment.Name.Substring (AttachmentsFolder.Length);
						attachments.Add (new FormAttachment { Key = key, Format = System.IO.Path.GetExtension (key).TrimStart ('.'), Data = data.ToArray () });
					}
				return template;
			}
		}

		/// <summary>Draws the form's first page on the design surface, A4 wide unless the form has its own page size.</summary>
		private void DrawingAreaExposeEvent (object o, ExposeEventArgs args)
		{
			if (DocumentForm == null)
				return;

			if (DocumentForm.PageWidth <= 0 || DocumentForm.PageHeight <= 0) {
				DocumentForm.PageWidth = 595;
				DocumentForm.PageHeight = 842;
			}
			drawingArea.SetSizeRequest ((int) DocumentForm.PageWidth, (int) DocumentForm.PageHeight);
			using (Cairo.Context context = Gdk.CairoHelper.Create (drawingArea.GdkWindow))
			using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context)) {
				context.SetSourceRGB (1, 1, 1);
				context.Rectangle (0, 0, DocumentForm.PageWidth, DocumentForm.PageHeight);
				context.Fill ();
				context.SetSourceRGB (0, 0, 0);
				using (new DrawingProviderCairo (context, layout))
					DocumentForm.Draw (0, new Warehouse.Business.Geometry.PointD ());
			}
		}
	}
}
