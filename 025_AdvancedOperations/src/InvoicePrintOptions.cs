/*
 * Builds a panel of invoice printing options from a Glade layout and keeps each checkbox in step
 * with the application configuration, writing every change back as soon as it is toggled. When
 * printing is unavailable, the print options are cleared and disabled. Exporters that support the
 * given invoice type get checkboxes created at run time. Callers use the panel in stages:
 * ApplyPartnerDefaults preselects the international copy, FinalizeInvoice saves the document
 * through the device manager and may print a cash receipt, then PrintInvoice and ExportInvoice
 * produce paper and exported output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class InvoicePrintOptions : Gtk.HBox
{
	[Glade.Widget]
	private Gtk.Table tblPrintRoot;
	[Glade.Widget]
	private Gtk.CheckButton chkPrintOriginal;
	[Glade.Widget]
	private Gtk.CheckButton chkPrintCopy;
	[Glade.Widget]
	private Gtk.SpinButton spnPrintCopy;
	[Glade.Widget]
	private Gtk.CheckButton chkPrintInternational;
	[Glade.Widget]
	private Gtk.VBox vboPrintAddons;
	/// <summary>
	/// Pairs each usable invoice exporter with the checkbox created for it; ExportInvoice walks
	/// this list in creation order.
	/// </summary>
	private readonly List<Warehouse.Data.ObjectsContainer<Warehouse.Component.IInvoiceExporter, Gtk.CheckButton>> invoiceExportersAndCheckBoxes;
	[Glade.Widget]
	private Gtk.CheckButton chkPrintSeparately;
	[Glade.Widget]
	private Gtk.CheckButton chkCombineItems;
	[Glade.Widget]
	private Gtk.CheckButton chkCombineLots;
	[Glade.Widget]
	private Gtk.CheckButton chkCombinePrices;
	[Glade.Widget]
	private Gtk.HSeparator sepPrintCashReceipt;
	[Glade.Widget]
	private Gtk.CheckButton chkPrintCashReceipt;
	/// <summary>
	/// A null invoiceType is allowed and simply leaves the exporter area empty.
	/// </summary>
	public InvoicePrintOptions(System.Type invoiceType)
	{
		Warehouse.Component.ComponentHelper.LoadLocalGlade(this, "Resources.PrintInvoicePanel.xml", "PrintInvoice");
		((Gtk.Container)this.tblPrintRoot.Parent).Remove(this.tblPrintRoot);
		this.PackStart(this.tblPrintRoot, true, true, 0u);
		Warehouse.Business.ConfigurationHolder appConfiguration = Warehouse.Business.BusinessDomain.AppConfiguration;
		// With printing available each option is restored from the configuration; the
		// international checkbox is only enabled, never restored, and combine lots is shown only
		// when lot management is on.
		if (Warehouse.Component.Printing.PrinterHelper.IsPrintingAvailable())
		{
			this.chkPrintOriginal.Active = appConfiguration.InvoicePrintOriginal;
			this.chkPrintOriginal.Sensitive = true;
			this.chkPrintCopy.Active = appConfiguration.InvoicePrintCopy;
			this.chkPrintCopy.Sensitive = true;
			this.spnPrintCopy.Value = (double)appConfiguration.InvoicePrintCopyNumber;
			this.spnPrintCopy.Sensitive = true;
			this.chkPrintInternational.Sensitive = true;
			this.chkPrintSeparately.Active = appConfiguration.InvoicePrintSeparately;
			this.chkPrintSeparately.Sensitive = true;
			this.chkCombineItems.Active = appConfiguration.InvoiceCombineItems;
			this.chkCombineItems.Sensitive = true;
			this.chkCombineLots.Visible = appConfiguration.ItemsManagementUseLots;
			this.chkCombineLots.Active = appConfiguration.InvoiceCombineLots;
			this.chkCombinePrices.Active = appConfiguration.InvoiceCombinePrices;
		}
		else
		{
			// Event handlers are attached further down, so these assignments do not write anything
			// back to the configuration.
			this.chkPrintOriginal.Active = false;
			this.chkPrintCopy.Active = false;
			this.spnPrintCopy.Value = 1.0;
			this.chkPrintOriginal.Sensitive = false;
			this.chkPrintCopy.Sensitive = false;
			this.spnPrintCopy.Sensitive = false;
			this.chkPrintInternational.Sensitive = false;
			this.chkPrintSeparately.Sensitive = false;
			this.chkCombineItems.Sensitive = false;
		}
		this.invoiceExportersAndCheckBoxes = new System.Collections.Generic.List<Warehouse.Data.ObjectsContainer<Warehouse.Component.IInvoiceExporter, Gtk.CheckButton>>();
		if (invoiceType != null)
		{
			// Only exporters that both support the invoice type and are reported available by the
			// exchange helper get a checkbox, labelled with the exporter's exchange type.
			foreach (Warehouse.Component.IInvoiceExporter current in 
				from o in Warehouse.Business.BusinessDomain.InvoiceExporters.OfType<Warehouse.Component.IInvoiceExporter>()
				where o.SupportsType(invoiceType) && Warehouse.Business.Exchange.ExchangeHelper.IsAvailable(o)
				select o)
			{
				Gtk.CheckButton checkButton = new Gtk.CheckButton
				{
					Label = current.ExchangeType
				};
				checkButton.Show();
				this.vboPrintAddons.PackStart(checkButton, false, true, 0u);
				this.invoiceExportersAndCheckBoxes.Add(new Warehouse.Data.ObjectsContainer<Warehouse.Component.IInvoiceExporter, Gtk.CheckButton>(current, checkButton));
			}
		}
		// Without the customer orders printer the cash receipt option is hidden, which makes
		// IsCashReceiptPrinting return false whatever the checkbox holds.
		if (appConfiguration.CustomerOrdersPrinterEnabled)
		{
			this.chkPrintCashReceipt.Active = appConfiguration.InvoicePrintCashReceipt;
		}
		else
		{
			this.SetCashReceiptVisible(false);
		}
		// Aligns the copy count's sensitivity with the restored copy checkbox before the handler
		// that normally does this is attached.
		this.spnPrintCopy.Sensitive = this.chkPrintCopy.Active;
		this.chkPrintOriginal.Toggled += delegate(object o, EventArgs args)
		{
			Warehouse.Business.BusinessDomain.AppConfiguration.InvoicePrintOriginal = this.chkPrintOriginal.Active;
		};
		this.chkPrintCopy.Toggled += delegate(object o, EventArgs args)
		{
			this.spnPrintCopy.Sensitive = this.chkPrintCopy.Active;
			Warehouse.Business.BusinessDomain.AppConfiguration.InvoicePrintCopy = this.chkPrintCopy.Active;
		};
		this.spnPrintCopy.ValueChanged += delegate(object o, EventArgs args)
		{
			Warehouse.Business.BusinessDomain.AppConfiguration.InvoicePrintCopyNumber = this.spnPrintCopy.ValueAsInt;
		};
		this.chkPrintSeparately.Toggled += delegate(object o, EventArgs args)
		{
			Warehouse.Business.BusinessDomain.AppConfiguration.InvoicePrintSeparately = this.chkPrintSeparately.Active;
		};
		this.chkCombineItems.Toggled += new System.EventHandler(this.ChkCombineItems_Toggled);
		this.chkCombineLots.Toggled += delegate(object o, EventArgs args)
		{
			Warehouse.Business.BusinessDomain.AppConfiguration.InvoiceCombineLots = this.chkCombineLots.Active;
		};
		this.chkCombinePrices.Toggled += delegate(object o, EventArgs args)
		{
			Warehouse.Business.BusinessDomain.AppConfiguration.InvoiceCombinePrices = this.chkCombinePrices.Active;
		};
		this.chkPrintCashReceipt.Toggled += delegate(object o, EventArgs args)
		{
			Warehouse.Business.BusinessDomain.AppConfiguration.InvoicePrintCashReceipt = this.chkPrintCashReceipt.Active;
		};
		// Applies the combine dependencies to the restored state once, for example disabling and
		// clearing lots and prices when combine items was saved as off.
		this.ChkCombineItems_Toggled(null, null);
		this.SetCheckButtonLabels();
	}
	/// <summary>
	/// The separator and checkbox are shown or hidden together, and visibility is part of the
	/// IsCashReceiptPrinting test.
	/// </summary>
	public void SetCashReceiptVisible(bool value)
	{
		this.sepPrintCashReceipt.Visible = value;
		this.chkPrintCashReceipt.Visible = value;
	}
	public bool IsCashReceiptPrinting()
	{
		return this.chkPrintCashReceipt.Active && this.chkPrintCashReceipt.Visible;
	}
	public bool IsCombineItemsChecked()
	{
		return this.chkCombineItems.Active;
	}
	public bool IsCombinePricesChecked()
	{
		return this.chkCombinePrices.Active;
	}
	/// <summary>
	/// Also true when lots are not managed at all; with lots off and the box unchecked the result
	/// is still true.
	/// </summary>
	public bool ShouldCombineLots()
	{
		return this.chkCombineLots.Active || !Warehouse.Business.BusinessDomain.AppConfiguration.ItemsManagementUseLots;
	}
	private void ChkCombineItems_Toggled(object sender, EventArgs args)
	{
		// The initial call from the constructor passes no sender and must not overwrite the saved
		// setting.
		if (sender != null)
		{
			Warehouse.Business.BusinessDomain.AppConfiguration.InvoiceCombineItems = this.chkCombineItems.Active;
		}
		// Lots and prices are sub-options of combining items, so they are enabled only while it is
		// checked and are cleared when it is unchecked.
		this.chkCombineLots.Sensitive = this.chkCombineItems.Active;
		this.chkCombinePrices.Sensitive = this.chkCombineItems.Active;
		if (!this.chkCombineItems.Active)
		{
			this.chkCombineLots.Active = false;
			this.chkCombinePrices.Active = false;
		}
	}
	private void SetCheckButtonLabels()
	{
		this.chkPrintOriginal.Label = Warehouse.Business.Translator.GetString("Original", null);
		this.chkPrintCopy.Label = Warehouse.Business.Translator.GetString("Copies", null);
		this.chkPrintInternational.Label = Warehouse.Business.Translator.GetString("English", null);
		this.chkPrintSeparately.Label = Warehouse.Business.Translator.GetString("Separately", null);
		this.chkCombineItems.Label = Warehouse.Business.Translator.GetString("Combine", null);
		this.chkCombineLots.Label = Warehouse.Business.Translator.GetString("Lots", null);
		this.chkCombinePrices.Label = Warehouse.Business.Translator.GetString("Prices", null);
		this.chkPrintCashReceipt.Label = Warehouse.Business.Translator.GetString("Cash receipt", "Print_CashReceipt, printing options panel");
	}
	public void ApplyPartnerDefaults(Warehouse.Business.Entities.Partner partner)
	{
		if (partner == null)
		{
			return;
		}
		// Only ever switches the international option on, never off, and only while printing is
		// available; the requirement is read from the partner's main partner.
		if (this.chkPrintInternational.Sensitive && partner.GetMainPartner().RequiresInternationalInvoice)
		{
			this.chkPrintInternational.Active = true;
		}
	}
	/// <summary>
	/// Returns false when finalization is abandoned: no refund receipt produced, a hardware error
	/// the user does not retry, or any other exception, each after its own message. Returns true
	/// once the device manager finalizes the document.
	/// </summary>
	public bool FinalizeInvoice(Warehouse.Business.Documents.InvoiceBase invoice, Warehouse.Business.Operations.FinalizeAction action, bool printCash, Warehouse.Business.Operations.Operation operation)
	{
		HardwareErrorResponse response = default(HardwareErrorResponse);
		bool isCreditNote = invoice is Warehouse.AdvancedOperations.Business.Documents.CreditNoteDocument;
		if (printCash && this.IsCashReceiptPrinting())
		{
			// True only if the payment method is not set to print cash receipts by default (or is
			// not found), and some operation of the invoice already has a receipt, either attached
			// or found for it: a refund receipt for a credit note, otherwise a fiscal receipt.
			bool receiptAlreadyPrinted = Warehouse.Business.Entities.PaymentType.Cache.GetById(invoice.PaymentMethod)?.PrintCashReceiptByDefault != true && invoice.GetAllOperations().Any((Warehouse.Business.Operations.Operation o) => o is Warehouse.Business.Operations.IReceiptOperation && (((Warehouse.Business.Operations.IReceiptOperation)o).Receipt ?? Warehouse.Business.Entities.ECRReceipt.GetForOperation(o).FirstOrDefault((Warehouse.Business.Entities.ECRReceipt p) => p.ReceiptType == (isCreditNote ? ECRReceiptType.Refund : ECRReceiptType.FiscalReceipt))) != null);
			// Four cases: for example a credit note whose receipt already exists gets
			// PrintCashReceiptOnCreditNoteIfNotPrintedByDefault, while an invoice without one gets
			// PrintCashReceiptOnInvoiceAlways.
			if (isCreditNote)
			{
				if (receiptAlreadyPrinted)
				{
					action |= Warehouse.Business.Operations.FinalizeAction.PrintCashReceiptOnCreditNoteIfNotPrintedByDefault;
				}
				else
				{
					action |= Warehouse.Business.Operations.FinalizeAction.PrintCashReceiptOnCreditNoteAlways;
				}
			}
			else if (receiptAlreadyPrinted)
			{
				action |= Warehouse.Business.Operations.FinalizeAction.PrintCashReceiptOnInvoiceIfNotPrintedByDefault;
			}
			else
			{
				action |= Warehouse.Business.Operations.FinalizeAction.PrintCashReceiptOnInvoiceAlways;
			}
			// Combining and print options are applied on this path because PrintInvoice returns at
			// once whenever cash receipt printing is selected.
			if (this.chkCombineItems.Active)
			{
				invoice.CombineSameItems(this.chkCombinePrices.Active, this.chkCombineLots.Active || !Warehouse.Business.BusinessDomain.AppConfiguration.ItemsManagementUseLots);
			}
			this.ApplyPrintOptions(invoice);
		}
		Warehouse.Business.Operations.Sale sale = null;
		if (isCreditNote)
		{
			// The source sale comes from the credit note operation when there is one, otherwise
			// from the first sale of the issued invoice carrying the credit note's reference
			// number; it stays null if neither is found.
			sale = (operation as Warehouse.AdvancedOperations.Business.Operations.CreditNote)?.SourceSale ?? Warehouse.Business.Documents.Invoice.GetIssuedByNumber(invoice.ReferenceNumber)?.GetAllOperations()?.OfType<Warehouse.Business.Operations.Sale>().FirstOrDefault<Warehouse.Business.Operations.Sale>();
			if (printCash && this.IsCashReceiptPrinting())
			{
				Warehouse.Business.Operations.IReceiptOperation receiptOperation = operation as Warehouse.Business.Operations.IReceiptOperation;
				if (receiptOperation != null)
				{
					// The workflow manager is asked to produce the refund receipt first; if the
					// operation still has no receipt afterwards, the whole finalization stops
					// here.
					Warehouse.Presentation.PresentationDomain.WorkflowManager.BeforeReturnSave(receiptOperation, sale, true);
					if (receiptOperation.Receipt == null)
					{
						return false;
					}
				}
			}
		}
		// Loops only to retry after a hardware error the user chose to retry; every other outcome
		// leaves by break or return.
		while (true)
		{
			response.Retry = false;
			try
			{
				// Invoice fields and credit note fields are filled exclusively of each other; the
				// cash receipt sale is the invoice's own operation for an invoice and the source
				// sale found above for a credit note.
				Warehouse.Business.BusinessDomain.DeviceManager.FinalizeOperation(new Warehouse.Business.Operations.FinalizeOperationOptions
				{
					Document = invoice,
					CustomerOrderInvoice = (isCreditNote ? null : (invoice as Warehouse.Business.Documents.Invoice)),
					CashReceiptInvoice = (isCreditNote ? null : (invoice as Warehouse.Business.Documents.Invoice)),
					CashReceiptCreditNote = (isCreditNote ? invoice : null),
					CustomerOrderCreditNote = (isCreditNote ? invoice : null),
					Operation = operation,
					CashReceiptSale = (isCreditNote ? sale : (invoice.GetOperation() as Warehouse.Business.Operations.Sale)),
					PrimaryPaymentTypeId = invoice.PaymentMethod,
					Action = action
				});
			}
			catch (Warehouse.Business.Devices.HardwareErrorException ex)
			{
				response = Warehouse.Business.BusinessDomain.DeviceManager.HandleHardwareError(ex, Warehouse.Business.MessageButtons.Standard);
				if (!response.Retry)
				{
					return false;
				}
				continue;
			}
			catch (Warehouse.Data.InsufficientItemAvailabilityException availabilityException)
			{
				Warehouse.Presentation.Dialogs.MessageError.ShowDialog(string.Format(Warehouse.Business.Translator.GetString("Insufficient available quantity for item \"{0}\", warehouse reservation does not cover the required quantity.", null), availabilityException.ItemName), Warehouse.Data.ErrorSeverity.Recoverable, availabilityException, Warehouse.Business.MessageButtons.OK);
				return false;
			}
			catch (Warehouse.Business.Documents.InvoiceNumberInUseException exception)
			{
				Warehouse.Presentation.Dialogs.MessageError.ShowDialog(Warehouse.Business.Translator.GetString("Unable to perform automatic renumbering because invoice with this reference number already exists. Please change operation date or update registration data.", null), Warehouse.Data.ErrorSeverity.Critical, exception, Warehouse.Business.MessageButtons.OK);
				return false;
			}
			catch (Exception exception2)
			{
				Warehouse.Presentation.Dialogs.MessageError.ShowDialog(Warehouse.Business.Translator.GetString("Unable to save invoice, please try again.", null), Warehouse.Data.ErrorSeverity.Critical, exception2, Warehouse.Business.MessageButtons.OK);
				return false;
			}
			break;
		}
		return true;
	}
	/// <summary>
	/// Returns at once when cash receipt printing is selected; that path applies combining and
	/// print options in FinalizeInvoice instead.
	/// </summary>
	public void PrintInvoice(Warehouse.Business.Documents.InvoiceBase invoice, System.Action prepareWrapper, long? printerId, string printer)
	{
		if (this.IsCashReceiptPrinting())
		{
			return;
		}
		if (this.chkCombineItems.Active)
		{
			invoice.CombineSameItems(this.chkCombinePrices.Active, this.chkCombineLots.Active || !Warehouse.Business.BusinessDomain.AppConfiguration.ItemsManagementUseLots);
		}
		// Separate printing sends each output as its own clone with prepareWrapper called before
		// each: original, a copy count of 2 and international give four print jobs, marked
		// original, copy, copy and unmarked.
		if (this.chkPrintSeparately.Active)
		{
			if (this.chkPrintOriginal.Active)
			{
				Warehouse.Business.Documents.InvoiceBase invoiceBase = (Warehouse.Business.Documents.InvoiceBase)invoice.Clone();
				invoiceBase.PrintOriginal = true;
				invoiceBase.PrintCopies = 0;
				invoiceBase.PrintInternational = false;
				invoiceBase.IsOriginal = new bool?(true);
				prepareWrapper();
				Warehouse.Presentation.FormHelper.PrintPreviewObject(invoiceBase, printer);
			}
			if (this.chkPrintCopy.Active)
			{
				for (int i = 0; i < this.spnPrintCopy.ValueAsInt; i++)
				{
					Warehouse.Business.Documents.InvoiceBase invoiceCopy = (Warehouse.Business.Documents.InvoiceBase)invoice.Clone();
					invoiceCopy.PrintOriginal = false;
					invoiceCopy.PrintCopies = 1;
					invoiceCopy.PrintInternational = false;
					invoiceCopy.IsOriginal = new bool?(false);
					prepareWrapper();
					Warehouse.Presentation.FormHelper.PrintPreviewObject(invoiceCopy, printer);
				}
			}
			if (this.chkPrintInternational.Active)
			{
				Warehouse.Business.Documents.InvoiceBase international = invoice.GetInternational();
				international.PrintOriginal = false;
				international.PrintCopies = 0;
				international.PrintInternational = true;
				international.IsOriginal = null;
				prepareWrapper();
				Warehouse.Presentation.FormHelper.PrintPreviewObject(international, printer);
				return;
			}
		}
		else if (this.chkPrintOriginal.Active || this.chkPrintCopy.Active || this.chkPrintInternational.Active)
		{
			// Combined printing puts all choices on one document; when the original is unchecked
			// but international is checked, the international version is printed instead without
			// an original mark.
			this.ApplyPrintOptions(invoice);
			invoice.IsOriginal = new bool?(invoice.PrintOriginal);
			prepareWrapper();
			Warehouse.Business.Documents.InvoiceBase document = invoice;
			if (!invoice.PrintOriginal && invoice.PrintInternational)
			{
				document = invoice.GetInternational();
				document.IsOriginal = null;
			}
			Warehouse.Presentation.FormHelper.PrintPreviewObject(document, printer);
		}
	}
	public void ApplyPrintOptions(Warehouse.Business.Documents.InvoiceBase invoice)
	{
		// Copies count only while the copy box is checked: checked with the spinner at 3 gives
		// PrintCopies 3, unchecked gives 0.
		invoice.PrintOriginal = this.chkPrintOriginal.Active;
		invoice.PrintCopies = (this.chkPrintCopy.Active ? this.spnPrintCopy.ValueAsInt : 0);
		invoice.PrintInternational = this.chkPrintInternational.Active;
	}
	public void ExportInvoice(Warehouse.Business.Documents.InvoiceBase invoice, System.Action prepareWrapper)
	{
		foreach (ObjectsContainer<Warehouse.Component.IInvoiceExporter, CheckButton> current in this.invoiceExportersAndCheckBoxes)
		{
			// prepareWrapper runs once before each checked exporter, so two checked exporters call
			// it twice; unchecked ones are skipped.
			if (current.Value2.Active)
			{
				prepareWrapper();
				current.Value1.Export(invoice);
			}
		}
	}
}
