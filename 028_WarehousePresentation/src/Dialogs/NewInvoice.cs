/*
 * Collects the details of a new invoice for a Sale or Purchase operation, saves it through the
 * device manager and, for sales, can print it. The constructor builds the Invoice from the
 * operation. InitializeForm loads the Glade dialog, sets up the print options and subscribes the
 * handlers. InitializeEntries pre-fills the fields and suggestion lists. On OK, CheckEntries
 * parses and checks each field into private fields, and btnOK_Clicked copies those into the
 * invoice, finalizes it with retry on hardware errors and then previews it for printing. The print
 * check boxes write their state straight into the application configuration, so the choice is
 * remembered even if the dialog is cancelled.
 */
using System;
using System.Collections.Generic;
using Glade;
using GLib;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;
using TranslationProvider = Warehouse.Business.Translator;

namespace Warehouse.Presentation.Dialogs
{
    /// <summary>
    /// NewInvoice Dialog
    /// </summary>
    public class NewInvoice : DialogBase
    {
        /// <summary>
        /// The source operation. Its PartnerId feeds the suggestion lists and its Date pre-fills
        /// the tax date.
        /// </summary>
        private readonly Operation operation;
        /// <summary>
        /// Non-null when the operation is a Sale. A non-null sale selects the "Issue" title, shows
        /// the print frame, turns on the duplicate-number check and allows fiscal printing.
        /// </summary>
        private readonly Sale sale;
        /// <summary>
        /// Non-null when the operation is a Purchase. It is only used in the constructor to pick
        /// CreateFromPurchase.
        /// </summary>
        private readonly Purchase purchase;
        /// <summary>
        /// Created once in the constructor and filled in by btnOK_Clicked. Callers read it through
        /// the Invoice property.
        /// </summary>
        private readonly Invoice invoice;

        // ---

        private long invoiceNumber;
        /// <summary>
        /// These parsed values, together with invoiceNumber, are written only by CheckEntries and
        /// read by btnOK_Clicked right after CheckEntries returns true. They hold nothing
        /// meaningful before that call.
        /// </summary>
        private long referenceNumber;
        private DateTime invoiceDate;
        /// <summary>
        /// DateTime.MinValue here, and in taxDate, means the optional entry was left empty.
        /// </summary>
        private DateTime referenceDate;
        private DateTime taxDate;

        #region Glade generated code

        #pragma warning disable 169, 649

        /// <summary>
        /// All [Widget] fields are bound by name when Autoconnect runs in InitializeForm, so they
        /// stay null before the form is loaded.
        /// </summary>
        [Widget]
        protected Gtk.Dialog dlgNewInvoice;
        [Widget]
        protected Gtk.Button btnOK, btnCancel;

        // Main frame
        [Widget]
        protected Gtk.Frame fraMain;
        [Widget]
        protected Gtk.Label lblMain, lblNumber, lblDate, lblRefNumber, lblRefDate;
        [Widget]
        protected Gtk.Label lblRecipient, lblEGN, lblProvider;
        [Widget]
        protected Gtk.Entry txtNumber, txtDate, txtRefNumber, txtRefDate;
        /// <summary>
        /// These combo entries accept free text and offer suggestions. Their values are read back
        /// through Entry.Text, not through a selected item.
        /// </summary>
        [Widget]
        protected Gtk.ComboBoxEntry cbeRecipient, cbeEGN, cbeProvider;

        // Additional frame
        [Widget]
        protected Gtk.Frame fraAdditional;
        [Widget]
        protected Gtk.Label lblAdditional, lblPaymentType, lblTaxDate, lblReason, lblDescription, lblPointOfSale;
        /// <summary>
        /// Rows are keyed by PaymentType Id, and btnOK_Clicked reads that key back as the payment
        /// method id.
        /// </summary>
        [Widget]
        protected Gtk.ComboBox cboPaymentType;
        [Widget]
        protected Gtk.Entry txtTaxDate;
        [Widget]
        protected Gtk.ComboBoxEntry cbeReason;
        [Widget]
        protected Gtk.Entry txtDescription, txtPointOfSale;

