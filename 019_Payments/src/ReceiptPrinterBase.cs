/*
 * Prints free text lines and card payment receipts on the customer order printer when that printer
 * is enabled in configuration. Both entry methods build a context object, show a progress dialog
 * (optional for free text) and hand a callback to TryReceiptPrinterCommand. The callback picks
 * either a cash receipt printer or a kitchen printer. Cash printers first try a form-object
 * document and fall back to non-fiscal text lines, while kitchen printers get the lines as free
 * text. Small nested classes carry state into the Action delegates passed to TryDeviceCommand and
 * ComponentHelper.Invoke.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

internal abstract partial class ReceiptPrinterBase : LicensedProcessorBase
{
    protected ReceiptPrinterBase() {
    }

    /// <summary>
    /// Returns at once when the customer order printer is disabled or there are no lines. Otherwise
    /// the printing runs inside the callback given to TryReceiptPrinterCommand, and every printer
    /// path uses this same line array.
    /// </summary>
    protected static void PrintFreeTextLines(string[] lines, bool showProgress) {
        ReceiptPrintContext context = new ReceiptPrintContext();
        context.Lines = lines;
        if (!BusinessDomain.AppConfiguration.CustomerOrdersPrinterEnabled || context.Lines.Length == 0) {
            return;
        }
        // The dialog stays null when showProgress is false. On the free-text paths each progress
        // update checks the dialog for null first.
        context.ProgressDialog = null;
        try {
            if (showProgress) {
                context.ProgressDialog = new MessageProgress(Translator.GetString(ResourceStrings.GetLocalizedString(1533594953), null), null, null, false);
                context.ProgressDialog.Show();
            }
            BusinessDomain.DeviceManager.TryReceiptPrinterCommand(new Action<HardwareErrorResponse>(context.PrintLinesWhenReady), false, true, MessageButtons.All);
        } finally {
            // Disposing in finally closes the dialog even when the device command throws.
            context.ProgressDialog?.Dispose();
        }
    }
    /// <summary>
    /// Skips printing when the printer is disabled, the payment is null or its amount is zero.
    /// Unlike free text, the progress dialog is always shown here.
    /// </summary>
    protected static void PrintCardReceipt(RecordData payment) {
        CardReceiptDeviceContext context = new CardReceiptDeviceContext();
        context.Payment = payment;
        if (!BusinessDomain.AppConfiguration.CustomerOrdersPrinterEnabled || context.Payment == null || Number.IsZero(context.Payment.GetAmount())) {
            return;
        }
        context.ProgressDialog = null;
        try {
            context.ProgressDialog = new MessageProgress(Translator.GetString(ResourceStrings.GetLocalizedString(1533594953), null), null, null, false);
            context.ProgressDialog.Show();
            // The callback prints a customer copy and then a merchant copy, each through
            // PrintCardReceiptCopy.
            BusinessDomain.DeviceManager.TryReceiptPrinterCommand(new Action<HardwareErrorResponse>(context.PrintCardReceiptOnDevices), false, true, MessageButtons.All);
        } finally {
            context.ProgressDialog?.Dispose();
        }
    }
    private static void PrintCardReceiptCopy(RecordData payment, DeviceManagerBase deviceManager, bool isMerchantCopy, MessageProgress progressDialog) {
        // A printer that is neither a cash receipt printer nor a kitchen printer prints nothing
        // and reports nothing.
        ICashReceiptPrinterController cashPrinter = deviceManager.CustomerOrderPrinter as ICashReceiptPrinterController;
        if (cashPrinter != null) {
            // The text fallback runs both when form objects are unsupported and when
            // TryPrintCardReceiptDocument reports false.
            if (!cashPrinter.SupportedCommands.Contains(DeviceCommands.PrintFormObject) || !TryPrintCardReceiptDocument(payment, isMerchantCopy, deviceManager, cashPrinter, progressDialog)) {
                PrintNonFiscal(payment, isMerchantCopy, deviceManager, cashPrinter, progressDialog);
            }
            return;
        }
        IKitchenPrinterController kitchenPrinter = deviceManager.CustomerOrderPrinter as IKitchenPrinterController;
        if (kitchenPrinter != null) {
            PrintOnKitchenPrinter(payment, isMerchantCopy, deviceManager, kitchenPrinter, progressDialog);
        }
    }
    /// <summary>
    /// Sends all lines as one FreeTextDocument form object and returns whether the printer accepted
    /// it, so the caller can fall back to printing line by line.
    /// </summary>
    private static bool TryPrintFreeTextDocument(DeviceManagerBase deviceManager, ICashReceiptPrinterController cashPrinter, MessageProgress progressDialog, string[] lines) {
        FreeTextPrintContext context = new FreeTextPrintContext();
        context.CashPrinter = cashPrinter;
        context.ProgressDialog = progressDialog;
        context.FormDocument = new FreeTextDocument();
        context.FormDocument.FreeText.AddRange(lines);
        context.Printed = false;
        // The result comes back through the context's Printed flag, which stays false if the
        // delegate never sets it.
        deviceManager.TryDeviceCommand(new Action(context.PrintFormDocument), false, true);
        if (context.ProgressDialog != null) {
            // Progress is set to 50 after the form attempt, whether or not it printed.
            ComponentHelper.Invoke(new Action(context.MarkProgressHalfway), true, false);
        }
        return context.Printed;
    }
    /// <summary>
    /// Fills a merchant or customer form object from the payment and the default company record. It
    /// returns the printer's TryPrintFormObject result through the context.
    /// </summary>
    private static bool TryPrintCardReceiptDocument(RecordData payment, bool isMerchantCopy, DeviceManagerBase deviceManager, ICashReceiptPrinterController cashPrinter, MessageProgress progressDialog) {
        CashReceiptContext context = new CashReceiptContext();
        context.CashPrinter = cashPrinter;
        context.ProgressDialog = progressDialog;
        context.IsMerchantCopy = isMerchantCopy;
        // A merchant copy uses PaymentReceiptForm and a customer copy uses CustomerSlipPrinter;
        // both are held in the PaymentReceiptDocument field.
        if (context.IsMerchantCopy) {
            context.Receipt = new PaymentReceiptForm();
        } else {
            context.Receipt = new CustomerSlipPrinter();
        }
        // Company fields are null-coalesced and trimmed, so the form never receives null merchant
        // details.
        CompanyRecord company = CompanyRecord.Default;
        context.Receipt.MerchantName = (company.Name ?? string.Empty).Trim();
        context.Receipt.MerchantAddress = (company.Address ?? string.Empty).Trim();
        context.Receipt.MerchantCity = (company.City ?? string.Empty).Trim();
        context.Receipt.MerchantPhone = (company.Telephone ?? string.Empty).Trim();
        // A payment without a date falls back to the current business time.
        context.Receipt.Date = payment.GetDate() ?? BusinessDomain.Now;
        // BuildCardReceiptLines reads the same RecordData getters, so the form and the text
        // fallback draw on matching values.
        context.Receipt.CardNumber = payment.GetCode();
        context.Receipt.CardType = payment.GetDescription();
        context.Receipt.SaleNumber = payment.GetPhone();
        context.Receipt.Amount = Currency.ToString(payment.GetAmount(), PriceType.Unknown, null);
        context.Receipt.AuthCode = payment.GetName();
        context.Receipt.EntryMode = payment.GetAddress();
        context.Receipt.TransactionId = payment.GetReference();
        context.Receipt.LocationCode = payment.GetRegion();
        context.Receipt.ResponseCode = payment.GetNote();
        context.Receipt.ResponseMessage = payment.GetStatus();
        context.Receipt.ApplicationIdentifier = payment.GetVersion();
        context.Receipt.ApplicationName = payment.GetSignature();
        context.Receipt.Cryptogram = payment.GetLabel();
        context.Receipt.PinVerifiedMessage = payment.GetExtra();
        context.Succeeded = false;
        deviceManager.TryDeviceCommand(new Action(context.PrintReceiptDocument), false, true);
        // Sets progress to 50 after the customer copy and to 100 after the merchant copy, since
        // the customer copy is printed first.
        ComponentHelper.Invoke(new Action(context.UpdateCopyProgress), true, false);
        return context.Succeeded;
    }
    /// <summary>
    /// Lays out a card receipt for lineWidth characters in this order: merchant header, date and
    /// time, the payment's fields, the amount, and an ending that differs between merchant and
    /// customer copies.
    /// </summary>
    private static void BuildCardReceiptLines(RecordData payment, bool isMerchantCopy, int lineWidth, out string[] lines) {
        ReceiptLineFormatter formatter = new ReceiptLineFormatter();
        formatter.LineWidth = lineWidth;
        CompanyRecord company = CompanyRecord.Default;
        List<string> result = new List<string>();
        // Blank company fields are skipped entirely. Non-blank ones are wrapped, and each wrapped
        // piece is centered.
        if (!string.IsNullOrWhiteSpace(company.Name)) {
            result.AddRange(Str.WrapLines(company.Name, formatter.LineWidth, 5, true, null).Select(new Func<string, string>(formatter.FormatMerchantNameLine)));
        }
        if (!string.IsNullOrWhiteSpace(company.Address)) {
            result.AddRange(Str.WrapLines(company.Address, formatter.LineWidth, 5, true, null).Select(new Func<string, string>(formatter.FormatMerchantAddressLine)));
        }
        if (!string.IsNullOrWhiteSpace(company.City)) {
            result.AddRange(Str.WrapLines(company.City, formatter.LineWidth, 5, true, null).Select(new Func<string, string>(formatter.FormatMerchantCityLine)));
        }
        if (!string.IsNullOrWhiteSpace(company.Telephone)) {
            result.Add(Str.AlignCenter(company.Telephone, formatter.LineWidth, ' '));
        }
        // This localized line is repeated between sections throughout the layout.
        result.Add(ResourceStrings.GetLocalizedString(1533561907));
        DateTime now = BusinessDomain.Now;
        // The text receipt always shows the current time, while the form receipt uses the
        // payment's date when it has one.
        result.Add(Str.ToKeyValue(BusinessDomain.GetFormattedDate(now), BusinessDomain.GetFormattedTime(now), formatter.LineWidth, ' '));
        result.Add(ResourceStrings.GetLocalizedString(1533561907));
        result.AddRange(Str.WrapLines(ResourceStrings.GetLocalizedString(1533594963), formatter.LineWidth, 5, true, null).Select(new Func<string, string>(formatter.CenterFooterLine)));
        result.Add(ResourceStrings.GetLocalizedString(1533561907));
        // Region, code, version, signature and label appear only when not blank; the other fields
        // are printed even when empty.
        if (!string.IsNullOrWhiteSpace(payment.GetRegion())) {
            result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533594929), payment.GetRegion(), formatter.LineWidth, ' '));
        }
        if (!string.IsNullOrWhiteSpace(payment.GetCode())) {
            result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533594881), payment.GetCode(), formatter.LineWidth, ' '));
        }
        result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533594903), payment.GetDescription(), formatter.LineWidth, ' '));
        result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533595360), payment.GetAddress(), formatter.LineWidth, ' '));
        result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533595381), payment.GetPhone(), formatter.LineWidth, ' '));
        // Note and status share one value, joined by a localized string.
        result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533595339), payment.GetNote() + ResourceStrings.GetLocalizedString(1533562344) + payment.GetStatus(), formatter.LineWidth, ' '));
        result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533595359), payment.GetReference(), formatter.LineWidth, ' '));
        if (!string.IsNullOrWhiteSpace(payment.GetVersion())) {
            result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533595310), payment.GetVersion(), formatter.LineWidth, ' '));
        }
        if (!string.IsNullOrWhiteSpace(payment.GetSignature())) {
            result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533595297), payment.GetSignature(), formatter.LineWidth, ' '));
        }
        if (!string.IsNullOrWhiteSpace(payment.GetLabel())) {
            // The label goes on the key's line only when key and label together are shorter than
            // the width. With width 32, a 10-character key and a 25-character label total 35, so
            // the key gets its own line and the label is right-aligned below it.
            if ((ResourceStrings.GetLocalizedString(1533595316) + payment.GetLabel()).Length < formatter.LineWidth) {
                result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533595316), payment.GetLabel(), formatter.LineWidth, ' '));
            } else {
                result.Add(ResourceStrings.GetLocalizedString(1533595316));
                result.Add(Str.AlignRight(payment.GetLabel(), formatter.LineWidth));
            }
        }
        result.Add(ResourceStrings.GetLocalizedString(1533561907));
        // The amount is formatted by Currency.ToString with an unknown price type.
        result.Add(Str.ToKeyValue(Translator.GetString(ResourceStrings.GetLocalizedString(1533595270), null), Currency.ToString(payment.GetAmount(), PriceType.Unknown, null), formatter.LineWidth, ' '));
        result.Add(ResourceStrings.GetLocalizedString(1533561907));
        result.Add(Str.AlignCenter(ResourceStrings.GetLocalizedString(1533595284), formatter.LineWidth, ' '));
        result.Add(Str.ToKeyValue(ResourceStrings.GetLocalizedString(1533595243), payment.GetName(), formatter.LineWidth, ' '));
        result.Add(ResourceStrings.GetLocalizedString(1533561907));
        result.Add(ResourceStrings.GetLocalizedString(1533561907));
        // The merchant copy ends with centered lines and a wrapped block. The customer copy
        // instead prints a pattern line, the payment's extra value centered, and its own wrapped
        // block.
        if (isMerchantCopy) {
            result.Add(Str.AlignCenter(ResourceStrings.GetLocalizedString(1533595250), formatter.LineWidth, ' '));
            result.AddRange(Str.WrapLines(ResourceStrings.GetLocalizedString(1533595202), formatter.LineWidth, 5, true, null).Select(new Func<string, string>(formatter.CenterCardholderLine)));
            result.Add(ResourceStrings.GetLocalizedString(1533561907));
            result.Add(Str.AlignCenter(ResourceStrings.GetLocalizedString(1533595194), formatter.LineWidth, ' '));
        } else {
            result.Add(Str.GetPattern(ResourceStrings.GetLocalizedString(1533595136), formatter.LineWidth));
            result.Add(Str.AlignCenter(payment.GetExtra(), formatter.LineWidth, ' '));
            result.Add(ResourceStrings.GetLocalizedString(1533561907));
            result.AddRange(Str.WrapLines(ResourceStrings.GetLocalizedString(1533595161), formatter.LineWidth, 5, true, null).Select(new Func<string, string>(formatter.CenterCustomerCopyLine)));
            result.Add(ResourceStrings.GetLocalizedString(1533561907));
            result.Add(Str.AlignCenter(ResourceStrings.GetLocalizedString(1533595557), formatter.LineWidth, ' '));
        }
        lines = result.ToArray();
    }

    /// <summary>
    /// Prints the card receipt's text lines, fitted to the printer's non-fiscal line, as a
    /// non-fiscal receipt.
    /// </summary>
    private static void PrintNonFiscal(RecordData payment, bool isMerchantCopy, DeviceManagerBase deviceManager, ICashReceiptPrinterController cashPrinter, MessageProgress progressDialog) {
        BuildCardReceiptLines(payment, isMerchantCopy, cashPrinter.NonFiscalTextCharsPerLine, out string[] lines);
        // Splitting the work this way lets the free text lines from PrintFreeTextLines reuse the
        // same non-fiscal printing.
        PrintNonFiscal(deviceManager, cashPrinter, progressDialog, lines);
    }

    /// <summary>
    /// Opens a non-fiscal receipt with its title, prints the lines one command each (the progress
    /// follows them when a dialog shows it) and closes the receipt.
    /// </summary>
    private static void PrintNonFiscal(DeviceManagerBase deviceManager, ICashReceiptPrinterController cashPrinter, MessageProgress progressDialog, string[] lines) {
        // This context is shared by every line delegate created in the loop below.
        NonFiscalReceiptContext context = new NonFiscalReceiptContext();
        context.CashPrinter = cashPrinter;
        context.Title = Translator.GetString("Card payment");
        context.ProgressDialog = progressDialog;
        context.Lines = lines;
        // Opening the receipt and printing its title happen in one device command, before any
        // line.
        deviceManager.TryDeviceCommand(new Action(context.PrintNonFiscalReceiptHeader), false, true);
        for (int i = 0; i < lines.Length; i++) {
            NonFiscalReceiptLineContext line = new NonFiscalReceiptLineContext();
            line.LineIndex = i;
            line.Context = context;
            deviceManager.TryDeviceCommand(new Action(line.PrintNonFiscalReceiptLine), false, true);
            if (progressDialog != null) {
                // Progress after line i is i * 100 / count, so 10 lines report 0 through 90 and
                // never 100.
                ComponentHelper.Invoke(new Action(line.UpdateNonFiscalReceiptProgress), true, false);
            }
        }
        // Closing the non-fiscal receipt is its own command, issued after the last line.
        deviceManager.TryDeviceCommand(new Action(cashPrinter.CloseNonFiscal), false, true);
    }

    /// <summary>
    /// Prints the card receipt's text lines, fitted to the kitchen printer's line.
    /// </summary>
    private static void PrintOnKitchenPrinter(RecordData payment, bool isMerchantCopy, DeviceManagerBase deviceManager, IKitchenPrinterController kitchenPrinter, MessageProgress progressDialog) {
        // The kitchen printer's TextCharsPerLine sets the width, so lines are laid out for that
        // printer rather than for the cash printer's non-fiscal width.
        BuildCardReceiptLines(payment, isMerchantCopy, kitchenPrinter.TextCharsPerLine, out string[] lines);
        // As in the non-fiscal path, the second overload also serves the kitchen branch of
        // PrintFreeTextLines.
        PrintOnKitchenPrinter(deviceManager, kitchenPrinter, progressDialog, lines);
    }

    /// <summary>
    /// Prints the title and then the lines as free text on the kitchen printer, one command each.
    /// </summary>
    private static void PrintOnKitchenPrinter(DeviceManagerBase deviceManager, IKitchenPrinterController kitchenPrinter, MessageProgress progressDialog, string[] lines) {
        KitchenPrintContext context = new KitchenPrintContext();
        context.KitchenPrinter = kitchenPrinter;
        context.Header = Translator.GetString("Card payment");
        context.ProgressDialog = progressDialog;
        context.Lines = lines;
        // The kitchen path has no open or close step. The header block is a centered title, a
        // fixed localized line and one paper feed when supported.
        deviceManager.TryDeviceCommand(new Action(context.PrintKitchenHeaderAndFeed), false, true);
        for (int i = 0; i < lines.Length; i++) {
            KitchenLineLoop line = new KitchenLineLoop();
            line.LineIndex = i;
            line.Context = context;
            deviceManager.TryDeviceCommand(new Action(line.PrintKitchenLine), false, true);
            if (progressDialog != null) {
                ComponentHelper.Invoke(new Action(line.UpdateKitchenProgress), true, false);
            }
        }
    }

    /// <summary>
    /// Holds one line's index plus the shared kitchen context, so each loop iteration gets a
    /// delegate bound to its own index.
    /// </summary>
    private sealed class KitchenLineLoop
    {
        public int LineIndex;
        public KitchenPrintContext Context;

        public KitchenLineLoop() {
        }

        internal void UpdateKitchenProgress() {
            Context.ProgressDialog.Progress = LineIndex * 100d / Context.Lines.Length;
        }

        internal void PrintKitchenLine() {
            Context.KitchenPrinter.PrintFreeText(Context.Lines[LineIndex]);
        }
    }

    /// <summary>
    /// Carries the form object into the device command and its success back out. It also records
    /// which copy is printing, so the progress step knows whether to report 50 or 100.
    /// </summary>
    private sealed class CashReceiptContext
    {
        public bool Succeeded;
        public ICashReceiptPrinterController CashPrinter;
        public PaymentReceiptDocument Receipt;
        public MessageProgress ProgressDialog;
        public bool IsMerchantCopy;

        public CashReceiptContext() {
        }

        /// <summary>
        /// The result is stored for the caller, which reads it after TryDeviceCommand returns.
        /// </summary>
        internal void PrintReceiptDocument() {
            Succeeded = CashPrinter.TryPrintFormObject(Receipt);
        }

        internal void UpdateCopyProgress() {
            ProgressDialog.Progress = IsMerchantCopy ? 100 : 50;
        }
    }

    /// <summary>
    /// Shared state for a kitchen printout (printer, header, dialog and lines), read by each
    /// KitchenLineLoop.
    /// </summary>
    private sealed class KitchenPrintContext
    {
        public IKitchenPrinterController KitchenPrinter;
        public string Header;
        public MessageProgress ProgressDialog;
        public string[] Lines;

        public KitchenPrintContext() {
        }

        internal void PrintKitchenHeaderAndFeed() {
            KitchenPrinter.PrintFreeText(Str.AlignCenter(Header, KitchenPrinter.TextCharsPerLine, ' '));
            KitchenPrinter.PrintFreeText(ResourceStrings.GetLocalizedString(1533554503));
            if (KitchenPrinter.SupportedCommands.Contains(DeviceCommands.PaperFeed)) {
                KitchenPrinter.PaperFeed(1);
            }
        }
    }

    /// <summary>
    /// State for the PrintFreeTextLines callback. ProgressDialog may be null when no dialog was
    /// requested.
    /// </summary>
    private sealed class ReceiptPrintContext
    {
        public MessageProgress ProgressDialog;
        public string[] Lines;

        public ReceiptPrintContext() {
        }

        /// <summary>
        /// The printer is looked up from BusinessDomain when the callback runs. It then makes the
        /// same cash-or-kitchen choice as PrintCardReceiptCopy.
        /// </summary>
        internal void PrintLinesWhenReady(HardwareErrorResponse response) {
            DeviceManagerBase deviceManager = BusinessDomain.DeviceManager;
            ICashReceiptPrinterController cashPrinter = deviceManager.CustomerOrderPrinter as ICashReceiptPrinterController;
            if (cashPrinter != null) {
                // Falls back to non-fiscal lines when form objects are unsupported or the
                // free-text document reports false.
                if (!cashPrinter.SupportedCommands.Contains(DeviceCommands.PrintFormObject) || !ReceiptPrinterBase.TryPrintFreeTextDocument(deviceManager, cashPrinter, ProgressDialog, Lines)) {
                    ReceiptPrinterBase.PrintNonFiscal(deviceManager, cashPrinter, ProgressDialog, Lines);
                }
                return;
            }
            IKitchenPrinterController kitchenPrinter = deviceManager.CustomerOrderPrinter as IKitchenPrinterController;
            if (kitchenPrinter != null) {
                ReceiptPrinterBase.PrintOnKitchenPrinter(deviceManager, kitchenPrinter, ProgressDialog, Lines);
            }
        }
    }

    private sealed class CardReceiptDeviceContext
    {
        public RecordData Payment;
        public MessageProgress ProgressDialog;

        public CardReceiptDeviceContext() {
        }

        /// <summary>
        /// Customer copy first, then merchant copy. This order is what lets UpdateCopyProgress
        /// reach 100 only at the end.
        /// </summary>
        internal void PrintCardReceiptOnDevices(HardwareErrorResponse response) {
            DeviceManagerBase deviceManager = BusinessDomain.DeviceManager;
            ReceiptPrinterBase.PrintCardReceiptCopy(Payment, deviceManager, false, ProgressDialog);
            ReceiptPrinterBase.PrintCardReceiptCopy(Payment, deviceManager, true, ProgressDialog);
        }
    }

    /// <summary>
    /// Carries the free-text form object into the device command and whether it printed back out.
    /// </summary>
    private sealed class FreeTextPrintContext
    {
        public bool Printed;
        public ICashReceiptPrinterController CashPrinter;
        public FreeTextDocument FormDocument;
        public MessageProgress ProgressDialog;

        public FreeTextPrintContext() {
        }

        internal void PrintFormDocument() {
            Printed = CashPrinter.TryPrintFormObject(FormDocument);
        }

        internal void MarkProgressHalfway() {
            ProgressDialog.Progress = 50d;
        }
    }

    /// <summary>
    /// Shared state for a non-fiscal printout, read by each NonFiscalReceiptLineContext.
    /// </summary>
    private sealed class NonFiscalReceiptContext
    {
        public ICashReceiptPrinterController CashPrinter;
        public string Title;
        public MessageProgress ProgressDialog;
        public string[] Lines;

        public NonFiscalReceiptContext() {
        }

        /// <summary>
        /// The receipt is opened before the title, so the later lines and CloseNonFiscal act on
        /// this open receipt.
        /// </summary>
        internal void PrintNonFiscalReceiptHeader() {
            CashPrinter.OpenNonFiscal(false);
            // Printers without a dedicated title command get the title as a centered text line
            // instead.
            if (CashPrinter.SupportedCommands.Contains(DeviceCommands.PrintTitleNonFiscal)) {
                CashPrinter.PrintTitleNonFiscal(Title);
            } else {
                CashPrinter.PrintTextNonFiscal(Str.AlignCenter(Title, CashPrinter.NonFiscalTextCharsPerLine, ' '));
            }
            CashPrinter.PrintTextNonFiscal(ResourceStrings.GetLocalizedString(1533554503));
        }
    }

    /// <summary>
    /// Same header sequence as KitchenPrintContext.PrintKitchenHeaderAndFeed, paired with
    /// KitchenLineContext for per-line printing and progress.
    /// </summary>
    private sealed class KitchenHeaderContext
    {
        public IKitchenPrinterController KitchenPrinter;
        public string Header;
        public MessageProgress ProgressDialog;
        public string[] Lines;

        public KitchenHeaderContext() {
        }

        internal void PrintKitchenHeader() {
            KitchenPrinter.PrintFreeText(Str.AlignCenter(Header, KitchenPrinter.TextCharsPerLine, ' '));
            KitchenPrinter.PrintFreeText(ResourceStrings.GetLocalizedString(1533554503));
            if (KitchenPrinter.SupportedCommands.Contains(DeviceCommands.PaperFeed)) {
                KitchenPrinter.PaperFeed(1);
            }
        }
    }

    /// <summary>
    /// Same header sequence as NonFiscalReceiptContext, paired with NonFiscalSlipLineContext for
    /// per-line printing and progress.
    /// </summary>
    private sealed class NonFiscalSlipContext
    {
        public ICashReceiptPrinterController CashPrinter;
        public string Title;
        public MessageProgress ProgressDialog;
        public string[] Lines;

        public NonFiscalSlipContext() {
        }

        internal void PrintNonFiscalSlipHeader() {
            CashPrinter.OpenNonFiscal(false);
            if (CashPrinter.SupportedCommands.Contains(DeviceCommands.PrintTitleNonFiscal)) {
                CashPrinter.PrintTitleNonFiscal(Title);
            } else {
                CashPrinter.PrintTextNonFiscal(Str.AlignCenter(Title, CashPrinter.NonFiscalTextCharsPerLine, ' '));
            }
            CashPrinter.PrintTextNonFiscal(ResourceStrings.GetLocalizedString(1533554503));
        }
    }

    private sealed class NonFiscalSlipLineContext
    {
        public int LineIndex;
        public NonFiscalSlipContext Context;

        public NonFiscalSlipLineContext() {
        }

        internal void UpdateNonFiscalSlipProgress() {
            Context.ProgressDialog.Progress = LineIndex * 100d / Context.Lines.Length;
        }

        internal void PrintNonFiscalSlipLine() {
            Context.CashPrinter.PrintTextNonFiscal(Context.Lines[LineIndex]);
        }
    }

    /// <summary>
    /// Holds the line width for the centering delegates passed to Select. Every method centers with
    /// spaces in the same way.
    /// </summary>
    private sealed class ReceiptLineFormatter
    {
        public int LineWidth;

        public ReceiptLineFormatter() {
        }

        internal string FormatMerchantNameLine(string line) {
            return Str.AlignCenter(line, LineWidth, ' ');
        }

        internal string FormatMerchantAddressLine(string line) {
            return Str.AlignCenter(line, LineWidth, ' ');
        }

        internal string FormatMerchantCityLine(string line) {
            return Str.AlignCenter(line, LineWidth, ' ');
        }

        internal string CenterFooterLine(string line) {
            return Str.AlignCenter(line, LineWidth, ' ');
        }

        internal string CenterCardholderLine(string line) {
            return Str.AlignCenter(line, LineWidth, ' ');
        }

        internal string CenterCustomerCopyLine(string line) {
            return Str.AlignCenter(line, LineWidth, ' ');
        }
    }

    /// <summary>
    /// Binds one line index to the shared non-fiscal context for the print and progress delegates.
    /// </summary>
    private sealed class NonFiscalReceiptLineContext
    {
        public int LineIndex;
        public NonFiscalReceiptContext Context;

        public NonFiscalReceiptLineContext() {
        }

        /// <summary>
        /// After the first line this reports 0, because it uses the line's index rather than the
        /// count of lines printed.
        /// </summary>
        internal void UpdateNonFiscalReceiptProgress() {
            Context.ProgressDialog.Progress = LineIndex * 100d / Context.Lines.Length;
        }

        internal void PrintNonFiscalReceiptLine() {
            Context.CashPrinter.PrintTextNonFiscal(Context.Lines[LineIndex]);
        }
    }

    /// <summary>
    /// Per-line print and progress delegates over a KitchenHeaderContext, computed the same way as
    /// in KitchenLineLoop.
    /// </summary>
    private sealed class KitchenLineContext
    {
        public int LineIndex;
        public KitchenHeaderContext Context;

        public KitchenLineContext() {
        }

        internal void UpdateKitchenLineProgress() {
            Context.ProgressDialog.Progress = LineIndex * 100d / Context.Lines.Length;
        }

        internal void PrintKitchenLineText() {
            Context.KitchenPrinter.PrintFreeText(Context.Lines[LineIndex]);
        }
    }
}
