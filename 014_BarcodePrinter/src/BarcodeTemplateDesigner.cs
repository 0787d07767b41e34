/*
 * Hosts a designer page that edits a barcode label's form and shows a preview of it filled with
 * the first of the sale items to print. Create passes a label print job and the item list to the
 * private constructor through static fields, and InitializeForm copies them into its own job and
 * then clears them. That job's label holds the template XML and the label size. GetPrintDocument
 * builds the design document from them, and RefreshPreview builds a separate preview document.
 * Save, print and export act on the design form and are refused unless the license is active;
 * import replaces the design form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

using Gtk;
using Glade;
using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Component.Documenting;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;
using Warehouse.Presentation.Widgets;
using Warehouse.BarcodePrinter;
using Warehouse.DocumentDesigner;

    class BarcodeTemplateDesigner : WbpDocumentDesigner
    {
		#region Fields (4)

        /// <summary>
        /// The designer's own print job. It is shared by every method here; its label carries the
        /// current template XML and the label size.
        /// </summary>
        private static LabelPrintJob barcodePrinting;
        /// <summary>
        /// The items handed over by Create. Only the first is used, to fill the preview.
        /// </summary>
        private static IList<SaleDetail> barcodesPrintable;
        /// <summary>
        /// Hand-off slot filled by Create and cleared by InitializeForm once its sheet, template
        /// and size have been copied.
        /// </summary>
        private static LabelPrintJob barcode;
        /// <summary>
        /// Hand-off slot filled by Create. InitializeForm moves it into barcodesPrintable and sets
        /// it back to null.
        /// </summary>
        private static IList<SaleDetail> barcodesToPrint;
        /// <summary>The label's form being designed, on the label's paper size.</summary>
        private GtkFormPrintDocument PrintDocument;
        /// <summary>The first item's label, under the design.</summary>
        private PrintPreview printPreview;

		#endregion Fields

		#region Constructors (1)

        /// <summary>
        /// Private, so instances are made through Create, which must fill the static hand-off
        /// fields first. The null passed to the base is kept as is.
        /// </summary>
        private BarcodeTemplateDesigner() : base(null)
        {
            InitializeForm();
        }

		#endregion Constructors

		#region Properties (3)

        public override string PageTitle
        {
            get
            {
                return "Barcode printer";
            }
        }

        public override string PageDescription
        {
            get { return "This designer prepares barcode, that can be produced with the label printers"; }
        }

        public string DefaultPrinter
        {
            get
            {
				return BarcodePrinterConfig.Addin.BarcodePrinter;
			}
		}

		#endregion Properties

		#region Methods (10)

		#region Public methods (1)

        /// <summary>
        /// Stores both arguments in static fields before constructing, because the constructor
        /// takes no parameters and reads them from there.
        /// </summary>
        public static BarcodeTemplateDesigner Create(LabelPrintJob barcode, IList<SaleDetail> barcodesToPrint)
        {
            BarcodeTemplateDesigner.barcode = barcode;
            BarcodeTemplateDesigner.barcodesToPrint = barcodesToPrint;
            return new BarcodeTemplateDesigner();
        }

		#endregion Public methods

		#region Protected methods (9)

		#region Methods inherited from WbpDocumentDesigner

        private void InitializeForm()
		{
            // The lambda delays reading PrintDocument. That field is only assigned further down,
            // after the label template and size it depends on have been copied.
            barcodePrinting = new LabelPrintJob(
                () => PrintDocument,
                BarcodePrinterConfig.Addin.LastSheet,
                BarcodePrinterConfig.Addin.LastLabel);
			// The sheet, template and size are copied from the caller's job, so edits here change
			// this designer's own job.
			barcodePrinting.GetSheet().CopyFrom(barcode.GetSheet());
			barcodePrinting.GetLabel().Template = barcode.GetLabel().Template;
			barcodePrinting.GetLabel().Size = barcode.GetLabel().Size;
			// Clearing the hand-off fields stops a later Create call from seeing stale values.
			barcode = null;
			barcodesPrintable = barcodesToPrint;
			barcodesToPrint = null;
            // GetPrintDocument needs the template and size copied above, so it must run after
            // them.
            PrintDocument = GetPrintDocument();
            LoadForm(PrintDocument.FormToPrint, null);
            btnImport.Visible = true;
            var btnPrint = new Button { Label = Translator.GetString("Print") };
            btnPrint.Clicked += btnPrint_Clicked;
            ((Box) btnSave.Parent).PackStart(btnPrint, false, false, 0);
            btnPrint.Show();
            // Builds the preview once the design form is loaded.
            RefreshPreview();
		}

        /// <summary>
        /// Creates the form from the label's template XML with an empty PriceListItem as its data,
        /// inside a DesignScope. The label's attachments are then loaded into the form.
        /// </summary>
        private GtkFormPrintDocument GetPrintDocument(string template = null)
        {
            Form formToPrint;
            using (new DesignScope())
                formToPrint = DocumentHelper.FormObjectCreator.CreateForm(barcodePrinting.GetLabel().Template, new PriceListItem());
            barcodePrinting.GetLabel().LoadAttachments(formToPrint);

            FullPagePrintDocument printDocument = new FullPagePrintDocument(formToPrint);
            // The label size is divided by 1.3899 and passed as millimetres. For example, a width
            // of 139 gives about 100.0 mm.
            printDocument.SetCustomPaperSize(barcodePrinting.GetLabel().Size.Width / 1.3899, barcodePrinting.GetLabel().Size.Height / 1.3899, Unit.Mm);
            // Writes the form's XML back to the label, so the template matches the form just
            // built.
            barcodePrinting.GetLabel().Template = formToPrint.GetXmlElement();
            return printDocument;
        }

        private void OnDesignSurfacePropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to the design form itself are handled.
            if (e.PropertyName != "DesignForm")
                return;
            // Keeps the job's template in step with the form being edited, so anything built from
            // the job uses the latest design.
            barcodePrinting.GetLabel().Template = PrintDocument.FormToPrint.GetXmlElement();
        }

        /// <summary>
        /// Builds a new preview document for the first item in barcodesPrintable; FirstOrDefault
        /// yields null when the list is empty. The previous document and its form are disposed
        /// first.
        /// </summary>
        private void RefreshPreview()
        {
            if (printPreview != null)
            {
                printPreview.Document.FormToPrint.Dispose();
                printPreview.Document.Dispose();
            }
            GtkFormPrintDocument printForm = new FullPagePrintDocument(barcodePrinting.CreateDetailForm(barcodesPrintable.FirstOrDefault()));

            // The preview uses the configured label printer and the same millimetre size as the
            // design document.
            printForm.SetPrinterSettings(DefaultPrinter);
            printForm.SetCustomPaperSize(barcodePrinting.GetLabel().Size.Width / 1.3899, barcodePrinting.GetLabel().Size.Height / 1.3899, Unit.Mm);
            // The preview is shown under the design.
            if (printPreview == null)
            {
                // The preview widget is created once, 200 pixels high, and packed into the box
                // that holds the save button's parent. Later calls only swap its document.
                printPreview = new PrintPreview { HeightRequest = 200 };
                ((Box) btnSave.Parent.Parent).PackStart(printPreview, false, true, 0);
                printPreview.Show();
            }
            printPreview.Document = printForm;
            printPreview.PrintDocument(true);
        }

        /// <summary>
        /// Saves the design form as a named barcode label. Names of existing labels are passed to
        /// the dialog, and the entered name is remembered as the last label.
        /// </summary>
        protected override void btnSave_Clicked(object o, EventArgs e)
        {
            LicenseConsumer licenseManager = LicenseConsumer.Current();
            if (licenseManager == null || licenseManager.Status != LicenseConsumerStatus.Active)
            {
                MessageError.ShowDialog(Translator.GetString("One or more actions are not possible due to missing or invalid license"));
                return;
            }

            IEnumerable<string> allTypes = BarcodeLabel.GetAll().Select(label => label.Name);
            using (EnterNameDialog dlgSave = new EnterNameDialog(PrintDocument.FormToPrint.FormName, allTypes))
            {
                ResponseType result = (ResponseType)dlgSave.Run();
                if (result == ResponseType.Ok)
                {
                    BarcodeLabel.Save(PrintDocument.FormToPrint, dlgSave.GetEnteredName());
                    BarcodePrinterConfig.Addin.LastLabel = dlgSave.GetEnteredName();
                }
            }

        }

        /// <summary>
        /// Prints the design document itself, not the preview. The printer settings are applied
        /// again before each run.
        /// </summary>
        private void btnPrint_Clicked(object o, EventArgs e)
        {
            LicenseConsumer licenseManager = LicenseConsumer.Current();
            if (licenseManager == null || licenseManager.Status != LicenseConsumerStatus.Active)
            {
                MessageError.ShowDialog(Translator.GetString("Unable to print within evaluation period"));
                return;
            }

            PrintDocument.SetPrinterSettings(DefaultPrinter);
            PrintDocument.Run(PrintOperationAction.Print);
        }

        protected override void btnExport_Clicked(object o, EventArgs e)
        {
            LicenseConsumer licenseManager = LicenseConsumer.Current();
            if (licenseManager == null || licenseManager.Status != LicenseConsumerStatus.Active)
            {
                MessageError.ShowDialog(Translator.GetString("One or more actions are not possible due to missing or invalid license"));
                return;
            }
            // Starts in the last export folder if it still exists, otherwise in the user's
            // personal folder.
            string defaultFolder = System.IO.Directory.Exists(BarcodePrinterConfig.Addin.LastBarcodeTemplateExportFolder) ? BarcodePrinterConfig.Addin.LastBarcodeTemplateExportFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            FileChooserFilter designerTemplateFilter = new FileChooserFilter { Name = "Templates Files (v5)", FileMasks = new string[] { "*.bctemplate" } };
            string fileSelected;
            if (!PresentationDomain.OSIntegration.ChooseFileForSave(Translator.GetString("Save designer template"), defaultFolder, "BarcodeTemplate", out fileSelected, designerTemplateFilter))
                return;

            // Remembers the chosen folder even if the export then fails.
            BarcodePrinterConfig.Addin.LastBarcodeTemplateExportFolder = System.IO.Path.GetDirectoryName(fileSelected);
            XElement wbpTemplate = DocumentForm.GetXmlElement();
            try
            {
                // Collects every Image element in the form XML. Each one with a KeyAttachment
                // attribute adds its file name to attachmentKeys, and the HashSet keeps duplicates
                // only once.
                List<XElement> imageElements = wbpTemplate.Descendants().Where(elem => elem.Name == "Image").ToList();
                HashSet<string> attachmentKeys = new HashSet<string>();
                foreach (XElement imageElem in imageElements)
                {
                    XAttribute keyOfAttachment = imageElem.Attribute("KeyAttachment");
                    if (keyOfAttachment == null)
                        continue;

                    string imageFileName = System.IO.Path.GetFileName(keyOfAttachment.Value);
                    attachmentKeys.Add(imageFileName);

                    // An image whose file name matches no attachment already on the form is loaded
                    // from disk and added. If loading fails, the error is only logged and the
                    // export goes on without that image.
                    if (!string.IsNullOrEmpty(imageFileName) && !DocumentForm.Attachments.Any(atch => atch.Key == imageFileName))
                    {
                        // The image is looked up at the location stored in the attribute,
                        // including any directory part it holds.
                        string imagePath = keyOfAttachment.Value;
                        if (System.IO.File.Exists(imagePath))
                        {
                            try
                            {
                                DocumentForm.Attachments.Add(Picture.GetAttachment(imagePath, new PixbufBitmap()));
                            }
                            catch (Exception ex)
                            {
                                ErrorHandling.LogException(ex);
                            }
                        }
                    }
                }
                // Writes the template XML, together with the attachments named in attachmentKeys,
                // to the chosen file.
                PackageTemplate(wbpTemplate, fileSelected, attachmentKeys);
            }
            catch (Exception ex)
            {
                MessageError.ShowDialog(Translator.GetString("Error exporting temaplate"), ErrorSeverity.Error, ex);
            }
        }

        /// <summary>
        /// Opens a .bctemplate file and replaces the design form with its content and attachments.
        /// Any unpack or load failure is reported in an error dialog.
        /// </summary>
        protected override void btnImport_Clicked(object o, EventArgs e)
		{
            string defaultFolder = System.IO.Directory.Exists(BarcodePrinterConfig.Addin.LastBarcodeTemplateExportFolder) ? BarcodePrinterConfig.Addin.LastBarcodeTemplateExportFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            FileChooserFilter designerTemplateFilter = new FileChooserFilter { Name = "Templates Files (v5)", FileMasks = new string[] { "*.bctemplate" } };
            string fileSelected;
            if (!PresentationDomain.OSIntegration.ChooseFileForOpen(Translator.GetString("Import WBP designer template"), defaultFolder, out fileSelected, designerTemplateFilter))
                return;

            BarcodePrinterConfig.Addin.LastBarcodeTemplateExportFolder = System.IO.Path.GetDirectoryName(fileSelected);

            List<FormAttachment> attachments = null;
            try
			{
                // A null result means the file holds no template under the BarcodeTemplate name,
                // so it is rejected.
                XElement template = WbpDocumentDesigner.UnpackageTemplate(out attachments, fileSelected, "BarcodeTemplate");
                if (template == null)
                {
                    MessageError.ShowDialog(Translator.GetString("Selected file is not a Barcode Printer template"), ErrorSeverity.Error);
                    return;
                }
                using (new DesignScope())
                    LoadForm(DocumentHelper.FormObjectCreator.CreateForm(template, new PriceListItem()), attachments);
			}
			catch (Exception ex)
			{
                MessageError.ShowDialog(Translator.GetString("Error loading Barcode Printer template"), ErrorSeverity.Error, ex);
			}
        }

        /// <summary>
        /// Disposes the preview's form and document, when a preview exists, before the base page
        /// closes.
        /// </summary>
        protected override void OnPageClose()
        {
            if (printPreview != null)
                printPreview.Document.FormToPrint.Dispose();
            if (printPreview != null)
                printPreview.Document.Dispose();
            base.OnPageClose();
        }

		#endregion Methods inherited from WbpDocumentDesigner

		#endregion Protected methods

		#endregion Methods
	}
