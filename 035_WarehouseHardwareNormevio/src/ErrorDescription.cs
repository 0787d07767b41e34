namespace Warehouse.Hardware.Normevio
{
    /// <summary>
    /// The messages the printer's status and error bits are reported with.
    /// </summary>
    internal static class ErrorDescription
    {
        public const string NoConnection = "There is no connection to the fiscal printer.";
        public const string IncorrectPassword = "The operator password is not correct.";
        public const string InvalidCommandToPrinter = "The printer does not accept this command.";
        public const string InconsistentDataInPrinterSetZero = "The printer's data are inconsistent and were set to zero.";
        public const string NullSaleAmount = "The sale amount is zero.";
        public const string NullTotalOfItemsWhileStornoTypeSubotal = "The total of the items is zero at a void subtotal.";
        public const string DeviceSerialNumberAlreadySet = "The device serial number is already set.";
        public const string ActiveEJMoreThan90Percent = "The electronic journal is more than 90% full.";
        public const string PrinterActiveEJ = "The electronic journal is active.";
        public const string PrinterAlmostFullFM = "The fiscal memory is almost full.";
        public const string PrinterBigRestFM = "The fiscal memory has many records left to write.";
        public const string PrinterClockError = "The printer's clock has failed.";
        public const string PrinterClockNotSet = "The printer's clock is not set.";
        public const string PrinterCoverIsOpen = "The printer's cover is open.";
        public const string PrinterDayIsOver24Hours = "The day has been open for more than 24 hours.";
        public const string PrinterDayNotTerminated = "The day is not closed.";
        public const string PrinterFMContactExhausted = "The fiscal memory is full.";
        public const string PrinterFMError = "The fiscal memory has failed.";
        public const string PrinterFMReadOnly = "The fiscal memory is read only.";
        public const string PrinterFMSpeedError = "The fiscal memory is too slow.";
        public const string PrinterHasOpenFiscalReceipt = "The printer has an open fiscal receipt.";
        public const string PrinterHasOpenInvoice = "The printer has an open invoice.";
        public const string PrinterHasOpenNoneFiscalReceipt = "The printer has an open non-fiscal receipt.";
        public const string PrinterHasOpenPaymentFiscalReceipt = "The printer has a fiscal receipt open for payment.";
        public const string PrinterInDisableMode = "The printer is blocked.";
        public const string PrinterInSpecialMode = "The printer is in a service mode.";
        public const string PrinterIncorrectTaxNumber = "The tax number is not correct.";
        public const string PrinterJVCOperationAborted = "The journal operation was aborted.";
        public const string PrinterNeedsTimeReset = "The printer's clock must be set again.";
        public const string PrinterNoDisableMode = "The printer is not blocked.";
        public const string PrinterNoFM = "The printer has no fiscal memory.";
        public const string PrinterNotReady = "The printer is not ready.";
        public const string PrinterOpenedNonFiscalReceiptFor24Hours = "A non-fiscal receipt has been open for 24 hours.";
        public const string PrinterOverheating = "The printer is overheating.";
        public const string PrinterPaperLow = "The paper is running out.";
        public const string PrinterPowerDown = "The printer's power was down.";
        public const string PrinterReportsNeeded = "Reports must be printed first.";
        public const string PrinterSerialNumberNotWriten = "The serial number is not written.";
        public const string PrinterSerialNumberSet = "The serial number is set.";
        public const string PrinterSISPandEMDNeedSameDates = "The SISP and EMD reports need the same dates.";
        public const string PrinterWaitCHREJtoSetExtraDigit = "The printer waits for the journal to be closed to set an extra digit.";
        public const string PrinterWaitForSISPReport = "The printer waits for the SISP report.";
        public const string PrinterWaitsForEMDReport = "The printer waits for the EMD report.";
        public const string PrinterWasProgrammed = "The printer was programmed.";
    }
}
