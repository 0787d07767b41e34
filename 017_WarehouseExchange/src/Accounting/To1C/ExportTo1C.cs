/*
 * Gtk dialog that gathers settings for a 1C export and starts it. InitializeForm loads the Glade
 * layout, shows the configured program and version, adds a document-date range filter and reveals
 * the invoice options for versions other than 7.7. On OK, the date filter, the ticked document
 * kinds, the internal-ID flag and the trimmed prefix are copied into a new AccountingExporter1C. A
 * file dialog then supplies the export settings, and the export runs with any failure shown as an
 * error message. The Change button closes this dialog with Apply when its message box answers Yes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Glade;
using Warehouse.Component;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation.Reporting;
using Warehouse.Exchange.Exchangers;
using Warehouse.Business.Exchange;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;
using Warehouse.Business.Licensing;
using Warehouse.Presentation;

namespace Warehouse.Exchange.Accounting.To1C
{
	internal class ExportTo1C : DialogBase
	{
		[Widget] Gtk.Dialog dlgExportTo1C;
		[Widget] Gtk.Label lblProgram;
		[Widget] Gtk.Label lblProgramName;
		[Widget] Gtk.Button btnChange;
		[Widget] Gtk.Label lblPeriod;
		[Widget] Gtk.Table tblPeriod;
		[Widget] Gtk.Label lblDocuments;
		[Widget] Gtk.CheckButton chkPurchases;
		[Widget] Gtk.CheckButton chkSales;
		[Widget] Gtk.CheckButton chkWastes;
		[Widget] Gtk.CheckButton chkStockTakings;
		[Widget] Gtk.CheckButton chkTransfers;
		[Widget] Gtk.CheckButton chkWriteOffs;
		[Widget] Gtk.CheckButton chkReturns;
		[Widget] Gtk.CheckButton chkPaymentsAndCashBook;
		[Widget] Gtk.CheckButton chkProduction;
		[Widget] Gtk.CheckButton chkReceivedInvoices;
		[Widget] Gtk.CheckButton chkIssuedInvoices;
		[Widget] Gtk.CheckButton chkUseInternalIDs;
		[Widget] Gtk.Label lblPrefix;
		[Widget] Gtk.Entry txtPrefix;
		[Widget] Gtk.Button btnOK;
		[Widget] Gtk.Button btnCancel;

		ReportFilterDateRange dateRangeFilter;

		#region Инициализация

		public ExportTo1C ()
		{
			Initialize ();
		}

		public override Gtk.Dialog DialogControl {
			get { return dlgExportTo1C; }
		}

		protected override bool SaveDialogSettings {
			get {
				return false;
			}
		}

		protected override void InitializeForm ()
		{
			ComponentHelper.LoadLocalGlade (this, "ExportTo1C.glade", "XmlForm0");

			// Looks up the add-in whose ExchangeId matches the configured accounting program. When
			// none matches, the program label is left empty instead of throwing.
			IAccountingExporter addin = AddinManager.GetExtensionObjects<IAccountingExporter> ("/Warehouse/Business/AccountingExport")
				.FirstOrDefault (i => i.ExchangeId == AccountingConfiguration.Addin.AccountingProgram);

			lblProgramName.SetText (addin == null ? string.Empty : string.Format (Translator._1315_1Version, addin.ExchangeType, AccountingConfiguration.Addin.AccountingProgramVersion));

			// The range filter's label and entry go into the second row of tblPeriod, the label in
			// column 0 and the entry in column 1. ShowAll is needed because Gtk widgets added
			// after loading stay hidden until shown.
			dateRangeFilter = new ReportFilterDateRange (true, true, DataFilterLabel.DocsDateRange, DataField.DocumentDate);
			tblPeriod.Attach (((ReportEntryBase)dateRangeFilter).Label, 0, 1, 1, 2, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);
			tblPeriod.Attach (((ReportEntryBase)dateRangeFilter).EntryWidget, 1, 2, 1, 2, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Fill, 0, 1);
			tblPeriod.ShowAll ();

			// This code only ever sets the two invoice check boxes visible. Under 7.7 their
			// visibility stays as loaded from the Glade file.
			if (AccountingConfiguration.Addin.AccountingProgramVersion != Translator._797V7_7) {
				chkReceivedInvoices.Visible = chkIssuedInvoices.Visible = true;
			}

			btnOK.SetChildImage (FormHelper.LoadImage ("MenuIcons.Export.png"));
			btnCancel.SetChildImage (FormHelper.LoadImage ("Popups.Cancel.png"));

			base.InitializeForm();
			InitializeFormStrings();
		}
		#endregion

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgExportTo1C.Title = Translator.ExportTo1C_Title;
			lblProgram.SetText (Translator.ExportTo1C_Program);
			btnChange.SetChildLabelText (Translator.ExportTo1C_Change, false);
			lblPeriod.SetText (Translator.ExportTo1C_Period);
			lblDocuments.SetText (Translator.CommonDialog_Documents);
			chkPurchases.Label = Translator.ExportTo1C_Purchases;
			chkSales.Label = Translator.ExportTo1C_Sales;
			chkWastes.Label = Translator.ExportTo1C_Wastes;
			chkStockTakings.Label = Translator.OperationType_StockTakings;
			chkTransfers.Label = Translator.ExportTo1C_Transfers;
			chkWriteOffs.Label = Translator.ExportTo1C_WriteOffs;
			chkReturns.Label = Translator.ExportTo1C_Returns;
			chkPaymentsAndCashBook.Label = Translator.ExportTo1C_PaymentsAndCashBook;
			chkProduction.Label = Translator.ExportTo1C_Production;
			chkReceivedInvoices.Label = Translator.ExportTo1C_ReceivedInvoices;
			chkIssuedInvoices.Label = Translator.ExportTo1C_IssuedInvoices;
			chkUseInternalIDs.Label = Translator.ExportTo1C_UseInternalIDs;
			lblPrefix.SetText (Translator.ExportTo1C_Prefix);
			btnOK.SetChildLabelText (Translator.CommonDialog_OKButton, false);
			btnCancel.SetChildLabelText (Translator.CommonDialog_CancelButton, false);
		}

		/// <summary>
		/// Maps each ticked check box to the operation types it covers, and some boxes add several.
		/// For example, Transfers adds Transfer and TransferFromEmployee, Payments and cash book
		/// adds four types, and Production adds four. With nothing ticked the list is empty.
		/// </summary>
		IEnumerable<OperationType> GetDocumentsTypesToExport ()
		{
			var result = new List<OperationType> ();
			if (chkPurchases.Active)
				result.Add (OperationType.Receipt);
			if (chkSales.Active)
				result.Add (OperationType.Expense);
			if (chkWastes.Active)
				result.Add (OperationType.Utilization);
			if (chkStockTakings.Active)
				result.Add (OperationType.Inventory);
			if (chkTransfers.Active) {
				result.Add (OperationType.Transfer);
				result.Add (OperationType.TransferFromEmployee);
			}
			if (chkWriteOffs.Active)
				result.Add (OperationType.WriteOff);
			if (chkReturns.Active)
				result.Add (OperationType.ReturnsFromCustomer);
			if (chkPaymentsAndCashBook.Active) {
				result.Add (OperationType.IncomingPayment);
				result.Add (OperationType.OutgoingPayment);
				result.Add (OperationType.CashReceipt);
				result.Add (OperationType.CashExpense);
			}
			if (chkProduction.Active) {
				result.Add (OperationType.BillOfMaterialsProduction);
				result.Add (OperationType.ReturnFromProduction);
				result.Add (OperationType.Kitting);
				result.Add (OperationType.KittingDisassemble);
			}
			if (chkReceivedInvoices.Active) {
				result.Add (OperationType.ReceivedInvoice);
			}
			if (chkIssuedInvoices.Active) {
				result.Add (OperationType.IssuedInvoice);
			}
			return result;
		}


		void btnChange_Clicked (object sender, EventArgs e)
		{
			// Without access to add-in settings the user only sees an error, and the dialog stays
			// open.
			if (!BusinessDomain.RestrictionTree.HasAccess (Translator._211_AddinSettings)) {
				MessageError.ShowDialog (Translator.CommonDialog_ErrorNoAccess);
				return;
			}
			// The message shows the accounting program settings ID. If Run returns Yes the dialog
			// closes with Apply; any other answer leaves it open.
			var mBox = new Message (string.Empty, string.Empty, Translator.AddIn_ForAccountIDNumberMustBeFilled, AccountingConfiguration.Addin.GetAccountingProgramSettingsID (), false);
			using (mBox) {
				mBox.Buttons = MessageButtons.OKCancel;
				if (mBox.Run () == Gtk.ResponseType.Yes)
					dlgExportTo1C.Respond (Gtk.ResponseType.Apply);
			}
		}

		void btnOK_Clicked (object sender, EventArgs e)
		{
			// The filter is read from the date range at the moment OK is pressed, before the file
			// dialog opens.
			var filter = dateRangeFilter.GetDataFilter ();

			var exporter = new AccountingExporter1C () {
				OperationsFilter = filter,
			};
			exporter.DocumentTypesToExport.AddRange (GetDocumentsTypesToExport ());
			exporter.UseInternalID = chkUseInternalIDs.Active;
			// Leading and trailing spaces are dropped, so a blank box gives an empty prefix.
			exporter.Prefix = txtPrefix.Text.Trim ();

			ExportSettings settings;
			// Only an Ok response yields settings. Cancelling the file-name dialog returns without
			// exporting and leaves this dialog open.
			using (var dlgExportObjects = new ExportObjects (typeof (object), new FileNameFormat (exporter.DefaultFileFormat), exporter))
				if (dlgExportObjects.Run () == Gtk.ResponseType.Ok)
					settings = dlgExportObjects.GetSettings ();
				else
					return;

            // A second tracking event is sent when the settings carry a non-blank e-mail address.
            BusinessDomain.FeedbackProvider.TrackEvent("Export started", exporter.ExchangeId, null);
            if (!string.IsNullOrWhiteSpace(settings.Email))
                BusinessDomain.FeedbackProvider.TrackEvent("Export via Server started", exporter.ExchangeId, null);

		    // A license refusal shows the exception's own message, an IOException names the target
		    // file, and any other exception shows a generic failure. None of them is rethrown.
		    try {
		        exporter.Export(settings);
		    }
			catch (LicenseLimitationException ex) {
				MessageError.ShowDialog (ex.Message, ex: ex);
			}
			catch (System.IO.IOException exIO) {
				MessageError.ShowDialog (string.Format (Translator.CommonDialog_ErrorSavingFile, settings.FileName), ex: exIO);
			}
			catch (Exception ex) {
				MessageError.ShowDialog (Translator.CommonDialog_OperationFail, ex: ex);
			}

            // This line is reached after success and after any caught error alike, so the dialog
            // closes with Ok in both cases.
            dlgExportTo1C.Respond(Gtk.ResponseType.Ok);
		}

		void btnCancel_Clicked (object sender, EventArgs e)
		{
			dlgExportTo1C.Respond (Gtk.ResponseType.Cancel);
		}
	}
}