        // Print frame
        [Widget]
        protected Gtk.Frame fraPrint;
        [Widget]
        protected Gtk.Label lblPrint;
        /// <summary>
        /// The whole print frame is hidden for purchases, and its settings are only acted on when
        /// sale is non-null.
        /// </summary>
        [Widget]
        protected Gtk.CheckButton chkPrintOriginal, chkPrintCopy;
        [Widget]
        protected Gtk.SpinButton spnPrintCopy;
        [Widget]
        protected Gtk.CheckButton chkPrintFiscal;

		#pragma warning restore 169, 649

		#endregion
		
        /// <summary>
        /// Accepts only a Sale or a Purchase. Any other operation type throws before any UI is
        /// built.
        /// </summary>
        public NewInvoice(Operation operation)
        {
            this.operation = operation;
            this.sale = operation as Sale;
            this.purchase = operation as Purchase;

            // The invoice must exist before Initialize, because InitializeEntries reads
            // invoice.NumberString to pre-fill the number entry.
            if (sale != null) {
                this.invoice = Invoice.CreateFromSale(sale);
            } else if (purchase != null) {
                this.invoice = Invoice.CreateFromPurchase(purchase);
            } else {
                throw new ArgumentException("Operation in neither Sale nor Purchase!", "operation");
            }
        
            // fraPrint is a Glade widget bound in InitializeForm, so the visibility below relies
            // on the form being loaded by this point.
            Initialize();
            fraPrint.Visible = sale != null;
        }

        #region Form Overrides

        /// <summary>
        /// Gets the the dialog window control.
        /// </summary>
        /// <value>The dialog control.</value>
        public override Gtk.Dialog DialogControl
        {
            get { return dlgNewInvoice; }
        }

        /// <summary>
        /// The invoice as filled in on OK. It has the user's values only after the dialog has
        /// responded with Ok.
        /// </summary>
        public Invoice Invoice
        {
            get { return invoice; }
        }

        // ---

