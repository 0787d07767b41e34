namespace Warehouse.Business.Devices
{
    /// <summary>
    /// The kind of barcode a printer prints with ICashReceiptPrinterController.PrintBarcode.
    /// </summary>
    public enum BarcodeType
    {
        EAN13,
        EAN8,
        Code128,
        Code,
        QRCode,
        PDF417
    }
}
