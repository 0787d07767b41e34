namespace Warehouse.Business.Devices
{
    /// <summary>
    /// The settings a device is connected with, the keys of a ConnectParametersCollection.
    /// </summary>
    public enum ConnectParameters
    {
        Port,
        BaudRate,
        DataBits,
        StopBits,
        Parity,
        NetworkAddress,
        NetworkPort,
        Password,
        DeviceLogicalAddress,
        IsCashBoxConnected,
        EncodingCodePage,
        /// <summary>The prefix a printer of the framed protocol puts before each command (FiscalPrinterBase).</summary>
        DeviceCommandPrefix,
        /// <summary>The VAT number of the company that a fiscal printer is registered to.</summary>
        VATNumber,
        VatNumber = VATNumber,
        VatRegistrationCode = VATNumber,
        PrinterPassword,
        /// <summary>The password of a display that a printer drives.</summary>
        DisplaySendPassword,
        PayPointPassword,
        CashReceiptPrinterCashDrawerOpeningEnabled,
        /// <summary>The operator the Zeka-type printers print the receipts under.</summary>
        CashReceiptPrinterItemName,
        /// <summary>Whether a line display takes the width of CharsPerLine instead of its own.</summary>
        UseCustomLineWidth,
        /// <summary>The characters a display line holds.</summary>
        CharsPerLine,
        /// <summary>Whether a logo is printed; the image and VFD drivers take LineWidth then.</summary>
        PrintLogo,
        /// <summary>The dots of a logo line on a printer, the characters of a line on a VFD display.</summary>
        LineWidth
    }
}