        protected override void InitializeForm()
        {
            // Loads the dlgNewInvoice definition from Common.glade. Autoconnect then binds the
            // [Widget] fields of this object by name.
            var gxml = FormHelper.LoadGladeXML("Common.glade", "dlgNewInvoice");
            gxml.Autoconnect(this);
            
            dlgNewInvoice.Icon = FormHelper.LoadImage("Icons.Invoice16.png").Pixbuf;
			// A sale gives "Issue Invoice" and a purchase gives "Receive Invoice".
			dlgNewInvoice.Title = sale != null ? TranslationProvider.GetString("Issue Invoice") : TranslationProvider.GetString("Receive Invoice");
			
			ComponentHelper.SetChildImage(btnOK, null, FormHelper.LoadImage("Icons.Ok24.png"));
			ComponentHelper.SetChildImage(btnCancel, null, FormHelper.LoadImage("Icons.Cancel24.png"));

            // Makes OK the default widget, so activating the default triggers it.
            dlgNewInvoice.Default = btnOK;

            // Closing the window goes through the same path as Cancel.
            dlgNewInvoice.DeleteEvent += dlgNewInvoice_DeleteEvent;

            // When the document printer is enabled, the remembered print choices are restored.
            // Otherwise both boxes are cleared, the copy count is reset to 1 and all three
            // controls are greyed out.
            if (BusinessDomain.AppConfiguration.DocumentPrinterEnabled) {
                chkPrintOriginal.Active = BusinessDomain.AppConfiguration.InvoicePrintOriginal;
                chkPrintCopy.Active = BusinessDomain.AppConfiguration.InvoicePrintCopy;
                spnPrintCopy.Value = BusinessDomain.AppConfiguration.InvoicePrintCopyNumber;
                chkPrintOriginal.Sensitive = true;
                chkPrintCopy.Sensitive = true;
                spnPrintCopy.Sensitive = true;
            } else {
                chkPrintOriginal.Active = false;
                chkPrintCopy.Active = false;
                spnPrintCopy.Value = 1;
                chkPrintOriginal.Sensitive = false;
                chkPrintCopy.Sensitive = false;
                spnPrintCopy.Sensitive = false;
            }
            
            // Fiscal printing is offered only when a fiscal printer is enabled and the workflow
            // allows a sale without a receipt. Otherwise it is forced off.
            if (BusinessDomain.AppConfiguration.FiscalPrinterEnabled && BusinessDomain.WorkflowManager.AllowSaleWithoutReceipt) {
                chkPrintFiscal.Active = BusinessDomain.AppConfiguration.InvoicePrintFiscal;
                chkPrintFiscal.Sensitive = true;
            } else {
                chkPrintFiscal.Active = false;
                chkPrintFiscal.Sensitive = false;
            }

            // Overrides the Sensitive = true set above. For example, with the printer enabled but
            // InvoicePrintCopy false, the copy count stays greyed out until Copies is checked.
            spnPrintCopy.Sensitive = chkPrintCopy.Active;
            
            // The handlers are attached only after the initial values are set. The assignments
            // above therefore do not trigger writes back to the configuration.
            chkPrintOriginal.Toggled += chkPrintOriginal_Toggled;
            chkPrintCopy.Toggled += chkPrintCopy_Toggled;
            spnPrintCopy.Changed += spnPrintCopy_Changed;
            chkPrintFiscal.Toggled += chkPrintFiscal_Toggled;

            // Each date entry opens a date chooser on a double-click or on the choose shortcut
            // key.
            txtDate.ButtonPressEvent += txtDate_ButtonPressEvent;
            txtDate.KeyPressEvent += txtDate_KeyPressEvent;

            txtRefDate.ButtonPressEvent += txtRefDate_ButtonPressEvent;
            txtRefDate.KeyPressEvent += txtRefDate_KeyPressEvent;

            txtTaxDate.ButtonPressEvent += txtTaxDate_ButtonPressEvent;
            txtTaxDate.KeyPressEvent += txtTaxDate_KeyPressEvent;

			// The base initialization runs after the widgets and handlers are set up. Labels and
			// entry contents are filled last.
			base.InitializeForm();

			InitializeFormStrings();
			InitializeEntries();
		}

		// ---

        private void chkPrintOriginal_Toggled(object sender, EventArgs e)
        {
            // Persists immediately, so the choice survives even if the dialog is then cancelled.
            BusinessDomain.AppConfiguration.InvoicePrintOriginal = chkPrintOriginal.Active;
        }

        private void chkPrintCopy_Toggled(object sender, EventArgs e)
        {
            // The copy count can only be edited while Copies is checked.
            spnPrintCopy.Sensitive = chkPrintCopy.Active;
            BusinessDomain.AppConfiguration.InvoicePrintCopy = chkPrintCopy.Active;
        }

        private void spnPrintCopy_Changed(object sender, EventArgs e)
        {
            BusinessDomain.AppConfiguration.InvoicePrintCopyNumber = spnPrintCopy.ValueAsInt;
        }

        private void chkPrintFiscal_Toggled(object sender, EventArgs e)
        {
            BusinessDomain.AppConfiguration.InvoicePrintFiscal = chkPrintFiscal.Active;
        }

        #endregion

        #region Form Strings

