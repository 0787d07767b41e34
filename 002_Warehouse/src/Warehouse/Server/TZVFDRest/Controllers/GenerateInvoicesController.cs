/*
 * A Web API controller holding two static helpers. One maps a completed Sale and its fiscal
 * signature into a GenerateInvoiceResponse. The other runs a daily Z report on the receipt printer
 * through the device manager and throws a Critical HardwareErrorException when the device manager
 * reports failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Server.TZVFDRest.Models;
using Warehouse.Business.Devices;

namespace Warehouse.Server.TZVFDRest.Controllers
{
    public class GenerateInvoicesController : ApiController
    {
        public GenerateInvoicesController()
        { }

        /// <summary>
        /// When the sale has no signature, the text fields fall back to empty strings and the file
        /// name falls back to the sale's own id.
        /// </summary>
        private static GenerateInvoiceResponse CreateResponse(Sale sale, string invoiceNumber)
        {
            var sig = sale.Signature;
            return new GenerateInvoiceResponse
            {
                InvoiceNumber = invoiceNumber,
                Signature = sig?.ReceiptInfo ?? string.Empty,
                FileName = (sig?.ReceiptId ?? sale.Id).ToString("0'.pdf'"),
                VerifyUrl = sig?.ReceiptVerificationQRCode ?? string.Empty,
                Description = "Invoice generated and fiscal printer opened."
            };
        }

        /// <summary>Close fiscal receipt printer (open a fiscal day). Throws if hardware reports error.</summary>
        private static void _closeFiscalPrinterForNewDay()
        {
            // A false result from the device manager is turned into a hardware exception with Critical
            // severity, aborting the caller.
            if (!BusinessDomain.DeviceManager.TryReceiptPrinterCommand(response =>
            {
                var deviceManager = BusinessDomain.DeviceManager;
                // The sales data controller driver is used when it also implements
                // ICashReceiptPrinterController; otherwise the cash receipt printer driver is
                // used.
                var receiptDriver = (deviceManager.SalesDataControllerDriver as ICashReceiptPrinterController)
                    ?? deviceManager.CashReceiptPrinterDriver;
                // With no driver, or a driver without ClosingDailyReport support, the callback
                // does nothing, and the outcome rests only on what TryReceiptPrinterCommand
                // returns.
                if (receiptDriver != null && receiptDriver.SupportedCommands.Contains(DeviceCommands.ClosingDailyReport))
                {
                    string _zNumber;
                    Dictionary<FiscalPrinterTaxGroup, double> _taxGroupValues;
                    // The Z number and tax group totals are received here but not used.
                    receiptDriver.DailyZReport(true, out _zNumber, out _taxGroupValues);
                }
            }, true, true))
            {
                throw new HardwareErrorException(new ErrorState("Failed to open fiscal day (Z report). Aborting.", HardwareErrorSeverity.Critical), null);
            }
        }
    }
}
