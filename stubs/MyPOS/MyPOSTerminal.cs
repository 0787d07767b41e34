// Stand-in for the myPOS terminal library's MyPOSTerminal class (a vendor library that no package
// registry serves), with only the members 019's myPOS processor calls. It holds no terminal
// protocol: it opens the processor's serial line, and each purchase is answered as not done
// (a communication error), so the processor refuses the payment. Written for this project from
// its callers.
using System;
using Warehouse.Business.Devices;

namespace Warehouse.Payments.Processors.MyPOS
{
    /// <summary>The terminal method a result answers.</summary>
    public enum Method
    {
        PURCHASE
    }

    /// <summary>The status of a transaction that went through.</summary>
    public static class MyPOSResult
    {
        public const TransactionStatus ResultOK = TransactionStatus.Success;
    }

    public class MyPOSTerminal
    {
        private readonly DeviceConnector connector;
        private bool initialized;

        public bool isFixedPinpad;

        /// <summary>Raised when a method the terminal was asked for has finished.</summary>
        public event Action<ProcessingResult> ProcessingFinished;

        public MyPOSTerminal (DeviceConnector connector)
        {
            this.connector = connector;
        }

        public void Initialize ()
        {
            connector.Connect ();
            initialized = connector.IsConnected;
        }

        public void SetLanguage (Language language)
        {
        }

        public void SetCOMTimeout (int milliseconds)
        {
        }

        /// <summary>Asks for a purchase: refused without a positive amount, not taken before Initialize.</summary>
        public RequestResult Purchase (double amount, Currencies currency, string reference)
        {
            if (amount <= 0)
                return RequestResult.InvalidParams;
            if (!initialized)
                return RequestResult.NotInitialized;

            ProcessingFinished?.Invoke (new ProcessingResult { Method = Method.PURCHASE, Status = TransactionStatus.CommunicationError });
            return RequestResult.Processing;
        }

        public void Disconnect ()
        {
            initialized = false;
            connector.Disconnect ();
        }
    }
}