        protected override void InitializeFormStrings()
        {
			base.InitializeFormStrings();

            ComponentHelper.SetLabelText(lblMain, TranslationProvider.GetString("Main"));
            ComponentHelper.SetLabelText(lblNumber, TranslationProvider.GetString("Number"));
            ComponentHelper.SetLabelText(lblDate, TranslationProvider.GetString("Date"));
            // These two labels belong to the reference invoice number and date, meaning the
            // invoice this one refers to.
            ComponentHelper.SetLabelText(lblRefNumber, TranslationProvider.GetString("To invoice"));
            ComponentHelper.SetLabelText(lblRefDate, TranslationProvider.GetString("from date"));
            ComponentHelper.SetLabelText(lblRecipient, TranslationProvider.GetString("Recipient"));
            ComponentHelper.SetLabelText(lblEGN, TranslationProvider.GetString("UCN"));
            ComponentHelper.SetLabelText(lblProvider, TranslationProvider.GetString("Issued by"));

            ComponentHelper.SetLabelText(lblAdditional, TranslationProvider.GetString("Additional"));
            ComponentHelper.SetLabelText(lblPaymentType, TranslationProvider.GetString("Payment"));
            ComponentHelper.SetLabelText(lblTaxDate, TranslationProvider.GetString("Date of fiscal event"));
            ComponentHelper.SetLabelText(lblReason, TranslationProvider.GetString("Reason"));
            ComponentHelper.SetLabelText(lblDescription, TranslationProvider.GetString("Description"));
            ComponentHelper.SetLabelText(lblPointOfSale, TranslationProvider.GetString("Location"));

            ComponentHelper.SetLabelText(lblPrint, TranslationProvider.GetString("Print"));
            chkPrintOriginal.Label = TranslationProvider.GetString("Original");
            chkPrintCopy.Label = TranslationProvider.GetString("Copies");
            chkPrintFiscal.Label = TranslationProvider.GetString("To fiscal device");

            ComponentHelper.SetChildLabelText(btnOK, null, TranslationProvider.GetString("OK"));
            ComponentHelper.SetChildLabelText(btnCancel, null, TranslationProvider.GetString("Cancel"));
        }

        private void InitializeEntries()
        {
            // Starts from the number the invoice was created with. The user may overwrite it, and
            // CheckEntries re-validates it.
            txtNumber.Text = invoice.NumberString;

            // Pairs of (Id, Name) give a display name for each row while keeping the numeric id as
            // the key.
            var list = new List<KeyValuePair<int, string>>();
            foreach (PaymentType type in PaymentType.GetAll())
            {
                list.Add(new KeyValuePair<int, string>((int) type.Id, type.Name));
            }

            ComponentHelper.LoadComboBox(cboPaymentType, list, "Key", "Value");

            // All four suggestion lists are looked up by the operation's partner.
            ComponentHelper.LoadComboBox(cbeRecipient, Invoice.GetRecipientSuggestions(operation.PartnerId));
            ComponentHelper.LoadComboBox(cbeEGN, Invoice.GetEGNSuggestions(operation.PartnerId));
            ComponentHelper.LoadComboBox(cbeProvider, Invoice.GetProviderSuggestions(operation.PartnerId));

            ComponentHelper.LoadComboBox(cbeReason, Invoice.GetReasonSuggestions(operation.PartnerId));

            // The invoice date defaults to today and the tax date to the operation's date. The
            // reference fields start empty.
            txtDate.Text = BusinessDomain.GetFormattedDate(BusinessDomain.Today);
            txtTaxDate.Text = BusinessDomain.GetFormattedDate(operation.Date);
        }
 
        /// <summary>
        /// ConnectBefore makes this run ahead of the entry's own click handling. Only the
        /// TwoButtonPress event of a double-click passes the check, so single clicks behave
        /// normally.
        /// </summary>
        [ConnectBefore]
        private void txtDate_ButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            if (args.Event.Type != Gdk.EventType.TwoButtonPress) {
                return;
            }

            object value = txtDate.Text;
            // The chooser starts from the current text. If it is cancelled, the entry is left
            // unchanged.
            if (FormHelper.ChooseDataFieldValue(DataField.InvoiceRecordDate, ref value) != ResponseType.Ok) {
                return;
            }

            this.txtDate.Text = (string) value;
        }

        /// <summary>
        /// On the choose key, opens the same chooser. RetVal = true is only set after an accepted
        /// choice, to stop the key being handled further. A cancelled chooser lets the key pass on.
        /// </summary>
        private void txtDate_KeyPressEvent(object o, KeyPressEventArgs args)
        {
            if (KeyShortcuts.Equal(args.Event, KeyShortcuts.ChooseKey)) {
                object value = txtDate.Text;
                if (FormHelper.ChooseDataFieldValue(DataField.InvoiceRecordDate, ref value) != ResponseType.Ok) {
                    return;
                }
                this.txtDate.Text = (string) value;
                args.RetVal = true;
            }
        }

