/*
 * Runs one sale against the Receiver device and packs its outcome into a TransactionSummary. Each
 * early exit returns the summary with only a localized text set through SetCardHolder. The full
 * path waits for a device state, checks the currency, may read console input, calls Sale, waits
 * again and then copies the Receiver's fields into the summary.
 */
using Newtonsoft.Json;
using System;
using System.Management;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;

using Warehouse.Business;
using Warehouse.Data;
internal sealed partial class CallSiteCache
{
    /// <summary>
    /// stopEvent is passed to both waits; the first wait is given 45 and the second 120, in
    /// whatever unit WaitForState uses.
    /// </summary>
    private TransactionSummary ProcessRequest(long lotId, string amount, string currencyCode, ManualResetEvent stopEvent)
    {
        var result = new TransactionSummary();

        if (!IsConnected())
        {
            result.SetCardHolder(ResourceStrings.GetLocalizedString(1533606044));
            return result;
        }

        WriteLog(ResourceStrings.GetLocalizedString(1533592834), ResourceStrings.GetLocalizedString(1533607075));

        // Only a failed wait or a matching button value leaves this loop; every other pass logs
        // and waits again.
        while (true)
        {
            if (!WaitForState(ResourceStrings.GetLocalizedString(1533607059), 45, stopEvent, result))
            {
                result.SetCardHolder(ResourceStrings.GetLocalizedString(1533607008));
                return result;
            }

            if (IsMatch(Receiver.PbxButtonValue, ResourceStrings.GetLocalizedString(1533606961)))
            {
                WriteLog(ResourceStrings.GetLocalizedString(1533592834), ResourceStrings.GetLocalizedString(1533606942));
                break;
            }

            WriteLog(ResourceStrings.GetLocalizedString(1533592834), ResourceStrings.GetLocalizedString(1533607393));
        }

        // Stops before any sale when the Receiver reports a different currency, and puts the
        // Receiver's code into the message.
        if (Receiver.CurrencyCode != currencyCode)
        {
            result.SetCardHolder((string)string.Format(ResourceStrings.GetLocalizedString(1533607213), Receiver.CurrencyCode));
            return result;
        }

        // Stays null unless the prompt check matches; in that case Sale receives a line typed at
        // the console.
        string input = null;
        if (IsPromptMatch(Receiver.PbxButtonValue, ResourceStrings.GetLocalizedString(1533607195)))
        {
            Console.WriteLine(ResourceStrings.GetLocalizedString(1533607651));
            input = Console.ReadLine();
        }

        Receiver.Sale(lotId, amount, input, null, null, null);

        WriteLog(ResourceStrings.GetLocalizedString(1533592834), ResourceStrings.GetLocalizedString(1533603945));

        if (!WaitForState(ResourceStrings.GetLocalizedString(1533603876), 120, stopEvent, result))
        {
            result.SetCardHolder(ResourceStrings.GetLocalizedString(1533607513));
            return result;
        }

        // The Receiver's values are cast to each setter's type, so a value of another type fails
        // at run time.
        dynamic responseCode = Receiver.ResponseCode;
        WriteLog(ResourceStrings.GetLocalizedString(1533592834), string.Format(ResourceStrings.GetLocalizedString(1533603889), (object)responseCode));

        result.SetResponseMessage((string)Receiver.ResponseMessage);
        result.SetAmount((long)Receiver.Amount);
        result.SetBalance((long)Receiver.Balance);
        result.SetResponseCode((string)responseCode);
        result.SetCardNumber((string)Receiver.CardNumber);
        result.SetExpiryDate((string)Receiver.ExpiryDate);
        result.SetTerminal((string)Receiver.Terminal);
        result.SetCurrency((string)Receiver.Currency);
        result.SetCardHolder((string)Receiver.CardHolder);
        result.SetReference((string)Receiver.Reference);

        return result;
    }
}
