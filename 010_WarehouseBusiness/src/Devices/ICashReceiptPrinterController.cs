using System;
using System.Collections.Generic;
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

        void SetDateTime (DateTime date);

        void SetVATRates (double? vatA, double? vatB, double? vatC, double? vatD, double? vatE, double? vatF);

        void OpenNonFiscal (bool isKitchenReceipt);

        void PrintTextNonFiscal (string text);

        void CloseNonFiscal ();

        void OpenFiscal ();

        void AddItem (string itemCode, string itemName, double quantity, string measUnit, double price, double vatPercent,
            double extraPercent, FiscalPrinterTaxGroup taxGroup, long itemId = 0);

        void SubTotal (bool print, bool display, double discount);

        void Payment (double amount, BasePaymentType paymentMethod, long paymentId = 0);

        void CloseFiscal (out string message);

        void PrintTextFiscal (string text, DriverBase.TextAlign align);

        void PrintDuplicate ();

        void CancelFiscalOperation (out bool annulled);

        void GetStatus ();

        void PaperFeed (int lines);

        void PaperCut ();

        void GetFiscalReceiptStatus (bool includePaid, out bool fiscalOpened, out int lineCount, out double amount, out double paid);

        void GetVATRatesInfo (out Dictionary<FiscalPrinterTaxGroup, double> vatRates);

        void GetTaxNumber (out string taxNumber);

        void GetLastDocumentNumber (out string docNumber);

        void GetDateTime (out DateTime printerDateTime);

        void GetSerialNumbers (out string fpSerial, out string fiscalMemSerial);

        void DailyXReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts);

        void DailyZReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts);

        void DailyEJReport (bool resetOperations, out string closure, out Dictionary<FiscalPrinterTaxGroup, double> amounts);

        void DetailFMReportByNumbers (int start, int end);

        void ShortFMReportByNumbers (int start, int end);

        void DetailFMReportByDates (DateTime start, DateTime end);

        void ShortFMReportByDates (DateTime start, DateTime end);

        void OperatorsReport ();

        void OpenCashDrawer ();

        void RegisterCash (double amount);
    }
}