        /// <summary>
        /// Same double-click chooser as for the invoice date, applied to the reference date entry.
        /// </summary>
        [ConnectBefore]
        private void txtRefDate_ButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            if (args.Event.Type != Gdk.EventType.TwoButtonPress) {
                return;
            }

            object value = txtRefDate.Text;
            if (FormHelper.ChooseDataFieldValue(DataField.InvoiceRecordDate, ref value) != ResponseType.Ok) {
                return;
            }

            this.txtRefDate.Text = (string) value;
        }

        /// <summary>
        /// Same choose-key behaviour as for the invoice date, applied to the reference date entry.
        /// </summary>
        private void txtRefDate_KeyPressEvent(object o, KeyPressEventArgs args)
        {
            if (KeyShortcuts.Equal(args.Event, KeyShortcuts.ChooseKey)) {
                object value = txtRefDate.Text;
                if (FormHelper.ChooseDataFieldValue(DataField.InvoiceRecordDate, ref value) != ResponseType.Ok) {
                    return;
                }
                this.txtRefDate.Text = (string) value;
                args.RetVal = true;
            }
        }

        /// <summary>
        /// Same double-click chooser, applied to the date of the fiscal event.
        /// </summary>
        [ConnectBefore]
        private void txtTaxDate_ButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            if (args.Event.Type != Gdk.EventType.TwoButtonPress) {
                return;
            }

            object value = txtTaxDate.Text;
            if (FormHelper.ChooseDataFieldValue(DataField.InvoiceRecordDate, ref value) != ResponseType.Ok) {
                return;
            }

            this.txtTaxDate.Text = (string) value;
        }

        /// <summary>
        /// Same choose-key behaviour, applied to the date of the fiscal event.
        /// </summary>
        private void txtTaxDate_KeyPressEvent(object o, KeyPressEventArgs args)
        {
            if (KeyShortcuts.Equal(args.Event, KeyShortcuts.ChooseKey)) {
                object value = txtTaxDate.Text;
                if (FormHelper.ChooseDataFieldValue(DataField.InvoiceRecordDate, ref value) != ResponseType.Ok) {
                    return;
                }
                this.txtTaxDate.Text = (string) value;
                args.RetVal = true;
            }
        }

        /// <summary>
        /// Validates the fields in a fixed order and stops at the first failure. On failure it
        /// selects the bad entry's text, shows an error and returns false. On success it leaves the
        /// parsed values in the private fields and rewrites the two number entries in formatted
        /// form.
        /// </summary>
        private bool CheckEntries()
        {
            // The number is required and must parse as Int64. For example, "00012" is accepted as
            // 12, while "12a" or an empty entry fails.
            if (String.IsNullOrEmpty(txtNumber.Text) || !Int64.TryParse(txtNumber.Text, out invoiceNumber)) {
                txtNumber.SelectRegion(0, txtNumber.Text.Length);
                using (var dialog = new MessageError(TranslationProvider.GetString("Invalid invoice number!"),
                                                     ErrorSeverity.Error)) {
                    dialog.Run();
                }
                return false;
            }

            // Uniqueness is checked only for issued (sale) invoices, and against the raw entry
            // text. btnOK_Clicked also handles InvoiceNumberInUseException from the save.
            if (sale != null && Invoice.IsNumberUsed(txtNumber.Text)) {
                txtNumber.SelectRegion(0, txtNumber.Text.Length);
                using (var dialog = new MessageError(TranslationProvider.GetString("Entered invoice number already exists!"),
                                                     ErrorSeverity.Error)) {
                    dialog.Run();
                }
                return false;
            }

            // Writes the parsed number back in the standard formatted form, so the entry matches
            // what will be saved.
            txtNumber.Text = Invoice.GetFormattedInvoiceNumber(invoiceNumber);

            // GetDateValue returns DateTime.MinValue for text it cannot parse, and that value is
            // treated as invalid. The assignment inside the condition stores the date when it is
            // valid.
            if (String.IsNullOrEmpty(txtDate.Text) || (invoiceDate = BusinessDomain.GetDateValue(txtDate.Text)) == DateTime.MinValue) {
                txtDate.SelectRegion(0, txtDate.Text.Length);
                using (var dialog = new MessageError(TranslationProvider.GetString("The selected invoice date is not valid!"),
                                                     ErrorSeverity.Error)) {
                    dialog.Run();
                }
                return false;
            }

            // The reference number is optional, and an empty entry leaves it at 0. A non-zero
            // value must parse and must already be a used invoice number. A literal "0" passes
            // both checks.
            referenceNumber = 0;
            if (!String.IsNullOrEmpty(txtRefNumber.Text)) {
                if (!Int64.TryParse(txtRefNumber.Text, out referenceNumber)) {
                    txtRefNumber.SelectRegion(0, txtRefNumber.Text.Length);
                    using (var dialog = new MessageError(TranslationProvider.GetString("Invalid invoice number!"),
                                                         ErrorSeverity.Error)) {
                        dialog.Run();
                    }
                    return false;
                }
                if (referenceNumber != 0 && !Invoice.IsNumberUsed(txtRefNumber.Text)) {
                    txtRefNumber.SelectRegion(0, txtRefNumber.Text.Length);
                    using (var dialog = new MessageError(TranslationProvider.GetString("The selected invoice number does not exist."),
                                                         ErrorSeverity.Error)) {
                        dialog.Run();
                    }
                    return false;
                }
            }

            // Runs even when the reference number is 0, so an empty reference entry is replaced by
            // the formatted zero.
            txtRefNumber.Text = Invoice.GetFormattedInvoiceNumber(referenceNumber);

            // The reference date is optional. An empty entry leaves DateTime.MinValue, while
            // non-empty text must parse.
            referenceDate = DateTime.MinValue;
            if (!String.IsNullOrEmpty(txtRefDate.Text)) {
                if ((referenceDate = BusinessDomain.GetDateValue(txtRefDate.Text)) == DateTime.MinValue) {
                    txtRefDate.SelectRegion(0, txtRefDate.Text.Length);
                    using (var dialog = new MessageError(TranslationProvider.GetString("The selected invoice date is not valid!"),
                                                         ErrorSeverity.Error)) {
                        dialog.Run();
                    }
                    return false;
                }
            }

            // The tax date is pre-filled but may be cleared, in which case it is saved as
            // DateTime.MinValue.
            taxDate = DateTime.MinValue;
            if (!String.IsNullOrEmpty(txtTaxDate.Text)) {
                if ((taxDate = BusinessDomain.GetDateValue(txtTaxDate.Text)) == DateTime.MinValue) {
                    txtTaxDate.SelectRegion(0, txtTaxDate.Text.Length);
                    using (var dialog = new MessageError(TranslationProvider.GetString("The selected date of the fiscal event is not valid!"),
                                                         ErrorSeverity.Error)) {
                        dialog.Run();
                    }
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Signal Handlers

        /// <summary>
        /// Behaves like Cancel, so the window's close button and the Cancel button end the dialog
        /// the same way.
        /// </summary>
        private void dlgNewInvoice_DeleteEvent(object sender, DeleteEventArgs args)
        {
            OnClosing(); dlgNewInvoice.Respond(ResponseType.Cancel);
        }

        /// <summary>
        /// Flow: validate, copy the values into the invoice, save with hardware-error retry, then
        /// print for sales. An invalid field or a failed save returns early and keeps the dialog
        /// open for correction.
        /// </summary>
        protected virtual void btnOK_Clicked(object sender, EventArgs args)
        {
            if (!CheckEntries()) {
                return;
            }

            // These fields are only valid because CheckEntries has just returned true.
            invoice.Number = invoiceNumber;
            invoice.Date = invoiceDate;
            invoice.ReferenceNumber = referenceNumber;
            invoice.ReferenceDate = referenceDate;
            invoice.Description = txtDescription.Text;
            invoice.PointOfSale = txtPointOfSale.Text;
            invoice.TaxDate = taxDate;
            invoice.Reason = cbeReason.Entry.Text;

            // The combo was loaded with PaymentType Ids as keys, so the selected value is unboxed
            // to int. The displayed name is stored as well.
            invoice.PaymentMethodId = (int) cboPaymentType.GetSelectedValue();
            invoice.PaymentMethodString = cboPaymentType.GetComboText();

            invoice.Recipient = cbeRecipient.Entry.Text;
            invoice.RecipientEGN = cbeEGN.Entry.Text;
            invoice.Provider = cbeProvider.Entry.Text;

            // The invoice is saved in every case. Fiscal printing is added only for a sale with
            // the fiscal box checked.
            var action = FinalizeAction.SaveInvoice;
            if (chkPrintFiscal.Active && sale != null) {
                action |= FinalizeAction.PrintFiscal;
            }

            // Retry starts false and is reset on each pass. Only a HardwareErrorException whose
            // handling returns Retry = true repeats the save. A successful save leaves Retry false
            // and ends the loop.
            HardwareErrorResponse response = default(HardwareErrorResponse);
            do {
                response.Retry = false;
                try {
                    BusinessDomain.DeviceManager.FinalizeOperation(new FinalizeOperationOptions {
                        Sale = sale, Invoice = invoice,
                        Action = action
                    });
                }
                catch (InvoiceNumberInUseException) {
                    // A number taken by the time of saving returns with the dialog open, so the
                    // user can enter another number.
                    txtNumber.SelectRegion(0, txtNumber.Text.Length);
                    using (var dialog = new MessageError(TranslationProvider.GetString("Entered invoice number already exists!"),
                                                         ErrorSeverity.Error)) {
                        dialog.Run();
                    }
                    return;
                }
                catch (HardwareErrorException ex) {
                    response = FormHelper.HandleHardwareError(ex);
                    if (!response.Retry) {
                        return;
                    }
                }
                catch (Exception ex) {
                    using (var dialog = new MessageError(TranslationProvider.GetString("An error occurred while saving invoice!"),
                                                         ErrorSeverity.Error, ex)) {
                        dialog.Run();
                    }
                    return;
                }
            } while (response.Retry);

            // Printing happens after the invoice is saved. A printing error is reported, but the
            // dialog still closes with Ok.
            try {
                // Printing
                if (sale != null) {
                    if (chkPrintOriginal.Active || chkPrintCopy.Active) {
                        invoice.PrintOriginal = chkPrintOriginal.Active;
                        // A copy count of 0 means no copies. The spin value is used only when
                        // Copies is checked.
                        invoice.PrintCopies = chkPrintCopy.Active ? spnPrintCopy.ValueAsInt : 0;
                        // IsOriginal follows PrintOriginal.
                        invoice.IsOriginal = invoice.PrintOriginal;
                        FormHelper.PrintPreviewObject(invoice, "Invoice", String.Format("{0} {1}",
                                                                                        TranslationProvider
                                                                                            .GetString("Invoice No."),
                                                                                        invoice.NumberString));
                    }
                }
            }
            catch (Exception ex) {
                using (Message errorMessage = new MessageError(TranslationProvider.GetString("An error occurred while generating invoice!"),
                                                         ErrorSeverity.Error, ex)) {
                    errorMessage.Run();
                }
            }

			// Reached after a successful save, whether or not printing succeeded.
			OnClosing(); dlgNewInvoice.Respond(ResponseType.Ok);
        }

        protected virtual void btnCancel_Clicked(object sender, EventArgs args)
        {
            // Ends the dialog with Cancel and leaves the invoice as it was.
            OnClosing(); dlgNewInvoice.Respond(ResponseType.Cancel);
        }

        #endregion
    }
}
