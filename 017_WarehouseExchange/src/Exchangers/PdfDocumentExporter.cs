/*
 * Exports print forms to PDF through the GTK print pipeline, one file per form, after a license
 * check that blocks unregistered use entirely. SupportsType caches the exported-file processors
 * that apply to the requested type. Export later hands every written file to those processors,
 * then to the base ProcessExportedFiles step, so SupportsType must run before Export. ExportForm
 * renders each form to a temporary file and then moves it onto the target path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Gtk;

using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Licensing;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Component/DocumentExchange")]
	class PdfDocumentExporter : ExchangerBase, IDocumentExporter
	{
		/// <summary>
		/// Filled by SupportsType and read by Export; it stays null until SupportsType has been
		/// called, and the foreach in Export would then throw.
		/// </summary>
		private List<IExportedFileProcessor> fileProcessors;

		public PdfDocumentExporter()
		{
		}

		#region IDataExchanger implementation
		public override string ExchangeId
		{
			get
			{
				return "Pdf";
			}
		}

		public override string ExchangeType
		{
			get
			{
				return Translator.GetString("Pdf");
			}
		}

		/// <summary>
		/// Mask of used files
		/// </summary>
		public override string[] FileMasks
		{
			get
			{
				return new[] { "*.pdf"};
			}
		}

		/// <summary>
		/// Default extension to add to selected filename
		/// </summary>
		public override string DefaultFileExtension
		{
			get
			{
				return ".pdf";
			}
		}

		public override bool SupportsType(Type type)
		{
			fileProcessors = ComponentHelper.ExportedFileProcessors.Where(p => p.IsAvailableForType(type)).ToList();
			return base.SupportsType(type);
		}
		#endregion

		#region IDocumentExporter implementation
		public void Export(ExportDocumentSettings settings, IList<Form> forms)
		{
			EnsureLicensed();

			string fileName = System.IO.Path.GetFileNameWithoutExtension(settings.FileName);
			string pathTemplate = System.IO.Path.Combine(Path.GetDirectoryName(settings.FileName), fileName);
			string extension = Path.GetExtension(settings.FileName);
			// The first form keeps the chosen name, and later ones get a copy suffix before the
			// extension: for C:\out\Invoice.pdf, index 1 gives C:\out\Invoice copy.pdf and index 2
			// gives C:\out\Invoice copy2.pdf.
			string[] fileNames = forms.Select((form, i) =>
			{
				switch (i)
				{
					case 0:
						return ExportForm(settings.FileName, form, settings);
					case 1:
						return ExportForm(string.Format("{0} copy{1}", pathTemplate, extension), form, settings);
					default:
						return ExportForm(string.Format("{0} copy{2}{1}", pathTemplate, extension, i), form, settings);
				}
			}).ToArray();
			foreach (var fp in fileProcessors)
			{
				fp.ProcessExportedFile(settings, fileNames, forms);
			}
			ProcessExportedFiles(settings, fileNames);
		}

		static string ExportForm(string path, Form form, ExportDocumentSettings settings)
		{
			// With RecalculateForm set, the Clone result gets the queued layout passes and the
			// margins below; otherwise the margins are set on the caller's form itself.
			if (settings.RecalculateForm)
			{
				form = (Form)form.Clone();
				// Mark layout as dirty
				form.QueueCalculateDown(true);
				form.QueueAllocateDown(true);
				form.QueueRedistributeDown();
			}
			form.PrinterMargins = settings.Margins;
			GtkFormPrintDocument print = new GtkFormPrintDocument(form);
			string printer = null;

			if (settings.PrintSettings != null)
			{
				print.PrintSettings = settings.PrintSettings.Copy();
				// A blank printer name stays null when passed to SetPrinterSettings, and only a
				// custom paper size overrides the page setup.
				if (!string.IsNullOrWhiteSpace(settings.PrintSettings.Printer))
				{
					printer = settings.PrintSettings.Printer;
				}
				print.DefaultPageSetup.Orientation = settings.PrintSettings.Orientation;
				if (settings.PrintSettings.PaperSize != null && settings.PrintSettings.PaperSize.IsCustom)
				{
					print.DefaultPageSetup.PaperSize = settings.PrintSettings.PaperSize;
				}
			}
			print.SetPrinterSettings(printer);
			if (settings.PrintSettings == null)
			{
				print.DefaultPageSetup.Orientation = settings.PaperOrientation;
			}
			string fileName = Path.GetTempFileName();
			print.ExportFilename = fileName;
			using (PrintPreviewController pd = new PrintPreviewController(print))
			{
				print.Run(PrintOperationAction.Export);
			}
			// File.Move throws if the destination exists, so any earlier file at path is deleted
			// first; because Run writes to a temp file, an exception during it leaves that earlier
			// file untouched.
			if (File.Exists(path)) File.Delete(path);
			File.Move(fileName, path);
			return path;
		}
		#endregion

		void EnsureLicensed()
		{
			DisplayLicenseLimitationWarning();
			// A missing LicenseConsumer.Current counts as Invalid, and any status but Valid
			// throws, so nothing is written.
			if ((LicenseConsumer.Current?.Status ?? LicenseConsumerStatus.Invalid) != LicenseConsumerStatus.Valid)
			{
				throw new LicenseLimitationException(string.Format(Translator.GetString("The exchange has been blocked because {0} is not yet registered."), DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon());
			}
		}
	}
}
