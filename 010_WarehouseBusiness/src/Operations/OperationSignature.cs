using System;

namespace Warehouse.Business.Operations
{
    /// <summary>
    /// What a fiscal service gives a sale it signs, for its receipt: the receipt's numbers, the
    /// company and customer it was registered for, the verification code and the texts to print.
    /// </summary>
    public class OperationSignature
    {
        public long ReceiptId { get; set; }

        public long DailyReceiptId { get; set; }

        public long ZReportId { get; set; }

        public string DeviceId { get; set; }

        public string CompanyNumber { get; set; }

        public string CompanyName { get; set; }

        public string CompanyAddress { get; set; }

        public DateTime FiscalDateTime { get; set; }

        public string FiscalNumber { get; set; }

        public string LotteryNumber { get; set; }

        public bool WonPrize { get; set; }

        public double FiscalTotal { get; set; }

        public double FiscalChange { get; set; }

        public string CustomerName { get; set; }

        public string CustomerIdType { get; set; }

        public string CustomerId { get; set; }

        public string CustomerTelephone { get; set; }

        public string CustomerTaxNumber { get; set; }

        public string ReceiptVerificationCode { get; set; }

        public string ReceiptVerificationQRCode { get; set; }

        public string ReceiptInfo { get; set; }

        public string InternalInfo { get; set; }
    }
}
