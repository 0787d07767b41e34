using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Document = Warehouse.Business.Documents.Document;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Prints several documents at once: the user picks the currency (and the language) the
	/// documents that can be localized are printed in, which the derived dialog remembers, then
	/// chooses the printer once for all of them.
	/// </summary>
	public abstract class PrintMultipleDocuments : DialogBase
	{
		protected Dialog dlgPrintMultipleDocuments;
		protected Label lblDocuments;
		protected Label lblCurrency;
		protected ComboBox cboCurrency;
		protected Label lblLocale;
		protected Entry txtLocale;
		protected Button btnPrint;
		protected Button btnCancel;

		protected readonly Document [] documents;
		readonly Currency [] currencies = Currency.GetAll ().ToArray ();

		public override Dialog DialogControl => dlgPrintMultipleDocuments;

		protected PrintMultipleDocuments (params Document [] documents)
		{
			this.documents = documents ?? new Document [0];
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			dlgPrintMultipleDocuments = new Dialog { Name = "dlgPrintMultipleDocuments", BorderWidth = 6 };
			var hboTop = new HBox (false, 6);
			Image icon = GetDialogIcon ();
			if (icon != null)
				hboTop.PackStart (icon, false, false, 0);
			lblDocuments = new Label { Xalign = 0 };
			hboTop.PackStart (lblDocuments, true, true, 0);

			var tblSettings = new Table (2, 2, false) { ColumnSpacing = 6, RowSpacing = 4 };
			lblCurrency = new Label { Xalign = 0 };
			cboCurrency = ComboBox.NewText ();
			foreach (Currency currency in currencies)
				cboCurrency.AppendText (currency.Name);
			int selected = Array.FindIndex (currencies, c => c.Id == GetDefaultCurrencyId ());
			cboCurrency.Active = selected >= 0 ? selected : 0;
			lblLocale = new Label { Xalign = 0 };
			txtLocale = new Entry { Text = GetDefaultLocaleId () ?? string.Empty };
			tblSettings.Attach (lblCurrency, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			tblSettings.Attach (cboCurrency, 1, 2, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			tblSettings.Attach (lblLocale, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			tblSettings.Attach (txtLocale, 1, 2, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			// Only documents that can be localized take a currency and a language.
			tblSettings.NoShowAll = !documents.OfType<Receipt> ().Any (r => r.IsLocalizeable);

			dlgPrintMultipleDocuments.VBox.Spacing = 6;
			dlgPrintMultipleDocuments.VBox.PackStart (hboTop, false, true, 0);
			dlgPrintMultipleDocuments.VBox.PackStart (tblSettings, false, true, 0);
			Widget printSettings = CreatePrintSettingsWidget ();
			if (printSettings != null)
				dlgPrintMultipleDocuments.VBox.PackStart (printSettings, false, true, 0);
			dlgPrintMultipleDocuments.VBox.ShowAll ();
			btnCancel = (Button) dlgPrintMultipleDocuments.AddButton (string.Empty, ResponseType.Cancel);
			btnPrint = new Button (string.Empty) { Name = "btnPrint" };
			btnPrint.Clicked += btnPrint_Clicked;
			dlgPrintMultipleDocuments.ActionArea.PackStart (btnPrint, false, false, 0);
			dlgPrintMultipleDocuments.ActionArea.ShowAll ();
			base.InitializeForm ();
			InitializeFormStrings ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			SetDialogTitle ();
			lblDocuments.SetText (string.Format (Translator.GetString ("Documents to print: {0}"), documents.Length));
			lblCurrency.SetText (Translator.GetString ("Currency:"));
			lblLocale.SetText (Translator.GetString ("Language:"));
			btnPrint.Label = Translator.GetString ("Print");
			btnCancel.Label = Translator.GetString ("Cancel");
		}

		void btnPrint_Clicked (object sender, EventArgs e)
		{
			if (Print (PrintOperationAction.PrintDialog))
				dlgPrintMultipleDocuments.Respond (ResponseType.Ok);
		}

		/// <summary>
		/// Prints every document on its form, the localizable ones in the chosen currency and
		/// language, which are kept once all are printed; the printer the first one is printed on
		/// takes the others. False when none was printed or a form could not be made.
		/// </summary>
		public bool Print (PrintOperationAction action)
		{
			Currency currency = cboCurrency.Active >= 0 && cboCurrency.Active < currencies.Length ? currencies [cboCurrency.Active] : null;
			string locale = string.IsNullOrWhiteSpace (txtLocale.Text) ? null : txtLocale.Text.Trim ();
			PrintSettings settings = null;
			try {
				for (int i = 0; i < documents.Length; i++) {
					if (currency != null && documents [i] is Receipt receipt && receipt.IsLocalizeable)
						receipt.SetLocalization (currency.Id, currency.ExchangeRate, locale);
					PrepareDocumentForOutput (documents [i]);
					if (PrintPreviewDocument (documents [i], -1, documents [i].FormName))
						continue;
					using (var print = new GtkFormPrintDocument (ComponentHelper.LoadForm (documents [i])) { JobName = documents [i].Name ?? string.Empty }) {
						if (settings != null)
							print.PrintSettings = settings;
						if (print.Run (settings == null ? action : PrintOperationAction.Print) != PrintOperationResult.Apply)
							return false;
						settings = print.PrintSettings;
					}
				}
			} catch (Exception ex) {
				MessageError.ShowDialog (GetErrorWhileGeneratingMessage (), ErrorSeverity.Error, ex);
				return false;
			}
			// What the documents were printed in is kept for the next time.
			if (currency != null)
				SetDefaultCurrencyId (currency.Id);
			SetDefaultLocaleId (locale);
			return documents.Length > 0;
		}

		/// <summary>The derived dialog's own print settings, shown under the currency; null for none.</summary>
		protected virtual Widget CreatePrintSettingsWidget ()
		{
			return null;
		}

		/// <summary>Prints the document the derived dialog's own way, on the form given; false leaves it to this dialog.</summary>
		protected virtual bool PrintPreviewDocument (Document document, long documentTypeId, string documentLayout)
		{
			return false;
		}

		/// <summary>Readies a document just before it is printed.</summary>
		protected virtual void PrepareDocumentForOutput (Document document)
		{
		}

		protected abstract Image GetDialogIcon ();

		protected abstract void SetDialogTitle ();

		protected abstract long GetDefaultCurrencyId ();

		protected abstract void SetDefaultCurrencyId (long value);

		protected abstract string GetDefaultLocaleId ();

		protected abstract void SetDefaultLocaleId (string value);

		protected abstract string GetErrorWhileGeneratingMessage ();
	}
}
