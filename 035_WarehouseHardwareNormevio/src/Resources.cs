namespace Warehouse.Hardware.Normevio
{
    /// <summary>
    /// The texts the old Zeka printer driver prints and reports its errors with.
    /// </summary>
    internal static class Resources
    {
        public const string IOError = "The printer's port cannot be used.";
        public const string DeviceTimeout = "The printer does not respond.";
        public const string WrongDataTranferred = "The printer received wrong data.";
        public const string CorruptedDataTransfer = "The data from the printer are corrupted.";
        public const string CashPayment = "Cash";
        public const string BankPayment = "Bank";
    }
}
