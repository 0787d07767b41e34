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
        CharsInLine = CharsPerLine,
        /// <summary>Whether a logo is printed; the image and VFD drivers take LineWidth then.</summary>
        PrintLogo,
        /// <summary>The dots of a logo line on a printer, the characters of a line on a VFD display.</summary>
        LineWidth,
        /// <summary>Whether a receipt printer opens the cash drawer (FiscalPrinterBase4).</summary>
        OpenCashDrawer = CashReceiptPrinterCashDrawerOpeningEnabled,
        /// <summary>The bytes a receipt printer is sent before each document, as decimal numbers with commas between.</summary>
        InitCommands = LineWidth + 1,
        /// <summary>The bytes a receipt printer is sent after each document, written as InitCommands.</summary>
        CloseCommands,
        /// <summary>The bytes that open the cash drawer, written as InitCommands.</summary>
        OpenCashDrawerCommand,
        /// <summary>A receipt printer prints a receipt's total only, without its lines.</summary>
        PrintTotalOnly,
        /// <summary>The lines a receipt printer feeds before it cuts the paper.</summary>
        LinesToFeedBeforeCut,
        /// <summary>The kind of customer display a fiscal printer drives (FiscalPrinterDriverBase).</summary>
        ExternalDisplayType,
        /// <summary>The operator a USN XML service prints the receipts under (UsnFiscalPrinterDriver).</summary>
        OperatorId,
        /// <summary>Whether a USN XML service driver keeps its connection when it has been idle.</summary>
        IgnoreIdleTimeout,
        /// <summary>The licence number a USN XML service knows the device by.</summary>
        DeviceLicenseNumber,
        /// <summary>The host and port of a USN XML service (EmptyConnectorDriver).</summary>
        TcpHost,
        TcpPort,
        /// <summary>The network address of a label scale programmed through its maker's library (AclasFiscalDriver).</summary>
        Address,
        /// <summary>The characters a line of a network kitchen printer holds (EthernetPrinterDriver8).</summary>
        TextCharsPerLine,
        /// <summary>The characters of a line and the lines (the font) of an item's text on a label scale (EthernetScaleDriver).</summary>
        ItemTextCharsPerLine,
        ItemTextLines,
        /// <summary>The handshake of a serial line (System.IO.Ports.Handshake).</summary>
        Handshake,
        /// <summary>Whether a document printer with no port of its own prints on a network printer at IPAddress and Port (GenericDocPrinter).</summary>
        IsNetworkPrinter,
        IPAddress,
        /// <summary>Whether the Port setting holds the network printer's port.</summary>
        HasPort,
        /// <summary>The file a file printer writes its pages to (GenericFilePrinter).</summary>
        FilePrintFile,
        /// <summary>The settings of the document printers (DocumentPrinterDriver, FileDeviceDriver, EthernetPrinterDriver2): the folder their
        /// pages go to, the paper width, the margins in dots and the dots of a line of a printer's pictures.</summary>
        OutputDirectory,
        Path,
        PaperWidth,
        UseMarginLeft,
        MarginLeft,
        UseMarginTop,
        MarginTop,
        PrintGraphics,
        DotsPerLine,
        /// <summary>The system printer the form printer (EthernetRegisterDriver) prints on: the default one, or PrinterName, on
        /// paper PaperWidth wide where UseCustomPaperWidth is set.</summary>
        UseDefaultPrinter,
        PrinterName,
        UseCustomPaperWidth,
        /// <summary>The online fiscal device's certificate (its thumbprint) and the serials of its maker and of the tax service provider (TanzaniaVfdDriver).</summary>
        DeviceSerial,
        ManufacturerPSSerial,
        ProviderPSSerial,
        /// <summary>The user a device's service is logged in with (FiscalDeviceDriver), beside Password.</summary>
        Username,
        /// <summary>The handshake setting under the name the write-only serial printer (SerialPortDriver4) reads it by.</summary>
        CharLength = Handshake
    }
}
