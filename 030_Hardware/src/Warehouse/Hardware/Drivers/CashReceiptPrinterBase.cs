using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Hardware.Drivers
{
    /// <summary>
    /// A fiscal or receipt printer driver over a connector of type T. A driver overrides the
    /// commands its printer has and lists them in SupportedCommands; the others throw
    /// NotSupportedException.
    /// </summary>
    public abstract class CashReceiptPrinterBase<T> : DriverBase<T>, ICashReceiptPrinterController where T : DeviceConnector, new ()
    {
        protected const string ERR_IS_OFFLINE = "The device is off line or not connected.";
        protected const string ERR_NOT_ACKNOWLEDGED = "The device did not acknowledge the command.";
        protected const string ERR_CONTROL_NOT_EXECUTED = "The device did not execute the command.";
        protected const string ERR_CONTROL_RESULT = "The device sent a reply that is not valid.";

        protected int fiscalTextCharsPerLine = 32;
        protected int nonFiscalTextCharsPerLine = 32;
        protected int graphicalLogoWidth;
        protected int graphicalLogoHeight;

        public int FiscalTextCharsPerLine => fiscalTextCharsPerLine;

        public int NonFiscalTextCharsPerLine => nonFiscalTextCharsPerLine;

        /// <summary>The tax group the printer takes for the default VAT code.</summary>
        public virtual FiscalPrinterTaxGroup DefaultTaxGroup => throw new NotSupportedException ();

        public virtual void SetDateTime (DateTime date) => throw new NotSupportedException ();

        public virtual void SetVATRates (double? vatA, double? vatB, double? vatC, double? vatD, double? vatE, double? vatF) => throw new NotSupportedException ();

        public virtual void OpenNonFiscal (bool isKitchenReceipt) => throw new NotSupportedException ();

        public virtual void PrintTextNonFiscal (string text) => throw new NotSupportedException ();

        public virtual void PrintTitleNonFiscal (string title) => throw new NotSupportedException ();

        public virtual void PrintKeyValueNonFiscal (string key, string value, string separator) => throw new NotSupportedException ();

        /// <summary>Hands the printer the invoice that the next receipt prints (a copy when <paramref name="duplicate"/>).</summary>
        public virtual void SetInvoice (InvoiceBase invoice, bool duplicate) => throw new NotSupportedException ();

        /// <summary>Marks the next receipt with the operation it prints.</summary>
        public virtual void SetReceiptCode (string code) => throw new NotSupportedException ();

        /// <summary>Marks the open non-fiscal receipt with the order it prints.</summary>
        public virtual void SetOrderCode (long orderId) => throw new NotSupportedException ();

        /// <summary>Adds an item line to a non-fiscal receipt (an order), with the modifiers chosen for it.</summary>
        public virtual void AddItemNonFiscal (long cost, string group, string item, long barcode, double price, string measure, double quantity,
            double discount, double charge, FiscalPrinterTaxGroup taxGroups, string itemType, string[] modifiers) => throw new NotSupportedException ();

        /// <summary>Adds a line of an item whose order was changed to a non-fiscal receipt, with the ingredients added and removed.</summary>
        public virtual void AddModifiedItemNonFiscal (long cost, string group, string item, long barcode, double price, double quantity, string measure,
            double discount, double charge, double discountCharge, FiscalPrinterTaxGroup taxGroups, string itemType, string modifier,
            string[] ingredientsAdded, string[] ingredientsRemoved) => throw new NotSupportedException ();

        /// <summary>Sets the title that the next non-fiscal receipt is printed under.</summary>
        public virtual void SetTitleNonFiscal (ReceiptTitleType titleType) => throw new NotSupportedException ();

        public virtual void CloseNonFiscal () => throw new NotSupportedException ();

        public virtual void OpenFiscal () => throw new NotSupportedException ();

        /// <summary>Opens a fiscal receipt that carries the sale's unique number (USN).</summary>
        public virtual void OpenFiscalUSNSale (string uniqueSaleNumber) => throw new NotSupportedException ();

        public virtual void OpenFiscalUSNReturn (string uniqueSaleNumber, string documentNumber, DateTime documentDate, string fiscalMemoryNumber) => throw new NotSupportedException ();

        public virtual void OpenFiscalUSNAnnul (string uniqueSaleNumber, string documentNumber, DateTime documentDate, string fiscalMemoryNumber) => throw new NotSupportedException ();

        public virtual void SetTextField (int fieldNumber, string text) => throw new NotSupportedException ();

        public virtual void GetTextField (int fieldNumber, out string text) => throw new NotSupportedException ();

        public virtual void SetPaymentName (BasePaymentType paymentType, string name) => throw new NotSupportedException ();

        public virtual void GetPaymentName (BasePaymentType paymentType, out string name) => throw new NotSupportedException ();

        public virtual void AddItem (string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent,
            double extraPercent, FiscalPrinterTaxGroup taxGroup, long itemId = 0) => throw new NotSupportedException ();

        public virtual void SubTotal (bool print, bool display, double discount) => throw new NotSupportedException ();

        public virtual void Payment (double amount, BasePaymentType paymentMethod, long paymentId = 0) => throw new NotSupportedException ();

        public virtual void CloseFiscal (out string message) => throw new NotSupportedException ();

        public virtual void PrintTextFiscal (string text, TextAlign align) => throw new NotSupportedException ();

        public virtual bool TryPrintFormObject (DocumentBase document) => throw new NotSupportedException ();

        public virtual void PrintDuplicate () => throw new NotSupportedException ();

        public virtual void CancelFiscalOperation (out bool annulled) => throw new NotSupportedException ();

        public virtual void GetStatus () => throw new NotSupportedException ();

        public virtual void PaperFeed (int lines) => throw new NotSupportedException ();

        public virtual void PaperCut () => throw new NotSupportedException ();

        public virtual void GetFiscalReceiptStatus (bool includePaid, out bool fiscalOpened, out int lineCount, out double amount, out double paid) => throw new NotSupportedException ();

        public virtual void GetVATRatesInfo (out Dictionary<FiscalPrinterTaxGroup, double> vatRates) => throw new NotSupportedException ();

        public virtual void GetTaxNumber (out string taxNumber) => throw new NotSupportedException ();

        public virtual void GetLastDocumentNumber (out string docNumber) => throw new NotSupportedException ();

        public virtual void GetDateTime (out DateTime printerDateTime) => throw new NotSupportedException ();

        public virtual void GetSerialNumbers (out string fpSerial, out string fiscalMemSerial) => throw new NotSupportedException ();

        public virtual void DailyXReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts) => throw new NotSupportedException ();

        public virtual void DailyZReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts) => throw new NotSupportedException ();

        public virtual void DailyEJReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts) => throw new NotSupportedException ();

        public virtual void DetailFMReportByNumbers (int start, int end) => throw new NotSupportedException ();

        public virtual void ShortFMReportByNumbers (int start, int end) => throw new NotSupportedException ();

        public virtual void DetailFMReportByDates (DateTime start, DateTime end) => throw new NotSupportedException ();

        public virtual void ShortFMReportByDates (DateTime start, DateTime end) => throw new NotSupportedException ();

        public virtual void OperatorsReport () => throw new NotSupportedException ();

        /// <summary>Prints again the daily report of the given day.</summary>
        public virtual void ReprintZReport (DateTime date) => throw new NotSupportedException ();

        public virtual void PrintBarcode (BarcodeType type, string code, bool printCode) => throw new NotSupportedException ();

        public virtual void OpenCashDrawer () => throw new NotSupportedException ();

        public virtual void RegisterCash (double amount) => throw new NotSupportedException ();

        /// <summary>Registers cash in or out with the cashier's name and the device's additional data.</summary>
        public virtual void RegisterCashExtended (double amount, string description, string additionalData) => throw new NotSupportedException ();

        /// <summary>Hands the printer the whole operation that the next receipt is for.</summary>
        public virtual void SetOperation (Operation operation) => throw new NotSupportedException ();

        public virtual void PaperFeed () => throw new NotSupportedException ();

        public virtual void SetBarcodeHeight (int height) => throw new NotSupportedException ();

        public virtual void GetBarcodeHeight (out int height) => throw new NotSupportedException ();

        public virtual void SetGraphicalLogoBitmap (string fileName) => throw new NotSupportedException ();

        public virtual void SetPrintFonts (bool large, bool bold) => throw new NotSupportedException ();

        public virtual void GetConstants (out Dictionary<string, string> constants) => throw new NotSupportedException ();

        public virtual void RAMResetsReport () => throw new NotSupportedException ();

        public virtual void VATRateChangesReport () => throw new NotSupportedException ();
    }
}
