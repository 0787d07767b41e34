using System;
using System.Collections.Generic;
using Warehouse.Business.Documenting;
using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// A fiscal or receipt printer: fiscal receipts with items and payments, non-fiscal slips,
    /// the daily and fiscal-memory reports, and the cash put in or taken out.
    /// </summary>
    public interface ICashReceiptPrinterController : IConnectableDevice
    {
        int FiscalTextCharsPerLine { get; }

        int NonFiscalTextCharsPerLine { get; }

        /// <summary>The tax group the printer takes for the default VAT code (VATgroupsDataExporter).</summary>
        FiscalPrinterTaxGroup DefaultTaxGroup { get; }

        [DeviceCommand (DeviceCommands.SetDateTime)]
        void SetDateTime (DateTime date);

        [DeviceCommand (DeviceCommands.SetVATRates)]
        void SetVATRates (double? vatA, double? vatB, double? vatC, double? vatD, double? vatE, double? vatF);

        [DeviceCommand (DeviceCommands.OpenNonFiscal)]
        void OpenNonFiscal (bool isKitchenReceipt);

        [DeviceCommand (DeviceCommands.PrintTextNonFiscal)]
        [DeviceCommand (DeviceCommands.PrintNonFiscalText)]
        void PrintTextNonFiscal (string text);

        [DeviceCommand (DeviceCommands.PrintTitleNonFiscal)]
        void PrintTitleNonFiscal (string title);

        /// <summary>Prints a line of a non-fiscal receipt with the key on the left and the value on the right, <paramref name="separator"/> between.</summary>
        [DeviceCommand (DeviceCommands.PrintKeyValueNonFiscal)]
        void PrintKeyValueNonFiscal (string key, string value, string separator);

        [DeviceCommand (DeviceCommands.CloseNonFiscal)]
        void CloseNonFiscal ();

        [DeviceCommand (DeviceCommands.OpenFiscal)]
        void OpenFiscal ();

        [DeviceCommand (DeviceCommands.OpenFiscalUSNSale)]
        void OpenFiscalUSNSale (string uniqueSaleNumber);

        [DeviceCommand (DeviceCommands.OpenFiscalUSNReturn)]
        void OpenFiscalUSNReturn (string uniqueSaleNumber, string documentNumber, DateTime documentDate, string fiscalMemoryNumber);

        [DeviceCommand (DeviceCommands.OpenFiscalUSNAnnul)]
        void OpenFiscalUSNAnnul (string uniqueSaleNumber, string documentNumber, DateTime documentDate, string fiscalMemoryNumber);

        [DeviceCommand (DeviceCommands.AddItem)]
        void AddItem (string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent,
            double extraPercent, FiscalPrinterTaxGroup taxGroup, long itemId = 0);

        [DeviceCommand (DeviceCommands.SubTotal)]
        [DeviceCommand (DeviceCommands.Subtotal)]
        void SubTotal (bool print, bool display, double discount);

        [DeviceCommand (DeviceCommands.Payment)]
        void Payment (double amount, BasePaymentType paymentMethod, long paymentId = 0);

        [DeviceCommand (DeviceCommands.CloseFiscal)]
        void CloseFiscal (out string message);

        [DeviceCommand (DeviceCommands.PrintTextFiscal)]
        [DeviceCommand (DeviceCommands.PrintFiscalText)]
        void PrintTextFiscal (string text, DriverBase.TextAlign align);

        /// <summary>Prints a document's form on the printer; false when it printed nothing.</summary>
        [DeviceCommand (DeviceCommands.PrintFormObject)]
        bool TryPrintFormObject (DocumentBase document);

        [DeviceCommand (DeviceCommands.PrintDuplicate)]
        void PrintDuplicate ();

        [DeviceCommand (DeviceCommands.CancelFiscalOperation)]
        void CancelFiscalOperation (out bool annulled);

        [DeviceCommand (DeviceCommands.GetStatus)]
        void GetStatus ();

        [DeviceCommand (DeviceCommands.PaperFeed)]
        void PaperFeed (int lines);

        [DeviceCommand (DeviceCommands.PaperCut)]
        void PaperCut ();

        [DeviceCommand (DeviceCommands.GetFiscalReceiptStatus)]
        void GetFiscalReceiptStatus (bool includePaid, out bool fiscalOpened, out int lineCount, out double amount, out double paid);

        [DeviceCommand (DeviceCommands.GetVATRatesInfo)]
        void GetVATRatesInfo (out Dictionary<FiscalPrinterTaxGroup, double> vatRates);

        [DeviceCommand (DeviceCommands.GetTaxNumber)]
        void GetTaxNumber (out string taxNumber);

        [DeviceCommand (DeviceCommands.GetLastDocumentNumber)]
        void GetLastDocumentNumber (out string docNumber);

        [DeviceCommand (DeviceCommands.GetDateTime)]
        void GetDateTime (out DateTime printerDateTime);

        [DeviceCommand (DeviceCommands.GetSerialNumbers)]
        void GetSerialNumbers (out string fpSerial, out string fiscalMemSerial);

        [DeviceCommand (DeviceCommands.DailyXReport)]
        void DailyXReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts);

        [DeviceCommand (DeviceCommands.DailyZReport)]
        void DailyZReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts);

        [DeviceCommand (DeviceCommands.DailyEJReport)]
        void DailyEJReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts);

        [DeviceCommand (DeviceCommands.DetailFMReportByNumbers)]
        void DetailFMReportByNumbers (int start, int end);

        [DeviceCommand (DeviceCommands.ShortFMReportByNumbers)]
        void ShortFMReportByNumbers (int start, int end);

        [DeviceCommand (DeviceCommands.DetailFMReportByDates)]
        void DetailFMReportByDates (DateTime start, DateTime end);

        [DeviceCommand (DeviceCommands.ShortFMReportByDates)]
        void ShortFMReportByDates (DateTime start, DateTime end);

        [DeviceCommand (DeviceCommands.OperatorsReport)]
        void OperatorsReport ();

        [DeviceCommand (DeviceCommands.PrintBarcode)]
        void PrintBarcode (BarcodeType type, string code, bool printCode);

        [DeviceCommand (DeviceCommands.OpenCashDrawer)]
        void OpenCashDrawer ();

        [DeviceCommand (DeviceCommands.RegisterCash)]
        void RegisterCash (double amount);

        [DeviceCommand (DeviceCommands.RegisterCashExtended)]
        void RegisterCashExtended (double amount, string description, string additionalData);
    }
}
